/*
 * Exposes a six-degree-of-freedom joint as editable properties, grouped by Category attribute,
 * over one joint descriptor and five soft-limit objects, two of which sit inside a twist pair.
 * Limit setters write the new value and keep it only if that limit object reports Valid. If it is
 * valid, they call SwingLimitChanged, which relinks every limit into the descriptor and calls
 * ReCreateJoint. If it is not, the value is rolled back and nothing is rebuilt. Motion, MaxForce
 * and MaxTorque setters write straight into the descriptor and rebuild every time. GetNxJointDesc
 * hands out that same descriptor field.
 */
using System;
using System.ComponentModel;
using ScriptingSystem;

namespace CellFactor
{
	[Browsable(true)]
	internal class D6Joint : JointsEditor
	{
		#region Locals
	
		/// <summary>
		/// One descriptor for the joint's lifetime; the constructors wire the limit objects below
		/// into it, and GetNxJointDesc returns it.
		/// </summary>
		MNxD6JointDesc m_Desc=new MNxD6JointDesc();
		MNxJointLimitSoftDesc m_Swing1Limit=new MNxJointLimitSoftDesc();
		MNxJointLimitSoftDesc m_Swing2Limit=new MNxJointLimitSoftDesc();
		/// <summary>
		/// Twist limits come as a pair: High points at m_Twist1Limit and Low at m_Twist2Limit.
		/// </summary>
		MNxJointLimitSoftPairDesc m_TwistLimit=new MNxJointLimitSoftPairDesc();
		MNxJointLimitSoftDesc m_Twist1Limit=new MNxJointLimitSoftDesc();
		MNxJointLimitSoftDesc m_Twist2Limit=new MNxJointLimitSoftDesc();
		MNxJointLimitSoftDesc m_LinearLimit=new MNxJointLimitSoftDesc();

		#endregion
		#region Construction
	
		/// <summary>
		/// Both constructors do the same linking of limit objects into the descriptor. A new
		/// constructor must repeat it, or the descriptor holds no link to these limit objects until
		/// the first SwingLimitChanged call.
		/// </summary>
		public D6Joint(MWorld world) : base(world)
		{
			m_Desc.Swing1Limit=m_Swing1Limit;
			m_Desc.Swing2Limit=m_Swing2Limit;
			m_Desc.TwistLimit=m_TwistLimit;
			m_TwistLimit.High=m_Twist1Limit;
			m_TwistLimit.Low=m_Twist2Limit;
			m_Desc.LinearLimit=m_LinearLimit;
		}
		public D6Joint(MWorld world, RigidActor actor) : base(world, actor)
		{
			m_Desc.Swing1Limit=m_Swing1Limit;
			m_Desc.Swing2Limit=m_Swing2Limit;
			m_Desc.TwistLimit=m_TwistLimit;
			m_TwistLimit.High=m_Twist1Limit;
			m_TwistLimit.Low=m_Twist2Limit;
			m_Desc.LinearLimit=m_LinearLimit;
		}
		/// <summary>
		/// Copies each setting listed here onto dest through its public setters. Each value
		/// therefore passes dest's own validity check, and each assignment rebuilds dest's joint.
		/// dest must be a D6Joint, or the cast throws InvalidCastException.
		/// </summary>
		public override void Clone(MActor dest)
		{
			base.Clone(dest);
			D6Joint m=(D6Joint)dest;
			m.Swing1_Damping=Swing1_Damping;
			m.Swing1_Motion=Swing1_Motion;
			m.Swing1_Restitution=Swing1_Restitution;
			m.Swing1_Spring=Swing1_Spring;
			m.Swing1_Value=Swing1_Value;
			m.Swing2_Damping=Swing2_Damping;
			m.Swing2_Motion=Swing2_Motion;
			m.Swing2_Restitution=Swing2_Restitution;
			m.Swing2_Spring=Swing2_Spring;
			m.Swing2_Value=Swing2_Value;
			m.Twist_Motion=Twist_Motion;
			m.TwistHigh_Damping=TwistHigh_Damping;
			m.TwistHigh_Restitution=TwistHigh_Restitution;
			m.TwistHigh_Spring=TwistHigh_Spring;
			m.TwistHigh_Value=TwistHigh_Value;
			m.TwistLow_Damping=TwistLow_Damping;
			m.TwistLow_Restitution=TwistLow_Restitution;
			m.TwistLow_Spring=TwistLow_Spring;
			m.TwistLow_Value=TwistLow_Value;
			m.XMotion=XMotion;
			m.YMotion=YMotion;
			m.ZMotion=ZMotion;
			m.MaxForce=MaxForce;
			m.MaxTorque=MaxTorque;
		}
		/// <summary>
		/// Returns the descriptor field that every setter in this class writes into.
		/// </summary>
		public override MNxJointDesc GetNxJointDesc()
		{
			return m_Desc;
		}
		#endregion
		#region Properties
		
