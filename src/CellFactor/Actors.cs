/*
 * Ties frames of a model to physics rigid bodies. Each FrameRigidBody links an MModelFrame and its
 * owning RigidActor to a physics actor and that actor's first shape, which ReCreate builds.
 * Subclasses supply the shape description (box, kinematic box, capsule, sphere), draw the shape
 * outline and apply gizmo scaling. Serialize writes one semicolon-terminated line per field, and
 * DeSerialize reads them back by position, so both must keep the same order: type name, frame
 * name, id, original location, original rotation, shape location, shape rotation, mass, then
 * subclass fields from index 8. Transforms are built as the original local pose times the actor's
 * transform, and the live shape pose is used instead while the simulation runs.
 */
using System;
using System.Text;
using ScriptingSystem;
using System.Windows.Forms;

namespace CellFactor
{
	public class FrameRigidBody
	{
		public MNxActor m_NxActor;
		public RigidActor m_Actor;
		public MModelFrame m_Frame;
		public MNxShape m_NxShape;
		/// <summary>
		/// Id counter shared by every instance. Each constructor takes its value and increments it,
		/// and DeSerialize raises it past any loaded id. For example, loading id 7 while SID is 3
		/// sets SID to 8.
		/// </summary>
		public static int SID = 0;
		public MVector m_OriginalLocation = new MVector();
		public MMatrix m_OriginalRotation = new MMatrix();
		public MVector m_ShapeLocation = new MVector();
		public MMatrix m_ShapeRotation = new MMatrix();

		/// <summary>
		/// Original local pose composed with the actor or parent transform. SimulationReset,
		/// ReCreate and Update rebuild it.
		/// </summary>
		public MMatrix m_BakedTransform = new MMatrix();
		/// <summary>
		/// Tracked global transform of the shape, which gizmo edits read and write while the
		/// simulation is stopped.
		/// </summary>
		public MMatrix m_Transformation = new MMatrix();

		public string m_FrameName = "";
		public int m_ID = -1;
		/// <summary>
		/// Kept even without a physics actor, so ReCreate and Serialize always have a mass to use.
		/// </summary>
		float myMass = 1.0f;
		public float Mass
		{
			get
			{
				if (m_NxActor != null)
				{
					return m_NxActor.Mass;

				}
				else
				{
					return myMass;
				}
			}
			set
			{
				MNxPhysics.EndNxUpdate();
				if (m_NxActor != null)
				{
					m_NxActor.Mass = value;
				}
				myMass = value;
			}
		}

		/// <summary>
		/// Takes the next free id from SID, so each body gets its own id.
		/// </summary>
		public FrameRigidBody(RigidActor actor, MModelFrame frame)
		{
			m_Frame = frame;
			m_Actor = actor;
			m_ID = SID;
			SID++;
		}

