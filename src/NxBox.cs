/*
 * Builds box-shaped physics bodies for an MActor parent. Every overload follows the same path. It
 * fills a body description with fixed damping and the given mass, then a box shape description
 * with the enlarged size and the material. ProcessShapeDesc may adjust the shape, the actor is
 * placed at the parent's rotation and location, the physics actor is created, and InitBase is
 * called. The overloads differ only in the extra shape option they set (group, groups mask, local
 * pose) and in how they use the second, Fx scene.
 */
using System;
using ScriptingSystem;


/***************************************/
/* good class for rigid body box set */
public class NxBox : NxRigidBody
{
	/// <summary>
	/// Added to the requested size in every overload, so a boxSize of (1, 2, 1) becomes (1.025,
	/// 2.025, 1.025). It is static and public, so a change affects every box created afterwards.
	/// </summary>
	public static MVector AddedSize = new MVector(0.025f, 0.025f, 0.025f);
		
	public NxBox()
		: base()
    {
        
    }

	/// <summary>
	/// Creates the main actor in the default scene. It also creates a second actor from the same
	/// descriptions in the Fx scene when that scene is in use and ForceNoFxScene has been cleared.
	/// Both actors point back to this object.
	/// </summary>
	public void Create(MActor parent, MVector boxSize, float mass, ushort MaterialIndex)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
		rigidShapeDesc.MaterialIndex = MaterialIndex;

		// ProcessShapeDesc is a virtual hook, empty in NxRigidBody, so a subclass can change the
		// shape description before it is added to the actor description and the actor is built.
		ProcessShapeDesc(rigidShapeDesc);
        
		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		// Parent is dereferenced here, so a null parent throws; only the CreateFx overload that
		// takes a shape group checks for it.
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);
		
		rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent);
		// Storing this object as UserObject lets rigidBody_OnCollision on another body map this
		// actor back to its NxBody and from there to MyParent.
		rigidBody.UserObject = (NxBody) this;

		// ForceNoFxScene starts as true, so this branch runs only if a caller sets it to false
		// before calling Create.
		if (MNxPhysics.IsUsingFxScene && !ForceNoFxScene)
		{
			// The kinematic flag is added to the shared body description after the main actor has
			// been created and before the Fx actor is created from it.
			rigidBodyDesc.Flags |= (uint) MNxBodyFlag.NX_BF_Kinematic;

			rigidBodyFx = MNxPhysics.CreateNxActorFx(rigidActorDesc, Parent);
			rigidBodyFx.UserObject = (NxBody) this;
		}

        // InitBase subscribes the collision handler on rigidBody, so it must run after rigidBody
        // is assigned; the Fx actor gets no handler.
        InitBase();
	}

	/// <summary>
	/// Same as the first overload, but the box shape is also put in collision group shapeGroup.
	/// </summary>
	public void Create(MActor parent, MVector boxSize, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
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
	/// Creates only the main actor, in the scene selected by AdditionalScene, and never an Fx
	/// actor, so rigidBodyFx is not assigned here.
	/// </summary>
	public void Create(MActor parent, MVector boxSize, float mass, ushort MaterialIndex, ushort shapeGroup, int AdditionalScene)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        rigidShapeDesc.Group = shapeGroup;

		ProcessShapeDesc(rigidShapeDesc);

		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		rigidActorDesc.AddShapeDesc(rigidShapeDesc);

		rigidBody = MNxPhysics.CreateNxActor(rigidActorDesc, Parent, AdditionalScene);
		rigidBody.UserObject = (NxBody) this;

        InitBase();
	}

	public void Create(MActor parent, MVector boxSize, float mass, ushort MaterialIndex, MMatrix shapeLocalPose)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
		rigidShapeDesc.MaterialIndex = MaterialIndex;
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
	/// Creates one actor and stores it in rigidBody. It goes into the Fx scene when that scene is
	/// in use and ForceNoFxScene is false, otherwise into the default scene. rigidBodyFx is not set
	/// and no kinematic flag is added.
	/// </summary>
	public void CreateFx(MActor parent, MVector boxSize, float mass, ushort MaterialIndex)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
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

		rigidBody.UserObject = (NxBody) this;

        InitBase();
	}

	/// <summary>
	/// Like the other CreateFx, plus a shape group; this is the only overload that does not
	/// dereference a null parent.
	/// </summary>
	public void CreateFx(MActor parent, MVector boxSize, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
		rigidShapeDesc.MaterialIndex = MaterialIndex;
        rigidShapeDesc.Group = shapeGroup;

		ProcessShapeDesc(rigidShapeDesc);

		MNxActorDesc rigidActorDesc = new MNxActorDesc();
		rigidActorDesc.Body = rigidBodyDesc;
		// With no parent, GlobalPose keeps the value MNxActorDesc starts with, and the null Parent
		// is still passed on to actor creation.
		if (Parent != null)
		{
			rigidActorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		}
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
	/// Same as the first overload, but with groupsMask set on the box shape for collision
	/// filtering.
	/// </summary>
	public void Create(MActor parent, MVector boxSize, float mass, ushort MaterialIndex, MNxGroupsMask groupsMask)
	{
        Parent = parent;
		
		MNxBodyDesc rigidBodyDesc = new MNxBodyDesc();
		rigidBodyDesc.AngularDamping = 0.05f;
		rigidBodyDesc.LinearDamping = 0.0f;
		rigidBodyDesc.Mass = mass;
		
		MNxBoxShapeDesc rigidShapeDesc = new MNxBoxShapeDesc();
		rigidShapeDesc.Dimensions = boxSize + AddedSize;
		rigidShapeDesc.MaterialIndex = MaterialIndex;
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
