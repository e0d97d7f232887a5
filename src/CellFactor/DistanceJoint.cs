/*
 * Exposes a distance joint's spring, force limits and distance bounds as browsable properties over
 * one descriptor and one spring object. Spring setters validate and roll back a rejected value,
 * and every accepted change rebuilds the joint. GetJointFlags derives which features are switched
 * on from the current values.
 */
using System;
using System.ComponentModel;
using ScriptingSystem;

namespace CellFactor
{
	[Browsable(true)]
	internal class DistanceJoint : JointsEditor
	{
		#region Locals
	
		MNxDistanceJointDesc m_Desc=new MNxDistanceJointDesc();
		MNxSpringDesc m_Spring= new MNxSpringDesc();
		
		public DistanceJoint(MWorld world) : base(world)
		{
			m_Desc.Spring=m_Spring;
		}
		
		public override MNxJointDesc GetNxJointDesc()
		{
			return m_Desc;
		}
		/// <summary>
		/// A feature is enabled only when its value is nonzero. Example: Spring 0, MinDistance 0.5
		/// and MaxDistance 2 give MIN_DISTANCE_ENABLED | MAX_DISTANCE_ENABLED with the spring off.
		/// Setting a distance back to 0 disables that bound.
		/// </summary>
		protected override uint GetJointFlags()
		{
			uint flags=0;
			if(m_Spring.Spring!=0)
				flags|=(uint)MNxDistanceJointFlags.NX_DJF_SPRING_ENABLED;
			if(m_Desc.MinDistance!=0)
				flags|=(uint)MNxDistanceJointFlags.NX_DJF_MIN_DISTANCE_ENABLED;
			if(m_Desc.MaxDistance!=0)
				flags|=(uint)MNxDistanceJointFlags.NX_DJF_MAX_DISTANCE_ENABLED;
			return flags;
		}

		protected void SpringChanged()
		{
			//You have to asign it again after its structure has been changed..
			m_Desc.Spring=m_Spring;
			// Relinking comes before ReCreateJoint, so the descriptor holds the edited spring when
			// the rebuild runs.
			ReCreateJoint();
		}
		#endregion
		#region Properties
		
		//Base properties
		[Category("Joint Spring")]
		public Single Spring_Damper
		{
			get {return m_Spring.Damper;}
			set 
			{
				// Trial write: the new damper is kept only if the spring reports Valid; otherwise
				// the previous value is restored and no rebuild happens.
				Single old=m_Spring.Damper;
				m_Spring.Damper=value;
				if(m_Spring.Valid==true)
				{
					SpringChanged();
					return;
				}
				m_Spring.Damper=old;
			}
		}
		[Category("Joint Spring")]
		public Single Spring_Spring
		{
			get {return m_Spring.Spring;}
			set 
			{
				Single old=m_Spring.Spring;
				m_Spring.Spring=value;
				if(m_Spring.Valid==true)
				{
					SpringChanged();
					return;
				}
				m_Spring.Spring=old;
			}
		}
		[Category("Joint Spring")]
		public Single Spring_TargetValue
		{
			get {return m_Spring.TargetValue;}
			set 
			{
				Single old=m_Spring.TargetValue;
				m_Spring.TargetValue=value;
				if(m_Spring.Valid==true)
				{
					SpringChanged();
					return;
				}
				m_Spring.TargetValue=old;
			}
		}
		[Category("Joint Properties")]
		public Single MaxForce
		{
			get {return m_Desc.MaxForce;}
			set 
			{
				m_Desc.MaxForce=value;
				ReCreateJoint();
			}
		}
		[Category("Joint Properties")]
		public Single MaxTorque
		{
			get {return m_Desc.MaxTorque;}
			set 
			{
				m_Desc.MaxTorque=value;
				ReCreateJoint();
			}
		}
		[Category("Joint Properties")]
		public Single MinDistance
		{
			get {return m_Desc.MinDistance;}
			set 
			{
				// A distance of 0 turns that bound off through GetJointFlags.
				m_Desc.MinDistance=value;
				ReCreateJoint();
			}
		}
		[Category("Joint Properties")]
		public Single MaxDistance
		{
			get {return m_Desc.MaxDistance;}
			set 
			{
				m_Desc.MaxDistance=value;
				ReCreateJoint();
			}
		}

		#endregion

	}
}
