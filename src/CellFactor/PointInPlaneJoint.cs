/*
 * Exposes a point-in-plane joint's MaxForce and MaxTorque as browsable properties over the one
 * descriptor GetNxJointDesc returns; every assignment writes it unchecked and rebuilds the joint.
 */
using System;
using System.ComponentModel;
using ScriptingSystem;

namespace CellFactor
{
	[Browsable(true)]
	internal class PointInPlaneJoint : JointsEditor
	{
		#region Locals
	
		MNxPointInPlaneJointDesc m_Desc=new MNxPointInPlaneJointDesc();
		public PointInPlaneJoint(MWorld world) : base(world)
		{
		
		}
	
		public override MNxJointDesc GetNxJointDesc()
		{
			return m_Desc;
		}

		#endregion
		#region Properties
		
		//Base properties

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

		#endregion

	}
}
