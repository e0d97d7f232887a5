/*
 * Exposes a fixed joint's MaxForce and MaxTorque as browsable properties; each assignment writes
 * the descriptor and rebuilds the joint.
 */
using System;
using System.ComponentModel;
using ScriptingSystem;

namespace CellFactor
{
	[Browsable(true)]
	internal class FixedJoint : JointsEditor
	{
		#region Locals
	
		MNxFixedJointDesc m_Desc=new MNxFixedJointDesc();
		public FixedJoint(MWorld world) : base(world)
		{
		
		}
		public FixedJoint(MWorld world, RigidActor actor) : base(world, actor)
		{

		}
		public override MNxJointDesc GetNxJointDesc()
		{
			return m_Desc;
		}
		/// <summary>
		/// Base state is copied first, then both force limits go through dest's setters, which
		/// rebuilds dest's joint twice. dest must be a FixedJoint, or the cast throws.
		/// </summary>
		public override void Clone(MActor dest)
		{
			base.Clone(dest);

			FixedJoint fixedj=(FixedJoint)dest;
			fixedj.MaxForce=MaxForce;
			fixedj.MaxTorque=MaxTorque;
			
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
