/*
 * Keeps one shape's pose, local and world bounding boxes and mass for its owning actor.
 * UpdateTransform pushes a new pose into the physics shape when one exists, and Update pulls the
 * shape's pose back and recomputes the world box. Serialize writes the pose relative to the parent
 * actor, and DeSerialize multiplies it by the parent again to rebuild the world pose.
 */
using System;
using System.Text;
using System.ComponentModel;
using ScriptingSystem;
namespace CellFactor
{
	public abstract class Shape
	{
		public MNxShape m_Shape=null;
		public MNxBoxShape m_BoxShape=null;
		public MActor m_Actor=null;
		public MMatrix m_Rotation=new MMatrix();
		public MVector m_Location=new MVector();
		public MVector m_BoxMax=new MVector();
		public MVector m_BoxMin=new MVector();
		public MVector m_WorldBoxMax=new MVector();
		public MVector m_WorldBoxMin=new MVector();
		MMatrix bakedTransform=new MMatrix();
		Single myMass=1;
		public Shape(MActor actor)
		{
			m_Actor=actor;
		}
		#region Shape Implementation
		#region Transforamtion
		[Browsable(false)]
		public MMatrix Transformation
		{
			get 
			{
				// Copy writes the receiver into its argument, so the matrix is rebuilt from
				// rotation and location on every read.
				m_Rotation.Copy(bakedTransform);
				m_Location.Copy(bakedTransform.m3);
				return bakedTransform;
			}
		}
		[Browsable(false)]
		public virtual MVector Scale
		{
			get
			{
				return new MVector();
			}
		}
		public Single ShapeMass
		{
			get{return myMass;}
			set
			{
				myMass=value;
				// A multi-shape actor is rebuilt so the new mass takes effect.
				if(m_Actor is MultiShapeInterface)
					((MultiShapeInterface)m_Actor).ReCreateActor();
			}
		}
		public virtual void UpdateTransform(MVector location, MMatrix rotation)
		{
			// Rotation accumulates rather than being replaced.
			m_Rotation=m_Rotation*rotation;
			location.Copy(m_Location);
			if(m_Shape!=null)
			{
				m_Shape.GlobalOrientation=m_Rotation;
				m_Shape.GlobalPosition=m_Location;
			}
		}
		public void Update()
		{
			if(m_Shape!=null)
			{
				// Copies the physics shape's current pose into this object's fields.
				m_Shape.GlobalOrientation.Copy(m_Rotation);
				m_Shape.GlobalPosition.Copy(m_Location);
			}
			// World bounds are the local box offset by location only, ignoring rotation.
			m_WorldBoxMax=m_BoxMax+m_Location;
			m_WorldBoxMin=m_BoxMin+m_Location;
		}
		#endregion

		public abstract void UpdateScalling(MMatrix scalling);
		public abstract void UpdateScalling(MVector scalling);

		#region Basic Methods
		public abstract void Render(uint color);
		public virtual bool CheckRay(ScriptingSystem.MVector start, ScriptingSystem.MVector end)
		{
			if(m_Shape!=null)
			{
				// Moving the ray into the shape's local frame lets the untransformed local box be
				// tested, so rotation is honoured here.
				MMatrix mat=m_Shape.GlobalPose.Inverse();
				MVector s=mat*start;
				MVector e=mat*end;
				return ScriptingSystem.MEditor.CheckBox(m_BoxMin, m_BoxMax, s, e);
			}
			else
				return ScriptingSystem.MEditor.CheckBox(m_WorldBoxMin, m_WorldBoxMax, start, end);
		}

		public virtual void Serialize(MActor parent, StringBuilder output)
		{
			MMatrix par=new MMatrix();
			parent.Rotation.Copy(par);
			parent.Location.Copy(par.m3);
			output.AppendLine("Type: "+this.GetType().Name);
			// Stored relative to the parent, so DeSerialize must multiply by the parent pose.
			output.AppendLine(Helpers.WriteMatrix(Transformation*par.Inverse()));
		}
		
		protected void WriteMass(StringBuilder output)
		{
			output.AppendLine("Mass="+myMass.ToString());
		}
		protected void ReadMass(string[] lines, int index)
		{
			try
			{
				if(index < lines.Length)
				{
					string[] segs = lines[index].Split('=');
					if(segs.Length == 2 && segs[0] =="Mass")
					{
						// A malformed value is swallowed by the catch, leaving the previous mass.
						myMass = Convert.ToSingle(segs[1]);
					}
				}
			}
			catch
			{
			}
		}
		public virtual void  DeSerialize(ScriptingSystem.MActor parent, string[] lines)
		{
			MMatrix par=new MMatrix();
			parent.Rotation.Copy(par);
			parent.Location.Copy(par.m3);
			MMatrix trans=Helpers.ReadMatrix(lines[2]);
			 
			trans*=par;
			trans.Copy(m_Rotation);
			// Translation is cleared so m_Rotation holds rotation only.
			m_Rotation.m3.Set(0,0,0);
			trans.m3.Copy(m_Location);
		}
		#endregion

		#endregion
		#region Get NxShapeDesc
		public abstract MNxShapeDesc GetShapeDesc();
		#endregion
	}
}