		/// <summary>
		/// The base class writes eight lines (indices 0 to 7), and subclasses append their own
		/// fields after them. The mass written is myMass, not the live actor mass.
		/// </summary>
		public virtual void Serialize(StringBuilder output)
		{
			output.AppendLine(GetType().Name + ";");
			output.AppendLine(m_Frame.Name + ";");

			output.AppendLine(m_ID.ToString() + ";");
			output.AppendLine(Helpers.WriteVector(m_OriginalLocation) + ";");
			output.AppendLine(Helpers.WriteMatrix(m_OriginalRotation) + ";");
			if (m_NxShape != null)
			{
				output.AppendLine(Helpers.WriteVector(m_NxShape.LocalPosition) + ";");
				output.AppendLine(Helpers.WriteMatrix(m_NxShape.LocalOrientation) + ";");
			}
			else
			{
				output.AppendLine(Helpers.WriteVector(new MVector()) + ";");
				output.AppendLine(Helpers.WriteMatrix(new MMatrix()) + ";");
			}
			output.AppendLine(myMass.ToString() + ";");
		}
		/// <summary>
		/// Puts the physics actor back at its original pose relative to the actor and clears both
		/// velocities. It does nothing when no physics actor exists.
		/// </summary>
		public virtual void SimulationReset()
		{
			if (m_NxActor != null)
			{

				// transf holds the actor rotation with its location in the translation row m3.
				// Multiplying the original pose by it applies the local pose first and the actor
				// transform second.
				MMatrix transf = new MMatrix();
				m_Actor.Rotation.Copy(transf);
				m_Actor.Location.Copy(transf.m3);
				MHelpers.IdentityMatrix.Copy(m_BakedTransform);
				m_OriginalRotation.Copy(m_BakedTransform);
				m_OriginalLocation.Copy(m_BakedTransform.m3);
				m_BakedTransform = m_BakedTransform * transf;
				m_NxActor.Transformation = m_BakedTransform;
				m_NxActor.LinearVelocity = MHelpers.NullVector;
				m_NxActor.AngularVelocity = MHelpers.NullVector;
			}
		}
		/// <summary>
		/// Needs at least eight entries, and subclasses need nine or ten. Convert throws on
		/// malformed text. The literal MassPlaceHolder leaves myMass at its current value.
		/// </summary>
		public virtual void DeSerialize(String[] props)
		{
			m_ID = Convert.ToInt32(props[2]);
			if (SID <= m_ID)
			{
				SID = m_ID+1;
			}
			m_OriginalLocation = Helpers.ReadVector(props[3]);
			m_OriginalRotation = Helpers.ReadMatrix(props[4]);
			m_ShapeLocation = Helpers.ReadVector(props[5]);
			m_ShapeRotation = Helpers.ReadMatrix(props[6]);
			if (props[7].Trim() != "MassPlaceHolder")
			{
				myMass = Convert.ToSingle(props[7]);
			}
		}
		/// <summary>
		/// Falls back to the identity matrix while no shape exists.
		/// </summary>
		public MMatrix ShapeGlobalTransform
		{
			get
			{
				if (m_NxShape != null)
				{
					return m_NxShape.GlobalPose;
                }
				else
				{
					return MHelpers.IdentityMatrix;
				}
			}
		}
		/// <summary>
		/// Subclasses must override this, because ReCreate sets MaterialIndex on the returned
		/// descriptor.
		/// </summary>
		public virtual MNxShapeDesc GetShapeDesc()
		{
			return null;
		}
		/// <summary>
		/// Destroys any existing physics actor, then builds a dynamic one from myMass and the
		/// subclass shape. It goes into the Fx scene when the actor asks for it, and into the main
		/// scene otherwise.
		/// </summary>
		public virtual void ReCreate()
		{
			Destroy();

			MNxBodyDesc cBodyDesc = new MNxBodyDesc();
			cBodyDesc.AngularDamping = 0.05f;
			cBodyDesc.LinearDamping = 0.0f;
			cBodyDesc.Mass = myMass;
			// These later damping values replace the two set just above.
			cBodyDesc.AngularDamping = 0.12f;
			cBodyDesc.LinearDamping = 0.075f;

			MNxActorDesc cActorDesc = new MNxActorDesc();
			cActorDesc.Body = cBodyDesc;
			MNxShapeDesc shapeDesc = GetShapeDesc();
			shapeDesc.MaterialIndex = m_Actor.MyMaterial.MaterialIndex;
			cActorDesc.AddShapeDesc(shapeDesc);
			if (m_Actor.UseFxScene)
				m_NxActor = MNxPhysics.CreateNxActorFx(cActorDesc, m_Actor);
			else
				m_NxActor = MNxPhysics.CreateNxActor(cActorDesc, m_Actor);
			// If creation returns null, the body is left with no actor and no shape.
			if (m_NxActor != null)
			{
				MMatrix transf = new MMatrix();
				m_Actor.Rotation.Copy(transf);
				m_Actor.Location.Copy(transf.m3);
				MHelpers.IdentityMatrix.Copy(m_BakedTransform);
				m_OriginalRotation.Copy(m_BakedTransform);
				m_OriginalLocation.Copy(m_BakedTransform.m3);
				MMatrix myTransf = m_BakedTransform * transf;
				m_NxActor.Transformation = myTransf;
				// Only the first shape is used. The stored shape offset is applied to it, and
				// m_Transformation becomes the shape's local pose times the actor's placement.
				m_NxShape = m_NxActor.GetShapes()[0] as MNxShape;
				m_NxShape.LocalPosition = m_ShapeLocation;
				m_NxShape.LocalOrientation = m_ShapeRotation;
				m_ShapeRotation.Copy(m_Transformation);
				m_ShapeLocation.Copy(m_Transformation.m3);
				m_Transformation = m_Transformation * myTransf;
				// Recomputes mass properties from the shapes with density 0 and myMass as the
				// total.
				m_NxActor.UpdateMassFromShapes(0.0f, myMass);
				m_NxActor.SleepLinearVelocity = 0.2f;
				m_NxActor.SleepAngularVelocity = 0.2f;
				MNxPhysics.CreateCCDFromActor(m_NxActor);
			}
		}
		/// <summary>
		/// While stopped, edits move or rotate the shape itself, or scale it. While running, the
		/// whole actor is moved to the gizmo and its motion is cleared. SCALE has no effect while
		/// running.
		/// </summary>
		public virtual void UpdateFromGizmo()
		{
			if ((m_NxShape == null) || (m_NxActor == null))
				return;
			if (MNxPhysics.SimulationStopped)
			{
				switch (m_Actor.m_Gizmo.Mode)
				{
					case MGizmoMode.MOVE:
						m_NxShape.GlobalPosition = m_Actor.m_Gizmo.Location;
						m_Actor.m_Gizmo.Location.Copy(m_Transformation.m3);
						m_NxActor.UpdateMassFromShapes(0.0f, myMass);
						break;
					case MGizmoMode.ROTATE:
						{
							// In local space, the gizmo rotation is added to the shape's local
							// orientation and the global result is read back. In world space, the
							// tracked rotation is combined with the gizmo rotation and written as
							// the global orientation.
							if (RigidActor.m_LocalSpace.Checked)
							{
								m_NxShape.LocalOrientation = m_NxShape.LocalOrientation * m_Actor.m_Gizmo.Rotation;
								m_Transformation = m_NxShape.GlobalOrientation;
							}
							else
							{
								m_Transformation = m_Transformation.GetRotationMatrix() * m_Actor.m_Gizmo.Rotation;
								m_NxShape.GlobalOrientation = m_Transformation;
							}
							m_NxActor.UpdateMassFromShapes(0.0f, myMass);
						}
						break;
					case MGizmoMode.SCALE:
						// Passes the diagonal of the gizmo scaling matrix. A diagonal of (2,1,1),
						// for example, asks to double the shape along x.
						UpdateScalling(new MVector(m_Actor.m_Gizmo.Scaling.m0.x, m_Actor.m_Gizmo.Scaling.m1.y, m_Actor.m_Gizmo.Scaling.m2.z));
						break;
				}
			}
			else
			{
				MMatrix transf = new MMatrix();
				m_Actor.Rotation.Copy(transf);
				m_Actor.Location.Copy(transf.m3);
				transf = transf.Inverse();

				switch (m_Actor.m_Gizmo.Mode)
				{
					case MGizmoMode.MOVE:
						{
							m_NxActor.Position = m_Actor.m_Gizmo.Location;
							m_NxActor.Orientation = m_Actor.cRigidBodyTrans.GetRotationMatrix();
							m_Actor.m_Gizmo.Location.Copy(m_Actor.cRigidBodyTrans.m3);
						}
						break;
					case MGizmoMode.ROTATE:
						{
							m_NxActor.Position = m_Actor.m_Gizmo.Location;
							// cRigidBodyTrans accumulates each gizmo rotation, so rotations build
							// on one another between calls.
							m_Actor.cRigidBodyTrans = m_Actor.cRigidBodyTrans.GetRotationMatrix() * m_Actor.m_Gizmo.Rotation;
							m_NxActor.Orientation = m_Actor.cRigidBodyTrans;
							m_Actor.m_Gizmo.Location.Copy(m_Actor.cRigidBodyTrans.m3);
						}
						break;
				}
				// Zeroing velocities and angular momentum stops the moved actor from carrying over
				// earlier motion.
				m_NxActor.LinearVelocity = MHelpers.NullVector;
				m_NxActor.AngularMomentum = MHelpers.NullVector;
				m_NxActor.AngularVelocity = MHelpers.NullVector;
			}
		}
		public virtual void UpdateScalling(MVector scalling)
		{
		}

