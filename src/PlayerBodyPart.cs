/*
 * Turns one limb or section of a killed player into a physics-driven corpse piece that leaves
 * blood behind. The constructor picks one of seven shared models, offsets the spawn point from the
 * body origin along its facing, and adjusts rotation and launch velocity per part. The physics box
 * is built on the first Tick. While more than one second of its 10-second life remains, the actor
 * follows the box, and the blood trail gets a node every 0.1 s until the part rests or 3 s pass.
 * Rigid-body contacts drop small blood stains onto the ground below.
 */
using ScriptingSystem;

public class PlayerBodyPart : MActor
{
	public enum BodyPart :int
	{
		Unknown		= 0,
		Head		= 1,
		Trunk		= 2,
		Pelvis		= 3,
		LeftArm		= 4,
		RightArm	= 5,
		LeftUpperLeg	= 6,
		LeftLowerLeg	= 7,
		LeftFoot		= 8,
		RightUpperLeg	= 9,
		RightLowerLeg	= 10,
		RightFoot		= 11
	}
	BodyPart m_BodyPart;

	public static string ClassName = "PlayerBodyPart";

	static bool HasCached = false;					// Keep track of cache status
	/// <summary>
	/// Precache is guarded by this flag rather than HasCached, so model transforms and the physics
	/// material are set up once even if caching reports false.
	/// </summary>
	static bool initStatics = false;
	static MModel[] StaticModels = {
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_arm.reb", false),
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_lowerleg.reb", false),
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_head.reb", false),
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_pelvis.reb", false),
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_trunk.reb", false),
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_upperleg.reb", false),
		MPrecacher.PrecacheModel(ClassName, "gc_corpse_foot.reb", false)
	};
    static int StaticParticlesPointer = MPrecacher.PrecacheActorPointer(ClassName, "Effect_BloodTrail.reb");

	static ushort MyMaterialIndex;
	/// <summary>
	/// Counts the enum's named parts, excluding Unknown.
	/// </summary>
	public static int NumOfBodyParts = 11;

	Effect_BloodParticleTrail m_ParticleTrail;

	public static void Precache()
	{
		if (!initStatics)
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);

			//Change the model's transform to be relative to the actor
			foreach (MModel model in StaticModels)
				model.SetTransform(MHelpers.IdentityMatrix);

            MyMaterialIndex = MNxPhysics.CreateMaterial(0.6f, 1f);
			MNxPhysics.SetMaterialProperties(MyMaterialIndex, 0.4f, 1.1f);

