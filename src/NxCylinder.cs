/*
Module  : NxCylinder.cs
Purpose : Defines an Instantiable actor
Date    : 11/2/2004
Comment :
Render entities for Actor create shapes using this template.
*/

using ScriptingSystem;

/// <summary>
/// Builds a cylinder-like rigid body out of a capsule, plus an inner box when
/// MNxPhysics.PhysXEnabled is false. Each Create/CreateFx overload repeats the same steps, so a
/// change to damping, sizing or sleep settings has to be made in every overload to keep them
/// consistent.
/// </summary>
public class NxCylinder : NxRigidBody
{
   // This should be the predominant mechanism for ceating an interactive Capsule
	public NxCylinder()
	{
	}
	
	/// <summary>
	/// The main actor always goes into the normal scene; a second actor is added in the Fx scene
	/// only when that scene is in use and ForceNoFxScene is false.
	/// </summary>
	public void Create(MActor parent, float radius, float height, float mass, ushort MaterialIndex)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		// The capsule, box and actor all share one body description, with these damping values in
		// every overload.
		bodyDesc.AngularDamping = 0.15f;
		bodyDesc.LinearDamping = 0.005f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		// The capsule uses the caller's radius and height unpadded; this class adds no size
		// margin.
		capsuleDesc.Height = height;
		capsuleDesc.Radius = radius;
		capsuleDesc.MaterialIndex = MaterialIndex;

        float tempSize = radius*2;
        // sqrt((2r)^2 / 2) = r·√2 is the side of a square whose diagonal equals the capsule's
        // diameter, so the box corners would touch the capsule's side. Scaling by 0.85 pulls them
        // inside: for r = 1, side = 1.414 × 0.85 ≈ 1.20. The other overloads scale by 0.8 instead.
        float SafeBase = 0.85f *(float)System.Math.Sqrt((tempSize*tempSize)/2);

        MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
        // The vector is halved, giving half-extents. The Y size height + 2r spans the capsule's
        // full length including both rounded ends: r = 1, height = 2 gives a half-extent of 2.
        boxDesc.Dimensions = new MVector(SafeBase, height+(radius*2), SafeBase) / 2;
        boxDesc.MaterialIndex = MaterialIndex;