		/// <summary>
		/// Bakes the original pose with the parent transform and pushes it to the actor. It also
		/// stores the shape's render matrix, which Render uses while the simulation is stopped.
		/// </summary>
		public virtual void Update(MMatrix parent)
		{
			MHelpers.IdentityMatrix.Copy(m_BakedTransform);
			m_OriginalRotation.Copy(m_BakedTransform);
			m_OriginalLocation.Copy(m_BakedTransform.m3);
			m_BakedTransform = m_BakedTransform * parent;
			if (m_NxActor != null)
			{
				m_NxActor.Transformation = m_BakedTransform;
                m_NxActor.UpdateMassFromShapes(0.0f, myMass);
            }
			if (m_NxShape != null)
				renderMatrix = m_NxShape.LocalPose * m_BakedTransform;
		}

		/// <summary>
		/// Copies the simulated transform into the frame, then propagates it to child frames.
		/// </summary>
		public virtual void UpdateFrame()
		{
			if (m_NxActor != null)
			{
				m_Frame.CombinedTransformationMatrix = m_NxActor.Transformation;
				m_Frame.UpdateChildrenMatrices();
			}
		}

		MMatrix renderMatrix = new MMatrix();
		/// <summary>
		/// Chooses the canvas transform. When stopped, it uses the matrix from the last Update.
		/// When running, it rebuilds the live shape pose from orientation and position. With no
		/// shape, it uses the baked transform.
		/// </summary>
		public virtual void Render()
		{
			if (m_NxShape != null)
			{
				if (MNxPhysics.SimulationStopped)
				{
					MCanvas.SetTransform(renderMatrix);
				}
				else
				{
					MMatrix rMat = new MMatrix(m_NxShape.GlobalOrientation.GetRotationMatrix());
					m_NxShape.GlobalPosition.Copy(rMat.m3);
					MCanvas.SetTransform(rMat);
				}
			}
			else
			{
				MCanvas.SetTransform(m_BakedTransform);
			}
		}