			initStatics = true;
		}
	}

    NxBox tokBody;
    int m_ModelIndex;
    MVector m_RigidVelocity;

	float MaxLifeTime = 10;
	Effect_ShadedParticles smokeParticles = null;

    MVector previousLocation = new MVector();
    float LastEmitBloodTime;
    float BloodTime = 3f;
    bool StoppedSpawningParticles = false;
    int DeactivateParticleTrailCount = 0;

	public PlayerBodyPart( MWorld world, MVector location, MMatrix rotation, MVector velocity, BodyPart bodyPart ) : base( world )
	{
		Precache();

		m_BodyPart = bodyPart;
		m_ModelIndex = GetModelIndex( bodyPart );

		MyModel = new MModel();
        StaticModels[m_ModelIndex].CreateNewInstance(MyModel);


		LifeTime = MaxLifeTime;
		GhostObject = true;

		Rotation = new MMatrix(rotation);
		Rotation.RotateY(180f);
		// Must be set before GetModelLocation, which adds the head's upward boost to it.
		m_RigidVelocity = new MVector(velocity*1.5f);

		Location = location;
		// Replaces the given origin with the part's offset position. The same call also changes
		// Rotation for some limbs, so it must come after the 180-degree turn above.
		Location = GetModelLocation(m_BodyPart);

		if (GameCore.ReachedFXActorLimit())
            LifeTime = 0f;

		// No trail is created on dedicated servers or for the head.
		if (!MHelpers.IsDedicated() && m_BodyPart != BodyPart.Head)
			m_ParticleTrail = new Effect_BloodParticleTrail(MyWorld);
    }


    private void InitPhysics()
	{
		tokBody = new NxBox();
		tokBody.m_UseCollisionCallback = true;
        // The collision box uses 60% of the model's bounding extent, and collision callbacks are
        // enabled for this box.
        tokBody.CreateFx(this, StaticModels[m_ModelIndex].GetWorldBBoxMax()*0.6f, 3.0f, MyMaterialIndex, 7);
		tokBody.rigidBody.Group = 2;
		tokBody.Location = Location;
		tokBody.Rotation = Rotation;
		tokBody.Velocity = m_RigidVelocity;
		tokBody.AngularVelocity = new MVector(
			(float)MHelpers.random.NextDouble(),
			(float)MHelpers.random.NextDouble(),
			(float)MHelpers.random.NextDouble()).Normalized() * 10.0f;
	}


	public override void Tick()
	{
		if( tokBody == null )
		{
			InitPhysics();
		}
		if( LifeTime > 1f )
		{
			// This also runs on the first tick, right after InitPhysics.
			Location = tokBody.Location;
            Rotation = tokBody.Rotation;
        }
		else
		{
			Location.y -= 0.3f*MHelpers.DeltaTime;
		}

		UpdateParticles();
		base.Tick();
	}

	void UpdateParticles()
	{
		if( !StoppedSpawningParticles )
		{
			BloodTime -= MHelpers.DeltaTime;
			
			if( BloodTime > 0 && MHelpers.Seconds - LastEmitBloodTime > 0.1f)
			{
                // Six consecutive checks below 0.001 speed, about 0.6 s, count as resting: the
                // trail is told it is no longer alive and spawning stops for good.
                if (tokBody.Velocity.Length() < 0.001f)
				{
					DeactivateParticleTrailCount++;
					if( DeactivateParticleTrailCount == 6 )
					{
						if (m_ParticleTrail != null) m_ParticleTrail.IsAlive(false);
						StoppedSpawningParticles = true;
					}
				}
				else
					DeactivateParticleTrailCount = 0;

				LastEmitBloodTime = MHelpers.Seconds;
				Location.Copy(previousLocation);
				// While the part is bleeding, a node is added every 0.1 s, so at most about 30 are
				// added over the 3-second window.
				if (!StoppedSpawningParticles && m_ParticleTrail != null) m_ParticleTrail.AddNode(Location);
			}
		}
	}

	protected override void DisposeResources()
	{
		// Keeps the trail for 10 more seconds after the part itself is disposed.
		if (m_ParticleTrail != null) m_ParticleTrail.LifeTime = 10.0f;

		if( tokBody != null )
		{
			tokBody.Dispose();
			tokBody = null;
		}

		if (smokeParticles != null) 
		{
			smokeParticles.StopSpawningParticles();
			smokeParticles.LifeTime = 3.0f;
			smokeParticles = null;
		}

        base.DisposeResources();
	}

	public override MNxActor GetNxActor()
	{
		return (tokBody==null? null : tokBody.rigidBody);
	}


	int GetModelIndex(BodyPart bodyPart)
	{
		// Left and right limbs share one model; Unknown and any unlisted value keep index 0, the
		// arm model.
		int index = 0;

		switch (bodyPart)
		{
			case BodyPart.Head:
				index = 2;
				break;
			case BodyPart.Trunk:
				index = 4;
				break;
			case BodyPart.Pelvis:
				index = 3;
				break;
			case BodyPart.LeftArm: case BodyPart.RightArm:
				index = 0;
				break;
			case BodyPart.LeftUpperLeg: case BodyPart.RightUpperLeg:
				index = 5;
				break;
			case BodyPart.LeftLowerLeg: case BodyPart.RightLowerLeg:
				index = 1;
				break;
			case BodyPart.LeftFoot: case BodyPart.RightFoot:
				index = 6;
				break;
		}
		return index;
	}

	MVector GetModelLocation(BodyPart bodyPart)
	{
		MVector bodyPartLocation = new MVector( Location );
		// Offsets use the part's own right vector. For example, LeftArm from origin (0,0,0) with
		// right vector (1,0,0) ends at (-0.4, 0.35, 0).
		MVector sideVector = Rotation.GetRight();

		switch (bodyPart)
		{
			case BodyPart.Head:
				bodyPartLocation.y += 0.9f;
				// Only the head gets an extra upward 4 added to its launch velocity.
				m_RigidVelocity += new MVector(0, 4, 0);
				break;
			case BodyPart.Trunk:
				bodyPartLocation.y += 0.55f;
				break;
			case BodyPart.Pelvis:
				bodyPartLocation.y += 0.15f;
				break;
			case BodyPart.LeftArm:
				bodyPartLocation.y += 0.35f;
                bodyPartLocation -= sideVector*0.4f;
				break;
			case BodyPart.RightArm:
				bodyPartLocation.y += 0.35f;
                bodyPartLocation += sideVector*0.4f;
                Rotation.RotateY(-180);
				break;
			case BodyPart.LeftUpperLeg:
				bodyPartLocation.y -= 0.15f;
                bodyPartLocation -= sideVector*0.15f;
				Rotation.RotateY(270);
				break;
			case BodyPart.RightUpperLeg:
				bodyPartLocation.y -= 0.15f;
                bodyPartLocation += sideVector*0.15f;
				Rotation.RotateY(90);
				break;
			case BodyPart.LeftLowerLeg:
				bodyPartLocation.y -= 0.55f;
                bodyPartLocation += sideVector*0.15f;
				Rotation.RotateY(-90);
				break;
			case BodyPart.RightLowerLeg:
				bodyPartLocation.y -= 0.55f;
                bodyPartLocation -= sideVector*0.15f;
				Rotation.RotateY(180);
				break;
			case BodyPart.LeftFoot:
				bodyPartLocation.y -= 0.85f;
                bodyPartLocation -= sideVector*0.15f;
				break;
			case BodyPart.RightFoot:
				bodyPartLocation.y -= 0.85f;
                bodyPartLocation += sideVector*0.15f;
				break;
		}
		return bodyPartLocation;
	}

	public override void RigidBodyContact( MCollisionInfo info )
	{
		// Stains stop once the part has come to rest. If BloodTime runs out first, that flag is
		// never set and contacts keep spawning stains.
		if (MyWorld == null || StoppedSpawningParticles)
			return;

		MCollisionInfo ci = new MCollisionInfo();
		// Casts 0.65 units straight down. The stain is raised 0.015 along world up from the hit
		// point and oriented to the surface normal.
		if( MyWorld.CollisionCheckRay(this, Location, Location+MHelpers.VectorDown*0.65f, MCheckType.CHECK_FOR_STEPUP, ci) )
		{
			new TinyBloodStain(MyWorld, ci.point + MHelpers.VectorUp*0.015f, ci.normal);
		}
	}
}
