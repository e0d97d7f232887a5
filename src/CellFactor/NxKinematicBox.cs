/*
 * Builds kinematic box physics actors for a scripted actor and can keep a copy in the Fx scene in
 * step with the main one. Create adds one actor to the main scene and, when the Fx scene is in use
 * and not forced off, a second actor from the same descriptor in rigidBodyFx. CreateFx builds a
 * single actor, in the Fx scene when available and in the main scene otherwise. Tick copies the
 * main actor's transform onto the Fx copy, and Location and Rotation move the main actor through
 * kinematic move calls.
 */
using System;
using System.Xml.Serialization;
using ScriptingSystem;

namespace CellFactor
{
	public class NxKinematicBox : NxRigidBody
	{
		public NxKinematicBox()
		{
		}

		/// <summary>
		/// Leaves the shape group at the descriptor default, and is otherwise identical to the
		/// overload with a shape group.
		/// </summary>
		public void Create(MActor parent, MVector boxSize, ushort MaterialIndex)
		{
			Parent = parent;
			
			MNxBodyDesc cBodyDesc = new MNxBodyDesc();
			cBodyDesc.AngularDamping = 0.1f;
			cBodyDesc.Flags |= (uint)NxBodyFlag.NX_BF_KINEMATIC;

			MNxBoxShapeDesc cBoxShapeDesc = new MNxBoxShapeDesc();
			cBoxShapeDesc.Dimensions = boxSize;
			cBoxShapeDesc.MaterialIndex = MaterialIndex;

			// Runs before the descriptor is added to the actor, so any changes it makes apply to
			// both created actors.
			ProcessShapeDesc(cBoxShapeDesc);

			MNxActorDesc cActorDesc = new MNxActorDesc();
			cActorDesc.Body = cBodyDesc;
			cActorDesc.AddShapeDesc(cBoxShapeDesc);
			cActorDesc.Density = 1.0f;
			// Only the translation row of the start pose is set, so the orientation stays at the
			// descriptor default.
			cActorDesc.GlobalPose.m3 = Parent.Location;

			rigidBody = MNxPhysics.CreateNxActor(cActorDesc, Parent);
			// The back-reference lets code holding the physics actor find this wrapper.
			rigidBody.UserObject = this;
			if (MNxPhysics.IsUsingFxScene && (ForceNoFxScene == false))
			{
				rigidBodyFx = MNxPhysics.CreateNxActorFx(cActorDesc, Parent);
				rigidBodyFx.UserObject = this;
			}
		}

		public void Create(MActor parent, MVector boxSize, ushort MaterialIndex,ushort shapeGroup)
		{
			Parent = parent;

			MNxBodyDesc cBodyDesc = new MNxBodyDesc();
			cBodyDesc.AngularDamping = 0.1f;
			cBodyDesc.Flags |= (uint)NxBodyFlag.NX_BF_KINEMATIC;

			MNxBoxShapeDesc cBoxShapeDesc = new MNxBoxShapeDesc();
			cBoxShapeDesc.Dimensions = boxSize;
			cBoxShapeDesc.MaterialIndex = MaterialIndex;
			cBoxShapeDesc.Group = shapeGroup;

			ProcessShapeDesc(cBoxShapeDesc);

			MNxActorDesc cActorDesc = new MNxActorDesc();
			cActorDesc.Body = cBodyDesc;
			cActorDesc.AddShapeDesc(cBoxShapeDesc);
			cActorDesc.Density = 1.0f;
			cActorDesc.GlobalPose.m3 = Parent.Location;

			rigidBody = MNxPhysics.CreateNxActor(cActorDesc, Parent);
			rigidBody.UserObject = this;
			if (MNxPhysics.IsUsingFxScene && (ForceNoFxScene == false))
			{
				rigidBodyFx = MNxPhysics.CreateNxActorFx(cActorDesc, Parent);
				rigidBodyFx.UserObject = this;
			}
		}

		/// <summary>
		/// Only rigidBody is assigned here, so rigidBodyFx stays unset and Tick has nothing to
		/// copy.
		/// </summary>
		public void CreateFx(MActor parent, MVector boxSize, ushort MaterialIndex)
		{
			Parent = parent;

			MNxBodyDesc cBodyDesc = new MNxBodyDesc();
			cBodyDesc.AngularDamping = 0.1f;
			cBodyDesc.Flags |= (uint)NxBodyFlag.NX_BF_KINEMATIC;

			MNxBoxShapeDesc cBoxShapeDesc = new MNxBoxShapeDesc();
			cBoxShapeDesc.Dimensions = boxSize;
			cBoxShapeDesc.MaterialIndex = MaterialIndex;

			ProcessShapeDesc(cBoxShapeDesc);

			MNxActorDesc cActorDesc = new MNxActorDesc();
			cActorDesc.Body = cBodyDesc;
			cActorDesc.AddShapeDesc(cBoxShapeDesc);
			cActorDesc.Density = 1.0f;
			cActorDesc.GlobalPose.m3 = Parent.Location;

			if (MNxPhysics.IsUsingFxScene && (ForceNoFxScene == false))
			{
				rigidBody = MNxPhysics.CreateNxActorFx(cActorDesc, Parent);
			}
			else
			{
				rigidBody = MNxPhysics.CreateNxActor(cActorDesc, Parent);
			}
			rigidBody.UserObject = this;
		}

		public void CreateFx(MActor parent, MVector boxSize, ushort MaterialIndex, ushort shapeGroup)
		{
			Parent = parent;

			MNxBodyDesc cBodyDesc = new MNxBodyDesc();
			cBodyDesc.AngularDamping = 0.1f;
			cBodyDesc.Flags |= (uint)NxBodyFlag.NX_BF_KINEMATIC;

			MNxBoxShapeDesc cBoxShapeDesc = new MNxBoxShapeDesc();
			cBoxShapeDesc.Dimensions = boxSize;
			cBoxShapeDesc.MaterialIndex = MaterialIndex;
			cBoxShapeDesc.Group = shapeGroup;

			ProcessShapeDesc(cBoxShapeDesc);

			MNxActorDesc cActorDesc = new MNxActorDesc();
			cActorDesc.Body = cBodyDesc;
			cActorDesc.AddShapeDesc(cBoxShapeDesc);
			cActorDesc.Density = 1.0f;
			cActorDesc.GlobalPose.m3 = Parent.Location;

			if (MNxPhysics.IsUsingFxScene && (ForceNoFxScene == false))
			{
				rigidBody = MNxPhysics.CreateNxActorFx(cActorDesc, Parent);
			}
			else
			{
				rigidBody = MNxPhysics.CreateNxActor(cActorDesc, Parent);
			}
			rigidBody.UserObject = this;
		}

		/// <summary>
		/// Runs only when both actors exist, that is after Create with the Fx scene active.
		/// </summary>
		public override void Tick()
		{
			if ((rigidBodyFx != null) && (rigidBody != null))
			{
				rigidBodyFx.Transformation = rigidBody.Transformation;
			}
		}

		/// <summary>
		/// Requires a created actor, because rigidBody is dereferenced directly. The setter moves
		/// the body through MovePosition instead of assigning its pose.
		/// </summary>
		public override MVector Location
		{
			get
			{
				return rigidBody.Position;
			}
			set
			{
				rigidBody.MovePosition(value);
			}
		}

		/// <summary>
		/// Reads the current orientation. The setter goes through MoveOrientation, matching how
		/// Location moves the body.
		/// </summary>
		public override MMatrix Rotation
		{
			get
			{
				return rigidBody.Orientation;
			}
			set
			{
				rigidBody.MoveOrientation(value);
			}
		}
	}
}