		/// <summary>
		/// Releases the actor and clears m_NxShape and any cached shape wrappers.
		/// </summary>
		public void Destroy()
		{
			if (m_NxActor != null)
			{
				MNxPhysics.DestroyNxActor(m_NxActor);
				m_NxActor = null;
			}
			m_NxShape = null;
			// Clearing the cached wrappers makes subclasses rebuild them around the next shape
			// after ReCreate.
			if (this is BoxRigidBody) ((BoxRigidBody)this).m_Box = null;
			if (this is KinematicRigidBody) ((KinematicRigidBody)this).m_Box = null;
			if (this is CapsuleRigidBody) ((CapsuleRigidBody)this).m_Capsule = null;
			if (this is SphereRigidBody) ((SphereRigidBody)this).m_Sphere = null;
		}
	}
	/// <summary>
	/// Dynamic box body. m_Dim feeds only shape creation, and m_Box lazily wraps the created shape
	/// for reading and editing dimensions.
	/// </summary>
	public class BoxRigidBody : FrameRigidBody
	{
		public MNxBoxShape m_Box;
		public MVector m_Dim = new MVector(1, 1, 1);
		public BoxRigidBody(RigidActor actor, MModelFrame frame)
			: base(actor, frame)
		{
		
		}
		
		public override MNxShapeDesc GetShapeDesc()
		{
			MNxBoxShapeDesc cBox = new MNxBoxShapeDesc();
			cBox.Dimensions = m_Dim;
			cBox.Group = (ushort)m_Actor.ShapeGroup;
			return cBox;
		}

