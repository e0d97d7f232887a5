/*
 * Spawns a short-lived gib that tumbles under physics and then sinks out of sight. The constructor
 * only stores spawn state. The physics box and model instance are built on the first Tick, so
 * GetNxActor returns null until then. While more than one second of its 7-second lifetime remains,
 * the rigid body drives the actor's transform; in the last second the chunk slides down instead.
 * Models, the material and the model counter are static and shared by every instance.
 */
using ScriptingSystem;

public class BrainChunk : MActor
{
	public static string ClassName = "BrainChunk";

	static bool HasCached = false;					// Keep track of cache status
	static MModel[] StaticModels = {
		MPrecacher.PrecacheModel(ClassName, "brain_part_A.reb", false),
		MPrecacher.PrecacheModel(ClassName, "brain_part_B.reb", false),
		MPrecacher.PrecacheModel(ClassName, "brain_part_C.reb", false),
		MPrecacher.PrecacheModel(ClassName, "brain_part_D.reb", false),
		MPrecacher.PrecacheModel(ClassName, "brain_part_E.reb", false)
	};

	static ushort MyMaterialIndex;
	
	public static void Precache()
	{
		if( !HasCached )
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
			MyMaterialIndex = MNxPhysics.CreateMaterialFx(0.74f, 0.7f);
			//Change the model's transform to be relative to the actor
			foreach (MModel model in StaticModels)
				model.SetTransform(MHelpers.IdentityMatrix);
		}
	}

    NxBox tokBody;
    int SleepingFrames = 0;
    /// <summary>
    /// Shared round-robin counter that is incremented before use, so starting at 0 the first chunk
    /// gets model index 1, then 2, 3, 4, 0, 1 and so on.
    /// </summary>
    static int LastModelIndex = 0;

	public BrainChunk( MWorld world, bool indoors, bool outside, MVector location, MVector velocity ) : base( world )
	{
		Precache();

		Inside = indoors;
		Outside = outside;

		LifeTime = 7.0f;
		GhostObject = true;
        CollisionFlags = COLLISION_FLAGS.COLLIDES_WORLD;
        PhysicsFlags = PHYSICS_FLAGS.SIMPLE_ROTATION;

		Location = location;
		Velocity = velocity;

		// Yaw is random over a full turn (about 0 to 2π radians); the other two angles stay below
		// 0.28, so the chunk starts nearly level.
		Rotation.SetRotations((float)MHelpers.random.NextDouble()*6.28f, (float)MHelpers.random.NextDouble()*0.28f, (float)MHelpers.random.NextDouble()*0.28f);
            if (GameCore.ReachedFXActorLimit())
                LifeTime = 0f;
    }


	private void InitPhysics()
	{
		LastModelIndex++;
		if( LastModelIndex >= StaticModels.Length )
			LastModelIndex = 0;

		MyModel = new MModel();
        StaticModels[LastModelIndex].CreateNewInstance(MyModel);
		tokBody = new NxBox();
        tokBody.CreateFx(this, StaticModels[LastModelIndex].GetWorldBBoxMax(), 2.0f, MyMaterialIndex, 7);
		tokBody.Location = Location;
		tokBody.Velocity = Velocity;
		tokBody.Rotation = Rotation;
		// Each component is in [0,1), so the spin axis points into the positive octant;
		// normalising and then scaling gives a fixed spin speed of 24.
		tokBody.AngularVelocity = new MVector(
			(float)MHelpers.random.NextDouble(),
			(float)MHelpers.random.NextDouble(),
			(float)MHelpers.random.NextDouble()).Normalized() * 24.0f;
        tokBody.rigidBody.SleepLinearVelocity = GameCore.RigidBodyObjectSleepLinearVelocity;
        tokBody.rigidBody.SleepAngularVelocity = GameCore.RigidBodyObjectSleepAngularVelocity;
    }


	public override void Tick()
	{
		if( tokBody == null )
		{
			InitPhysics();
		}
		else
		{
			if( LifeTime > 1f )
			{
                if (tokBody.rigidBody.Sleeping)
                    SleepingFrames++;
                else
                    SleepingFrames = 0;

                // Once the body has slept for two ticks in a row, its transform stops being
                // copied, and the actor holds its last pose.
                if (SleepingFrames < 2)
                    tokBody.rigidBody.CopyTransformationToActor(this);
            }
            else
                Location.y -= 0.25f*MHelpers.DeltaTime;
		}
		base.Tick();
	}

	protected override void DisposeResources()
	{
		if( tokBody != null )
		{
			tokBody.Dispose();
			tokBody = null;
		}

		base.DisposeResources();
	}

	public override MNxActor GetNxActor()
	{
		return (tokBody==null? null : tokBody.rigidBody);
	}

}
