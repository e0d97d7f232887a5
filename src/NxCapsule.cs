/*
Module  : NxCapsule.cs
Purpose : Defines an Instantiable actor
Date    : 11/2/2004
Comment :
Render entities for Actor create shapes using this template.
*/

using ScriptingSystem;
using CellFactor;

/// <summary>
/// Wraps one capsule shape in a rigid body. Unlike NxSphere, AddedSize here is per instance and can
/// be changed before Create.
/// </summary>
public class NxCapsule : NxRigidBody
{
   // This should be the predominant mechanism for ceating an interactive Capsule
    public float AddedSize = 0.025f;					//  Aids Collision Shape Generation
	public NxCapsule()
	{
	}
	
	public void Create(MActor parent, float radius, float height, float mass, ushort MaterialIndex)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.087f;
		bodyDesc.LinearDamping = 0.007f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		// Both height and radius get the padding, e.g. height 1.0 and radius 0.3 become 1.025 and
		// 0.325.
		capsuleDesc.Height = height+AddedSize;
		capsuleDesc.Radius = radius+AddedSize;
		capsuleDesc.MaterialIndex = MaterialIndex;
		MMatrix localPose = new MMatrix();
		// Turns the capsule axis 90 degrees about X, so its length lies along another axis of the
		// owner.
		localPose.RotateX(90);
		capsuleDesc.LocalPose = localPose;
		// Called after LocalPose is assigned, so the rotated pose is what gets processed.
		ProcessShapeDesc(capsuleDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
		actorDesc.AddShapeDesc(capsuleDesc);
		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		rigidBody.UserObject = this;
		
		// If we're using Fx scene (cloth/fluids), also create the body there
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			// Changes the shared body description only after the main actor exists, so only the
			// effects-scene copy carries this flag.
			bodyDesc.Flags |= 1 << 7;
			rigidBodyFx = MNxPhysics.CreateNxActorFx(actorDesc,parent);
			rigidBodyFx.UserObject = this;
		}
		// Runs only after both bodies have been created.
		InitBase();
	}
	
    /// <summary>
    /// Adds a collision group; otherwise the same as the plain overload, including the rotated
    /// pose.
    /// </summary>
    public void Create(MActor parent, float radius, float height, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.087f;
		bodyDesc.LinearDamping = 0.007f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height+AddedSize;
		capsuleDesc.Radius = radius+AddedSize;
		capsuleDesc.MaterialIndex = MaterialIndex;
		MMatrix localPose = new MMatrix();
		localPose.RotateX(90);
		capsuleDesc.LocalPose = localPose;
        capsuleDesc.Group = shapeGroup;
		ProcessShapeDesc(capsuleDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
		actorDesc.AddShapeDesc(capsuleDesc);
		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		rigidBody.UserObject = this;
		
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
	/// Creates a single body in whichever scene applies; rigidBodyFx is not set.
	/// </summary>
	public void CreateFx(MActor parent, float radius, float height, float mass, ushort MaterialIndex)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.087f;
		bodyDesc.LinearDamping = 0.007f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height+AddedSize;
		capsuleDesc.Radius = radius+AddedSize;
		capsuleDesc.MaterialIndex = MaterialIndex;
		MMatrix localPose = new MMatrix();
		localPose.RotateX(90);
		capsuleDesc.LocalPose = localPose;
		ProcessShapeDesc(capsuleDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
		actorDesc.AddShapeDesc(capsuleDesc);
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			rigidBody = MNxPhysics.CreateNxActorFx(actorDesc,parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		}
		rigidBody.UserObject = this;
		InitBase();
	}
	

    /// <summary>
    /// Group-assigning variant of CreateFx; the group is set before the pose here, which does not
    /// change the result.
    /// </summary>
    public void CreateFx(MActor parent, float radius, float height, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
	    Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.087f;
		bodyDesc.LinearDamping = 0.007f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height+AddedSize;
		capsuleDesc.Radius = radius+AddedSize;
		capsuleDesc.MaterialIndex = MaterialIndex;
        capsuleDesc.Group = shapeGroup;
		MMatrix localPose = new MMatrix();
		localPose.RotateX(90);
		capsuleDesc.LocalPose = localPose;
		ProcessShapeDesc(capsuleDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
		actorDesc.AddShapeDesc(capsuleDesc);
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			rigidBody = MNxPhysics.CreateNxActorFx(actorDesc,parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		}
		rigidBody.UserObject = this;
		InitBase();
	}
	/// <summary>
	/// This overload also assigns a groups mask, and uses the same rotated LocalPose as the other
	/// capsule overloads.
	/// </summary>
	public void Create(MActor parent, float radius, float height, float mass, ushort MaterialIndex, MNxGroupsMask groupsMask)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.087f;
		bodyDesc.LinearDamping = 0.007f;
		bodyDesc.Mass = mass;
		
		// Create a capsule shape
		MNxCapsuleShapeDesc capsuleDesc = new MNxCapsuleShapeDesc();
		capsuleDesc.Height = height+AddedSize;
		capsuleDesc.Radius = radius+AddedSize;
		capsuleDesc.MaterialIndex = MaterialIndex;
		capsuleDesc.GroupsMask = groupsMask;
		MMatrix localPose = new MMatrix();
		localPose.RotateX(90);
		capsuleDesc.LocalPose = localPose;
		ProcessShapeDesc(capsuleDesc);

		// Create an untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		
		// Create the body
		actorDesc.AddShapeDesc(capsuleDesc);
		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		rigidBody.UserObject = this;
		
		// If we're using Fx scene (cloth/fluids), also create the body there
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			bodyDesc.Flags |= 1 << 7;
			rigidBodyFx = MNxPhysics.CreateNxActorFx(actorDesc,parent);
			rigidBodyFx.UserObject = this;
		}
		InitBase();
	}
}