		public override void Render()
		{
			base.Render();
			// The wrapper is created on first use once a shape exists.
			if ((m_Box == null) && (m_NxShape != null))
			{
				m_Box = new MNxBoxShape(m_NxShape);
			}
			if (m_Box != null)
			{
				MVector dim = m_Box.Dimensions;
				// m_Min and m_Max are static, so every box body overwrites the same pair each
				// frame. The outline spans from -dim to +dim, so dimensions (1,1,1) draw a cube
				// two units wide. It is yellow with a physics actor and blue without one.
				m_Max = dim;
				m_Min = -dim;
			}
			if (m_NxActor != null)
			{
				ActorsSelector.DrawBBox(m_Min, m_Max, ActorsSelector.yellowColor);
			}
			else
			{
				ActorsSelector.DrawBBox(m_Min, m_Max, ActorsSelector.blueColor);
			}
		}
		public override void UpdateScalling(MVector scalling)
		{
			if ((m_Box == null) && (m_NxShape != null))
			{
				m_Box = new MNxBoxShape(m_NxShape);
			}
			if (m_Box != null)
			{
				// Scales the live shape dimensions by the gizmo factors, and m_Dim is left
				// unchanged.
				m_Box.Dimensions = m_Box.Dimensions * scalling;
			}
		}
		public static MVector m_Min = new MVector(-0.5f, -0.5f, -0.5f);
		public static MVector m_Max = new MVector(0.5f, 0.5f, 0.5f);
		public override void Serialize(StringBuilder output)
		{
			base.Serialize(output);
			if ((m_Box == null) && (m_NxShape != null))
			{
				m_Box = new MNxBoxShape(m_NxShape);
			}
			if (m_Box != null)
			{
				// Writes the live dimensions, which DeSerialize reads back from props[8]. It
				// writes a zero vector when no shape exists.
				output.AppendLine(Helpers.WriteVector(m_Box.Dimensions) + ";");
			}
			else
			{
				output.AppendLine(Helpers.WriteVector(new MVector()) + ";");
			}
		}
		public override void DeSerialize(String[] props)
		{
			base.DeSerialize(props);
			m_Dim = Helpers.ReadVector(props[8]);
		}
	}

	/// <summary>
	/// Kinematic box variant with mass fixed at 1. It is placed by adding the original location to
	/// the actor location and multiplying the rotations, so the offset is not rotated by the
	/// actor's rotation. For example, offset (1,0,0) with the actor at (0,0,5) gives (1,0,5).
	/// </summary>
	public class KinematicRigidBody : FrameRigidBody
	{
		public MNxBoxShape m_Box;
		public MVector m_Dim = new MVector(1, 1, 1);
		public KinematicRigidBody(RigidActor actor, MModelFrame frame)
			: base(actor, frame)
		{

		}
		public override void ReCreate()
		{
			Destroy();

			MNxBodyDesc cBodyDesc = new MNxBodyDesc();
			cBodyDesc.AngularDamping = 0.05f;
			cBodyDesc.LinearDamping = 0.0f;
			cBodyDesc.Mass = 1.0f;
			cBodyDesc.Flags |= (uint)NxBodyFlag.NX_BF_KINEMATIC;
			MNxActorDesc cActorDesc = new MNxActorDesc();
			cActorDesc.Body = cBodyDesc;
			MNxShapeDesc shapeDesc = GetShapeDesc();
			shapeDesc.MaterialIndex = m_Actor.MyMaterial.MaterialIndex;
			cActorDesc.AddShapeDesc(shapeDesc);
			if (m_Actor.UseFxScene)
				m_NxActor = MNxPhysics.CreateNxActorFx(cActorDesc, m_Actor);
			else
				m_NxActor = MNxPhysics.CreateNxActor(cActorDesc, m_Actor);
			if (m_NxActor != null)
			{
				// This differs from the base ReCreate: there is no mass update, no CCD and no
				// m_Transformation update.
				m_NxActor.Position = m_OriginalLocation + m_Actor.Location;
				m_NxActor.Orientation = m_OriginalRotation * m_Actor.Rotation;
				m_NxShape = m_NxActor.GetShapes()[0] as MNxShape;
				m_NxShape.LocalPosition = m_ShapeLocation;
				m_NxShape.LocalOrientation = m_ShapeRotation;
			}
		}
		public override MNxShapeDesc GetShapeDesc()
		{
			MNxBoxShapeDesc cBox = new MNxBoxShapeDesc();
			cBox.Dimensions = m_Dim;
			cBox.Group = (ushort)m_Actor.ShapeGroup;
			return cBox;
		}

