/*
Module  : NxSphere.cs
Purpose : Defines an Instantiable actor
Date    : 11/2/2004
Comment :
Render entities for Actor create shapes using this template.
*/

using ScriptingSystem;
using CellFactor;

/// <summary>
/// Wraps a single sphere shape in a rigid body placed at the owner's rotation and location. Every
/// overload pads the radius by AddedSize.
/// </summary>
public class NxSphere : NxRigidBody
{
   // This should be the predominant mechanism for ceating an outlined sphere
	public static float AddedSize = 0.025f;				//  Aids Collision Shape Generation
	public NxSphere()
	{		
	}
	public void Create(MActor parent, float sphereRadius, float mass, ushort MaterialIndex)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.125f;
		bodyDesc.LinearDamping = 0.0075f;
		bodyDesc.Mass = mass;

		// Create a local-space shape description; pose is transformed relative to parent actor
		MNxSphereShapeDesc sphereDesc = new MNxSphereShapeDesc();
		// The shape is larger than the requested radius, e.g. 0.5 becomes 0.525.
		sphereDesc.Radius = sphereRadius+NxSphere.AddedSize;
		sphereDesc.MaterialIndex = MaterialIndex;
		// Runs after size, material and any group or mask are set, so it sees the finished shape.
		ProcessShapeDesc(sphereDesc);

		// Create a untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		// The pose is read from Parent at creation only; later moves of the owner are not applied
		// here.
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		// Create the body
		actorDesc.AddShapeDesc(sphereDesc);
		rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		// Links the physics actor back to this object so lookups from the actor can find it.
		rigidBody.UserObject = this;

		// If we're using Fx scene (cloth/fluids), also create the body there
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			// The flag is set on bodyDesc, which actorDesc already holds, so it reaches only the
			// effects-scene actor created next, not the one already built.
			bodyDesc.Flags |= 1 << 7;
			rigidBodyFx = MNxPhysics.CreateNxActorFx(actorDesc,parent);
			rigidBodyFx.UserObject = this;
		}
		// Called last, once rigidBody and any rigidBodyFx exist.
		InitBase();
	}
	
    /// <summary>
    /// Same as the plain overload but puts the sphere in the given collision group.
    /// </summary>
    public void Create(MActor parent, float sphereRadius, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.125f;
		bodyDesc.LinearDamping = 0.0075f;
		bodyDesc.Mass = mass;

		// Create a local-space shape description; pose is transformed relative to parent actor
		MNxSphereShapeDesc sphereDesc = new MNxSphereShapeDesc();
		sphereDesc.Radius = sphereRadius+NxSphere.AddedSize;
		sphereDesc.MaterialIndex = MaterialIndex;
        sphereDesc.Group = shapeGroup;
		ProcessShapeDesc(sphereDesc);

		// Create a untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		// Create the body
		actorDesc.AddShapeDesc(sphereDesc);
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
	/// Builds only one body, in the effects scene when it is in use and allowed, otherwise in the
	/// main scene; rigidBodyFx is left untouched.
	/// </summary>
	public void CreateFx(MActor parent, float sphereRadius, float mass, ushort MaterialIndex)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.125f;
		bodyDesc.LinearDamping = 0.0075f;
		bodyDesc.Mass = mass;

		// Create a local-space shape description; pose is transformed relative to parent actor
		MNxSphereShapeDesc sphereDesc = new MNxSphereShapeDesc();
		sphereDesc.Radius = sphereRadius+NxSphere.AddedSize;
		sphereDesc.MaterialIndex = MaterialIndex;
		ProcessShapeDesc(sphereDesc);

		// Create a untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		// Create the body		
		actorDesc.AddShapeDesc(sphereDesc);
		if (MNxPhysics.IsUsingFxScene && (!ForceNoFxScene))
		{
			rigidBody = MNxPhysics.CreateNxActorFx(actorDesc,parent);
		}
		else
		{
			rigidBody = MNxPhysics.CreateNxActor(actorDesc,parent);
		}
		// Set after either branch so the back link exists whichever scene made the body.
		rigidBody.UserObject = this;
		InitBase();
	}

    public void CreateFx(MActor parent, float sphereRadius, float mass, ushort MaterialIndex, ushort shapeGroup)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.125f;
		bodyDesc.LinearDamping = 0.0075f;
		bodyDesc.Mass = mass;

		// Create a local-space shape description; pose is transformed relative to parent actor
		MNxSphereShapeDesc sphereDesc = new MNxSphereShapeDesc();
		sphereDesc.Radius = sphereRadius+NxSphere.AddedSize;
		sphereDesc.MaterialIndex = MaterialIndex;
        sphereDesc.Group = shapeGroup;
		ProcessShapeDesc(sphereDesc);

		// Create a untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		// Create the body		
		actorDesc.AddShapeDesc(sphereDesc);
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
	/// Filters collisions by a groups mask instead of a single group number.
	/// </summary>
	public void Create(MActor parent, float sphereRadius, float mass, ushort MaterialIndex, MNxGroupsMask groupsMask)
	{
		Parent = parent;
		// Create an untransformed NxBodyDesc
		MNxBodyDesc bodyDesc = new MNxBodyDesc();
		bodyDesc.AngularDamping = 0.125f;
		bodyDesc.LinearDamping = 0.0075f;
		bodyDesc.Mass = mass;

		// Create a local-space shape description; pose is transformed relative to parent actor
		MNxSphereShapeDesc sphereDesc = new MNxSphereShapeDesc();
		sphereDesc.Radius = sphereRadius+NxSphere.AddedSize;
		sphereDesc.MaterialIndex = MaterialIndex;
		sphereDesc.GroupsMask = groupsMask;
		ProcessShapeDesc(sphereDesc);

		// Create a untransformed BodyDesc
		MNxActorDesc actorDesc = new MNxActorDesc();
		actorDesc.Body = bodyDesc;
		actorDesc.GlobalPose = new MMatrix(Parent.Rotation, Parent.Location);
		// Create the body
		actorDesc.AddShapeDesc(sphereDesc);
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