		//Liner limit
		[Category("Linear Limit")]
		public Single Linear_Restitution
		{
			get {return m_LinearLimit.Restitution;}
			// Trial write: the new restitution is stored, then the limit's Valid check decides. If
			// valid, SwingLimitChanged relinks all limits and rebuilds the joint. If not, the old
			// value is restored, no rebuild happens, and the getter keeps returning the previous
			// value. Every limit setter below repeats this pattern, and linear and twist limits
			// share SwingLimitChanged with the swing limits.
			set 
			{
				Single old=m_LinearLimit.Restitution;
				m_LinearLimit.Restitution=value;
				if(m_LinearLimit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_LinearLimit.Restitution=old;
			}
		}
		[Category("Linear Limit")]
		public Single Linear_Spring
		{
			get {return m_LinearLimit.Spring;}
			set 
			{
				Single old=m_LinearLimit.Spring;
				m_LinearLimit.Spring=value;
				if(m_LinearLimit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_LinearLimit.Spring=old;
			}
		}
		[Category("Linear Limit")]
		public Single Linear_Value
		{
			get {return m_LinearLimit.Value;}
			set 
			{
				Single old=m_LinearLimit.Value;
				m_LinearLimit.Value=value;
				if(m_LinearLimit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_LinearLimit.Value=old;
			}
		}
		[Category("Linear Limit")]
		public Single Linear_Damping
		{
			get {return m_LinearLimit.Damping;}
			set 
			{
				Single old=m_LinearLimit.Damping;
				m_LinearLimit.Damping=value;
				if(m_LinearLimit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_LinearLimit.Damping=old;
			}
		}

		//Twist
		[Category("Twist Limit")]
		public Single TwistHigh_Restitution
		{
			// TwistHigh_ properties read and write m_Twist1Limit, the High half of the twist pair.
			get {return m_Twist1Limit.Restitution;}
			set 
			{
				Single old=m_Twist1Limit.Restitution;
				m_Twist1Limit.Restitution=value;
				if(m_Twist1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist1Limit.Restitution=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistHigh_Spring
		{
			get {return m_Twist1Limit.Spring;}
			set 
			{
				Single old=m_Twist1Limit.Spring;
				m_Twist1Limit.Spring=value;
				if(m_Twist1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist1Limit.Spring=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistHigh_Value
		{
			get {return m_Twist1Limit.Value;}
			set 
			{
				Single old=m_Twist1Limit.Value;
				m_Twist1Limit.Value=value;
				if(m_Twist1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist1Limit.Value=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistHigh_Damping
		{
			get {return m_Twist1Limit.Damping;}
			set 
			{
				Single old=m_Twist1Limit.Damping;
				m_Twist1Limit.Damping=value;
				if(m_Twist1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist1Limit.Damping=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistLow_Restitution
		{
			// TwistLow_ properties read and write m_Twist2Limit, the Low half of the twist pair.
			get {return m_Twist2Limit.Restitution;}
			set 
			{
				Single old=m_Twist2Limit.Restitution;
				m_Twist2Limit.Restitution=value;
				if(m_Twist2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist2Limit.Restitution=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistLow_Spring
		{
			get {return m_Twist2Limit.Spring;}
			set 
			{
				Single old=m_Twist2Limit.Spring;
				m_Twist2Limit.Spring=value;
				if(m_Twist2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist2Limit.Spring=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistLow_Value
		{
			get {return m_Twist2Limit.Value;}
			set 
			{
				Single old=m_Twist2Limit.Value;
				m_Twist2Limit.Value=value;
				if(m_Twist2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist2Limit.Value=old;
			}
		}
		[Category("Twist Limit")]
		public Single TwistLow_Damping
		{
			get {return m_Twist2Limit.Damping;}
			set 
			{
				Single old=m_Twist2Limit.Damping;
				m_Twist2Limit.Damping=value;
				if(m_Twist2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Twist2Limit.Damping=old;
			}
		}
		[Category("Twist Limit")]
		public MNxD6JointMotion Twist_Motion
		{
			get {return m_Desc.twistMotion;}
			// Motion modes have no validity check, and the joint is rebuilt on every assignment,
			// even when the value is unchanged.
			set 
			{
				m_Desc.twistMotion=value;
				ReCreateJoint();
			}
		}

		//Swing1
		protected void SwingLimitChanged()
		{
			//You have to asign it again after its structure has been changed..
			m_Desc.Swing1Limit=m_Swing1Limit;
			m_Desc.Swing2Limit=m_Swing2Limit;
			// The pair gets its High and Low halves before the pair itself is assigned to
			// m_Desc.TwistLimit, so that assignment carries both current halves.
			m_TwistLimit.High=m_Twist1Limit;
			m_TwistLimit.Low=m_Twist2Limit;
			m_Desc.TwistLimit=m_TwistLimit;
			m_Desc.LinearLimit=m_LinearLimit;
			// The rebuild comes last, so it runs only after every limit, not just the edited one,
			// has been relinked.
			ReCreateJoint();
		}
		[Category("Swing1 Limit")]
		public MNxD6JointMotion Swing1_Motion
		{
			get {return m_Desc.swing1Motion;}
			set 
			{
				m_Desc.swing1Motion=value;
				ReCreateJoint();
			}
		}
		[Category("Swing1 Limit")]
		public Single Swing1_Restitution
		{
			get {return m_Swing1Limit.Restitution;}
			set 
			{
				Single old=m_Swing1Limit.Restitution;
				m_Swing1Limit.Restitution=value;
				if(m_Swing1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing1Limit.Restitution=old;
			}
		}
		[Category("Swing1 Limit")]
		public Single Swing1_Spring
		{
			get {return m_Swing1Limit.Spring;}
			set 
			{
				Single old=m_Swing1Limit.Spring;
				m_Swing1Limit.Spring=value;
				if(m_Swing1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing1Limit.Spring=old;
			}
		}
		[Category("Swing1 Limit")]
		public Single Swing1_Value
		{
			get {return m_Swing1Limit.Value;}
			set 
			{
				Single old=m_Swing1Limit.Value;
				m_Swing1Limit.Value=value;
				if(m_Swing1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing1Limit.Value=old;
			}
		}
		[Category("Swing1 Limit")]
		public Single Swing1_Damping
		{
			get {return m_Swing1Limit.Damping;}
			set 
			{
				Single old=m_Swing1Limit.Damping;
				m_Swing1Limit.Damping=value;
				if(m_Swing1Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing1Limit.Damping=old;
			}
		}


		//Swing2
		[Category("Swing2 Limit")]
		public MNxD6JointMotion Swing2_Motion
		{
			get {return m_Desc.swing2Motion;}
			set 
			{
				m_Desc.swing2Motion=value;
				ReCreateJoint();
			}
		}
		[Category("Swing2 Limit")]
		public Single Swing2_Restitution
		{
			get {return m_Swing2Limit.Restitution;}
			// Swing2 limits follow the same pattern: trial write, rollback when Valid is false,
			// rebuild on success.
			set 
			{
				Single old=m_Swing2Limit.Restitution;
				m_Swing2Limit.Restitution=value;
				if(m_Swing2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing2Limit.Restitution=old;
			}
		}
		[Category("Swing2 Limit")]
		public Single Swing2_Spring
		{
			get {return m_Swing2Limit.Spring;}
			set 
			{
				Single old=m_Swing2Limit.Spring;
				m_Swing2Limit.Spring=value;
				if(m_Swing2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing2Limit.Spring=old;
			}
		}
		[Category("Swing2 Limit")]
		public Single Swing2_Value
		{
			get {return m_Swing2Limit.Value;}
			set 
			{
				Single old=m_Swing2Limit.Value;
				m_Swing2Limit.Value=value;
				if(m_Swing2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing2Limit.Value=old;
			}
		}
		[Category("Swing2 Limit")]
		public Single Swing2_Damping
		{
			get {return m_Swing2Limit.Damping;}
			set 
			{
				Single old=m_Swing2Limit.Damping;
				m_Swing2Limit.Damping=value;
				if(m_Swing2Limit.Valid==true)
				{
					SwingLimitChanged();
					return;
				}
				m_Swing2Limit.Damping=old;
			}
		}



		//Base properties
		[Category("Joint Properties")]
		public Single MaxForce
		{
			get {return m_Desc.MaxForce;}
			// Force limits are written unchecked; any value is accepted and the joint rebuilt.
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
		public MNxD6JointMotion XMotion
		{
			get {return m_Desc.xMotion;}
			// Each linear axis motion is set independently; changing one rebuilds the joint with
			// the other two axes as they were.
			set 
			{
				m_Desc.xMotion=value;
				ReCreateJoint();
			}
		}
		[Category("Joint Properties")]
		public MNxD6JointMotion YMotion
		{
			get {return m_Desc.yMotion;}
			set 
			{
				m_Desc.yMotion=value;
				ReCreateJoint();
			}
		}
		[Category("Joint Properties")]
		public MNxD6JointMotion ZMotion
		{
			get {return m_Desc.zMotion;}
			set 
			{
				m_Desc.zMotion=value;
				ReCreateJoint();
			}
		}
		#endregion

	}
}