		// Both shapes go through ProcessShapeDesc, even when only the capsule is later added to
		// the actor.
		ProcessShapeDesc(capsuleDesc);
		ProcessShapeDesc(boxDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
        actorDesc.AddShapeDesc(capsuleDesc);
        // With PhysX enabled the actor gets the capsule alone. Otherwise the box is added as a
        // second shape on the same body.
        if (!MNxPhysics.PhysXEnabled)
        {
            actorDesc.AddShapeDesc(boxDesc);
        }

		// The actor is built from the finished description, so every shape and pose setting must
		// be in place before this call.
		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		// Links the new physics actor back to this object.
		rigidBody.UserObject = this;
		// Sleep thresholds are set only on the main actor; the Fx actor created below does not get
		// them.
		rigidBody.SleepLinearVelocity = 0.4f;
		rigidBody.SleepAngularVelocity = 0.6f;
		
		// If we're using Fx scene (cloth/fluids), also create the body there
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			// Bit 7 (value 128) is ORed in only after the main actor exists, so the main actor is
			// created without it.
			bodyDesc.Flags |= 1 << 7;
			// The second actor is built from the same actor description and kept in rigidBodyFx.
			// It also gets this object as its UserObject.
			rigidBodyFx = MNxPhysics.CreateNxActorFx(actorDesc,parent);
			rigidBodyFx.UserObject = this;
		}
		// InitBase runs last, once rigidBody and, when created, rigidBodyFx have been assigned.
		InitBase();
	}
	
    /// <summary>
    /// Same steps as the first Create, but shapeGroup is applied to both the capsule and the box,
    /// and the box base uses the 0.8 factor.
    /// </summary>
    public void Create(MActor parent, float radius, float height, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.15f;
		bodyDesc.LinearDamping = 0.005f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height;
		capsuleDesc.Radius = radius;
		capsuleDesc.MaterialIndex = MaterialIndex;
        capsuleDesc.Group = shapeGroup;

        float tempSize = radius*2;
        // For r = 1: sqrt(4 / 2) = 1.414, × 0.8 ≈ 1.13, giving a half-extent of about 0.57 on X
        // and Z.
        float SafeBase = 0.8f *(float)System.Math.Sqrt((tempSize*tempSize)/2);

        MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
        boxDesc.Dimensions = new MVector(SafeBase, height+(radius*2), SafeBase) / 2;
        boxDesc.MaterialIndex = MaterialIndex;
        boxDesc.Group = shapeGroup;

		ProcessShapeDesc(capsuleDesc);
		ProcessShapeDesc(boxDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
        actorDesc.AddShapeDesc(capsuleDesc);
        if (!MNxPhysics.PhysXEnabled)
        {
            actorDesc.AddShapeDesc(boxDesc);
        }

		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		rigidBody.UserObject = this;
		rigidBody.SleepLinearVelocity = 0.4f;
		rigidBody.SleepAngularVelocity = 0.6f;
		
		// If we're using Fx scene (cloth/fluids), also create the body there
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			bodyDesc.Flags |= 1 << 7;
			rigidBodyFx = MNxPhysics.CreateNxActorFx(actorDesc,parent);
			rigidBodyFx.UserObject = this;
		}
		InitBase();
	}
	/// <summary>
	/// Creates exactly one actor: in the Fx scene when it is in use and not forced off, otherwise
	/// in the normal scene. rigidBodyFx is not set, and bit 7 is not added.
	/// </summary>
	public void CreateFx(MActor parent, float radius, float height, float mass, ushort MaterialIndex)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.15f;
		bodyDesc.LinearDamping = 0.005f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height;
		capsuleDesc.Radius = radius;
		capsuleDesc.MaterialIndex = MaterialIndex;

        float tempSize = radius*2;
        float SafeBase = 0.8f *(float)System.Math.Sqrt((tempSize*tempSize)/2);

        MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
        boxDesc.Dimensions = new MVector(SafeBase, height+(radius*2), SafeBase) / 2;
        boxDesc.MaterialIndex = MaterialIndex;

		ProcessShapeDesc(capsuleDesc);
		ProcessShapeDesc(boxDesc);
		
		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
        actorDesc.AddShapeDesc(capsuleDesc);
        if (!MNxPhysics.PhysXEnabled)
        {
            actorDesc.AddShapeDesc(boxDesc);
        }

		// The result goes into rigidBody whichever scene it comes from, so the sleep settings
		// below apply in both cases.
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			rigidBody = MNxPhysics.CreateNxActorFx(actorDesc,parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		}
		rigidBody.UserObject = this;
		rigidBody.SleepLinearVelocity = 0.4f;
		rigidBody.SleepAngularVelocity = 0.6f;
		InitBase();
	}
	

    /// <summary>
    /// Single-actor variant, like the other CreateFx, with shapeGroup set on both shapes.
    /// </summary>
    public void CreateFx(MActor parent, float radius, float height, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.15f;
		bodyDesc.LinearDamping = 0.005f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height;
		capsuleDesc.Radius = radius;
		capsuleDesc.MaterialIndex = MaterialIndex;
        capsuleDesc.Group = shapeGroup;

        float tempSize = radius*2;
        float SafeBase = 0.8f *(float)System.Math.Sqrt((tempSize*tempSize)/2);

        MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
        boxDesc.Dimensions = new MVector(SafeBase, height+(radius*2), SafeBase) / 2;
        boxDesc.MaterialIndex = MaterialIndex;
        boxDesc.Group = shapeGroup;

		ProcessShapeDesc(capsuleDesc);
		ProcessShapeDesc(boxDesc);
		
		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
        actorDesc.AddShapeDesc(capsuleDesc);
        if (!MNxPhysics.PhysXEnabled)
        {
            actorDesc.AddShapeDesc(boxDesc);
        }

		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			rigidBody = MNxPhysics.CreateNxActorFx(actorDesc,parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		}
		rigidBody.UserObject = this;
		rigidBody.SleepLinearVelocity = 0.4f;
		rigidBody.SleepAngularVelocity = 0.6f;
		InitBase();
	}
	/// <summary>
	/// Applies the groups mask to both shapes instead of a single group number. Otherwise it
	/// follows the first Create, using the 0.8 box factor.
	/// </summary>
	public void Create(MActor parent, float radius, float height, float mass, ushort MaterialIndex, MNxGroupsMask groupsMask)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.15f;
		bodyDesc.LinearDamping = 0.005f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height;
		capsuleDesc.Radius = radius;
		capsuleDesc.MaterialIndex = MaterialIndex;
		capsuleDesc.GroupsMask = groupsMask;

        float tempSize = radius*2;
        float SafeBase = 0.8f *(float)System.Math.Sqrt((tempSize*tempSize)/2);

        MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
        boxDesc.Dimensions = new MVector(SafeBase, height+(radius*2), SafeBase) / 2;
        boxDesc.MaterialIndex = MaterialIndex;
		// The box gets the same mask as the capsule so that, when it is added, both shapes filter
		// collisions alike.
		boxDesc.GroupsMask = groupsMask;

		ProcessShapeDesc(capsuleDesc);
		ProcessShapeDesc(boxDesc);
		
		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
        actorDesc.AddShapeDesc(capsuleDesc);
        if (!MNxPhysics.PhysXEnabled)
        {
            actorDesc.AddShapeDesc(boxDesc);
        }
		
		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		rigidBody.UserObject = this;
		rigidBody.SleepLinearVelocity = 0.4f;
		rigidBody.SleepAngularVelocity = 0.6f;
		
		// If we're using Fx scene (cloth/fluids), also create the body there
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			// As in the other Create overloads, the flag is added only after the main actor has
			// been created.
			bodyDesc.Flags |= 1 << 7;
			rigidBodyFx = MNxPhysics.CreateNxActorFx(actorDesc,parent);
			rigidBodyFx.UserObject = this;
		}
		InitBase();
	}
}
