/*
 * Exposes a pulley joint's force limits, ratio and stiffness as browsable properties, and lets the
 * editor drag the two pulley points with a gizmo. UserCheck finds which pulley a ray hits and
 * stores 0 or 1 in m_CurrentSelected. UserUpdateGizmo then moves that pulley to the gizmo's
 * location and rebuilds the joint when the point changes.
 */
using System;
using System.ComponentModel;
using ScriptingSystem;

namespace CellFactor
{
	[Browsable(true)]
	internal class PullyJoint : JointsEditor
	{
		#region Locals
	
		MNxPulleyJointDesc m_Desc=new MNxPulleyJointDesc();
		public PullyJoint(MWorld world) : base(world)
		{
		
		}
	
		public override MNxJointDesc GetNxJointDesc()
		{
			return m_Desc;
		}
		#region Gizmo checks
		/// <summary>
		/// Each pulley is hit-tested as an axis-aligned box reaching 1 unit either way on every
		/// axis. Pulley1 is tested first, so it wins when both boxes are hit. A hit also turns off
		/// ordinary editor selection; a miss leaves m_CurrentSelected unchanged.
		/// </summary>
		protected override void UserCheck(MVector start, MVector end)
		{
			MVector location=new MVector(1,1,1);
			MVector max=m_Desc.Pulley1+location;
			MVector min=m_Desc.Pulley1-location;

			if(MEditor.CheckBox(min, max, start, end)==true)
			{
				m_CurrentSelected=0;
				MEditor.SelectionEnabled=false;
				return;
			}

			max=m_Desc.Pulley2+location;
			min=m_Desc.Pulley2-location;

			if(MEditor.CheckBox(min, max, start, end)==true)
			{
				m_CurrentSelected=1;
				MEditor.SelectionEnabled=false;
				return;
			}
		}
		protected override void UserUpdateGizmo(bool mouseDown, int x, int y)
		{
			// Acts only while m_CurrentSelected holds an int, as UserCheck sets it.
			if(m_CurrentSelected is int)
			{
				MMatrix transform = new MMatrix();
				if((int)m_CurrentSelected==0)
					transform.m3=m_Desc.Pulley1;
				else 
					transform.m3=m_Desc.Pulley2;
				m_Gizmo.OnUpdate(mouseDown, x, y, MEditor.GetEditorCamera(), transform);
				// The joint is rebuilt only when the gizmo actually moved the point, not on every
				// update.
				if((int)m_CurrentSelected==0)
				{
					if(m_Desc.Pulley1.Equals(m_Gizmo.Location)==false)
					{
						m_Desc.Pulley1=m_Gizmo.Location;
						ReCreateJoint();
					}
				}
				else
				{
					if(m_Desc.Pulley2.Equals(m_Gizmo.Location)==false)
					{
						m_Desc.Pulley2=m_Gizmo.Location;
						ReCreateJoint();
					}
				}
			}
		}
		#endregion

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
		[Category("Joint Properties")]
		public Single Ratio
		{
			get {	return m_Desc.Ratio;}
			set 
			{
				m_Desc.Ratio = value;
				ReCreateJoint();
			}
		}
		[Category("Joint Properties")]
		public Single Stiffness
		{
			get {return m_Desc.Stiffness;}
			set 
			{
				m_Desc.Stiffness = value;
				ReCreateJoint();
			}
		}
		#endregion

	}
}