		public override void Render()
		{
			base.Render();
			if ((m_Box == null) && (m_NxShape != null))
			{
				m_Box = new MNxBoxShape(m_NxShape);
			}
			if (m_Box != null)
			{
				MVector dim = m_Box.Dimensions;
				m_Max = dim;
				m_Min = -dim;
			}
			if (m_NxActor != null)
			{
				ActorsSelector.DrawBBox(m_Min, m_Max, ActorsSelector.yellowColor);
			}
			else
			{
				ActorsSelector.DrawBBox(m_Min, m_Max, ActorsSelector.blueColor);
			}
		}
		public override void UpdateScalling(MVector scalling)
		{
			if ((m_Box == null) && (m_NxShape != null))
			{
				m_Box = new MNxBoxShape(m_NxShape);
			}
			if (m_Box != null)
			{
				m_Box.Dimensions = m_Box.Dimensions * scalling;
			}
		}
		/// <summary>
		/// This is a separate static pair from the one in BoxRigidBody, shared by all kinematic
		/// bodies.
		/// </summary>
		public static MVector m_Min = new MVector(-0.5f, -0.5f, -0.5f);
		public static MVector m_Max = new MVector(0.5f, 0.5f, 0.5f);
		public override void Serialize(StringBuilder output)
		{
			base.Serialize(output);
			if ((m_Box == null) && (m_NxShape != null))
			{
				m_Box = new MNxBoxShape(m_NxShape);
			}
			if (m_Box != null)
			{
				output.AppendLine(Helpers.WriteVector(m_Box.Dimensions) + ";");
			}
			else
			{
				output.AppendLine(Helpers.WriteVector(new MVector()) + ";");
			}
		}
		public override void DeSerialize(String[] props)
		{
			base.DeSerialize(props);
			m_Dim = Helpers.ReadVector(props[8]);
		}
	}


	/// <summary>
	/// Capsule body built from height and radius. DeSerialize fills these fields, and m_Capsule
	/// lazily wraps the created shape.
	/// </summary>
	public class CapsuleRigidBody : FrameRigidBody
	{
		public MNxCapsuleShape m_Capsule;
		public float height = 2.0f;
		public float radius = 1.0f;

		public CapsuleRigidBody(RigidActor actor, MModelFrame frame)
			: base(actor, frame)
		{
		
		}
		
		public override MNxShapeDesc GetShapeDesc()
		{
			MNxCapsuleShapeDesc cCapsule = new MNxCapsuleShapeDesc();
			cCapsule.Radius = radius;
			cCapsule.Height = height;
			cCapsule.Group = (ushort)m_Actor.ShapeGroup;
			return cCapsule;
		}

		public override void Render()
		{
			base.Render();
			if ((m_Capsule == null) && (m_NxShape != null))
			{
				m_Capsule = new MNxCapsuleShape(m_NxShape);
			}
			if (m_Capsule != null)
			{
				if (m_NxActor != null)
				{
					// Drawn with the live height and radius. Nothing is drawn until a shape
					// exists.
					CapsuleShape.DrawCapsule(ActorsSelector.yellowColor, m_Capsule.Height, m_Capsule.Radius);
				}
				else
				{
					CapsuleShape.DrawCapsule(ActorsSelector.blueColor, m_Capsule.Height, m_Capsule.Radius);
				}
			}
		}
		public override void UpdateScalling(MVector scalling)
		{
			if ((m_Capsule == null) && (m_NxShape != null))
			{
				m_Capsule = new MNxCapsuleShape(m_NxShape);
			}
			if (m_Capsule != null)
			{
				// The radius scales by the mean of the x and z factors, and the height by y.
				// Scaling (2,1,4), for example, turns radius 1 into 3 and leaves the height
				// unchanged.
				m_Capsule.Radius = m_Capsule.Radius * (scalling.x + scalling.z) / 2.0f;
				m_Capsule.Height = m_Capsule.Height * scalling.y;
			}
		}
		public override void Serialize(StringBuilder output)
		{
			base.Serialize(output);
			if ((m_Capsule == null) && (m_NxShape != null))
			{
				m_Capsule = new MNxCapsuleShape(m_NxShape);
			}
			if (m_Capsule != null)
			{
				// Height goes first and radius second, matching props[8] and props[9] in
				// DeSerialize.
				output.AppendLine(m_Capsule.Height.ToString() + ";");
				output.AppendLine(m_Capsule.Radius.ToString() + ";");
			}
			else
			{
				output.AppendLine("0;");
				output.AppendLine("0;");
			}
		}
		public override void DeSerialize(String[] props)
		{
			base.DeSerialize(props);
			height = Convert.ToSingle(props[8]);
			radius = Convert.ToSingle(props[9]);
		}
	}
	/// <summary>
	/// Sphere body built from radius, with m_Sphere lazily wrapping the created shape.
	/// </summary>
	public class SphereRigidBody : FrameRigidBody
	{
		public MNxSphereShape m_Sphere;
		public float radius = 1.0f;

