/*
 * Builds physics bodies whose shape is a convex mesh taken from an MModel, for an MActor parent.
 * Each overload fills a body description with fixed damping and the given mass, then sets the mesh
 * and material on a convex shape description. ProcessShapeDesc may adjust the shape, the actor is
 * placed at the parent's rotation and location, the actor is created, and InitBase is called. The
 * Create overloads also make a kinematic copy in the Fx scene when that scene is in use and
 * ForceNoFxScene is false. The CreateFx overloads put their single actor into one scene or the
 * other.
 */
using System;
using ScriptingSystem;

public class NxConvex : NxRigidBody
{
	public NxConvex()
		: base()
    {
        
    }

	/// <summary>
	/// Needs a non-null parent, whose rotation and location become the actor's starting pose. The
	/// body gets angular damping 0.05, no linear damping and the given mass.
	/// </summary>
	public void Create(MActor parent, MModel convexHullModel, float mass, ushort MaterialIndex)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxConvexMeshShapeDesc rigidShapeDesc = new MNxConvexMeshShapeDesc();
		// The mesh and material are set before ProcessShapeDesc, so an override sees the complete
		// shape description.
		rigidShapeDesc.SetMesh(convexHullModel);
		rigidShapeDesc.MaterialIndex = MaterialIndex;

		ProcessShapeDesc(rigidShapeDesc);
        
		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);
		
		// The main actor is always created in the default scene; the Fx copy, if any, is made
		// below from the same descriptions.
		rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		// UserObject lets collision handlers on other bodies find this NxRigidBody and then its
		// parent actor.
		rigidBody.UserObject = (NxBody) this;

		// ForceNoFxScene starts as true, so the Fx copy is made only if a caller sets it to false
		// beforehand.
		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			// The kinematic flag goes onto the body description after the main actor exists and
			// before the Fx actor is created from it.
			rigidBodyDesc.Flags |= (uint) MNxBodyFlag.NX_BF_Kinematic;

			rigidBodyFx = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
			rigidBodyFx.UserObject = (NxBody) this;
		}

        // InitBase hooks the collision handler onto rigidBody only, so it must come after
        // rigidBody is assigned.
        InitBase();
	}

	/// <summary>
	/// Same as the first overload, but the convex shape is also put in collision group shapeGroup.
	/// </summary>
	public void Create(MActor parent, MModel convexHullModel, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxConvexMeshShapeDesc rigidShapeDesc = new MNxConvexMeshShapeDesc();
		rigidShapeDesc.SetMesh(convexHullModel);
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        rigidShapeDesc.Group = shapeGroup;

		ProcessShapeDesc(rigidShapeDesc);
        
		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);
		
		rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		rigidBody.UserObject = (NxBody) this;

		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			rigidBodyDesc.Flags |= (uint) MNxBodyFlag.NX_BF_Kinematic;

			rigidBodyFx = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
			rigidBodyFx.UserObject = (NxBody) this;
		}

        InitBase();
	}
	
	/// <summary>
	/// shapeLocalPose is applied to the convex shape as its local pose.
	/// </summary>
	public void Create(MActor parent, MModel convexHullModel, float mass, ushort MaterialIndex, MMatrix shapeLocalPose)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxConvexMeshShapeDesc rigidShapeDesc = new MNxConvexMeshShapeDesc();
		rigidShapeDesc.SetMesh(convexHullModel);
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        // The local pose offsets the hull from the actor pose, which is built from the parent's
        // rotation and location.
        rigidShapeDesc.LocalPose = shapeLocalPose;
        
		ProcessShapeDesc(rigidShapeDesc);
        
		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);
		
		rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		rigidBody.UserObject = (NxBody) this;

		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			rigidBodyDesc.Flags |= (uint) MNxBodyFlag.NX_BF_Kinematic;

			rigidBodyFx = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
			rigidBodyFx.UserObject = (NxBody) this;
		}

        InitBase();
	}

	/// <summary>
	/// Creates a single actor stored in rigidBody: in the Fx scene when that scene is in use and
	/// ForceNoFxScene is false, otherwise in the default scene. rigidBodyFx stays unassigned.
	/// </summary>
	public void CreateFx(MActor parent, MModel convexHullModel, float mass, ushort MaterialIndex)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxConvexMeshShapeDesc rigidShapeDesc = new MNxConvexMeshShapeDesc();
		rigidShapeDesc.SetMesh(convexHullModel);
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        
		ProcessShapeDesc(rigidShapeDesc);

		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);

		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			rigidBody = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		}

		// Both branches assign rigidBody, so UserObject and InitBase always act on whichever actor
		// was created.
		rigidBody.UserObject = (NxBody) this;

        InitBase();
	}

	/// <summary>
	/// Like the other CreateFx, plus a shape group; Parent must still be non-null because the pose
	/// is read from it.
	/// </summary>
	public void CreateFx(MActor parent, MModel convexHullModel, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxConvexMeshShapeDesc rigidShapeDesc = new MNxConvexMeshShapeDesc();
		rigidShapeDesc.SetMesh(convexHullModel);
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        rigidShapeDesc.Group = shapeGroup;

		ProcessShapeDesc(rigidShapeDesc);

		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);

		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			rigidBody = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		}

		rigidBody.UserObject = (NxBody) this;

        InitBase();
	}

	/// <summary>
	/// groupsMask is applied to the convex shape for collision filtering.
	/// </summary>
	public void Create(MActor parent, MModel convexHullModel, float mass, ushort MaterialIndex, MNxGroupsMask groupsMask)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxConvexMeshShapeDesc rigidShapeDesc = new MNxConvexMeshShapeDesc();
		rigidShapeDesc.SetMesh(convexHullModel);
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        // The groups mask is set before ProcessShapeDesc, so an override can read or replace it.
        rigidShapeDesc.GroupsMask = groupsMask;
        
		ProcessShapeDesc(rigidShapeDesc);
        
		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);
		
		rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		rigidBody.UserObject = (NxBody) this;

		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			rigidBodyDesc.Flags |= (uint) MNxBodyFlag.NX_BF_Kinematic;

			rigidBodyFx = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
			rigidBodyFx.UserObject = (NxBody) this;
		}

        InitBase();
	}
}