		public SphereRigidBody(RigidActor actor, MModelFrame frame)
			: base(actor, frame)
		{
		}
		
		public override MNxShapeDesc GetShapeDesc()
		{
			MNxSphereShapeDesc cSphere = new MNxSphereShapeDesc();
			cSphere.Radius = radius;
			cSphere.Group = (ushort)m_Actor.ShapeGroup;
			return cSphere;
		}
		MMatrix scaleMatrix = new MMatrix();
		/// <summary>
		/// Does not call the base Render. It sets its own transform, with the radius on the
		/// diagonal of scaleMatrix, times the shape's global pose. Nothing is drawn before a shape
		/// exists.
		/// </summary>
		public override void Render()
		{
			if ((m_Sphere == null) && (m_NxShape != null))
			{
				m_Sphere = new MNxSphereShape(m_NxShape);
			}
			if (m_Sphere != null)
			{
				
				scaleMatrix.m0.x = m_Sphere.Radius;
				scaleMatrix.m1.y = m_Sphere.Radius;
				scaleMatrix.m2.z = m_Sphere.Radius;
				MCanvas.SetTransform(scaleMatrix*m_NxShape.GlobalPose);
				if (m_NxActor != null)
				{
					SphereShape.DrawSphere(ActorsSelector.yellowColor);
				}
				else
				{
					SphereShape.DrawSphere(ActorsSelector.blueColor);
				}
			}
		}
		public override void UpdateScalling(MVector scalling)
		{
			if ((m_Sphere == null) && (m_NxShape != null))
			{
				m_Sphere = new MNxSphereShape(m_NxShape);
			}
			if (m_Sphere != null)
			{
				// Uses the mean of all three factors. Scaling (1,1,4), for example, doubles the
				// radius.
				m_Sphere.Radius = m_Sphere.Radius * (scalling.x + scalling.z+scalling.y) / 3.0f;
			}
		}
		public override void Serialize(StringBuilder output)
		{
			base.Serialize(output);		
			if ((m_Sphere == null) && (m_NxShape != null))
			{
				m_Sphere = new MNxSphereShape(m_NxShape);
			}
			if (m_Sphere != null)
			{
				// Written as props[8], which DeSerialize reads into radius. It writes 0 when no
				// shape exists.
				output.AppendLine(m_Sphere.Radius.ToString() + ";");
			}
			else
			{
				output.AppendLine("0;");
			}
		}
		public override void DeSerialize(String[] props)
		{
			base.DeSerialize(props);
			radius = Convert.ToSingle(props[8]);		
		}
	}

	/// <summary>
	/// Links a model frame to its rigid body and tree node, along with a stored pose matrix.
	/// </summary>
	public class FrameItem
	{
		public MModelFrame m_Frame;
		public FrameRigidBody m_LinkedRBody;
		public MMatrix TPoseTransform = new MMatrix();
		public TreeNode m_TNode;
		public FrameItem(MModelFrame frame)
		{
			m_Frame = frame;
		}
	}

	/// <summary>
	/// Data holder. The constructor does not set PhysicsDisabled, so it stays false unless assigned
	/// later.
	/// </summary>
	public class Gore
	{
		public MModelFrame FrameToHide;
		public MModelFrame HidingFrame;
		public MModelFrame AttachFrame;
		public string GoreActor;
		public bool PhysicsDisabled;
		public float Offset;
		public MModel ReplacmentModel;
		public Gore(MModelFrame frameToHide, MModelFrame hidingFrame, MModelFrame attachFrame, string goreActor,
					float offset, MModel replacmentModel)
		{
			FrameToHide = frameToHide;
			HidingFrame = hidingFrame;
			AttachFrame = attachFrame;
			GoreActor = goreActor;
			Offset = offset;
			ReplacmentModel = replacmentModel;
		}
	}
}
