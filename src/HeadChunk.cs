/*
 * Spawns a flying head fragment that tumbles under physics for most of its 7-second life and sinks
 * during the final second. The physics box and model instance are created lazily on the first
 * Tick, cycling through five shared models; until then GetNxActor returns null. A rigid body that
 * has slept for two consecutive ticks no longer drives the actor's transform. UpdateParticles
 * tracks a blood-trail window and decides when the chunk has come to rest.
 */
using ScriptingSystem;

public class HeadChunk : MActor
{
	public static string ClassName = "HeadChunk";

	static bool HasCached = false;					// Keep track of cache status
	static MModel[] StaticModels = {
		MPrecacher.PrecacheModel(ClassName, "headchunk1.reb", false),
		MPrecacher.PrecacheModel(ClassName, "headchunk2.reb", false),
		MPrecacher.PrecacheModel(ClassName, "headchunk3.reb", false),
		MPrecacher.PrecacheModel(ClassName, "headchunk4.reb", false),
		MPrecacher.PrecacheModel(ClassName, "headchunk5.reb", false)
	};
	/// <summary>
	/// Starts at -1 and is incremented before use, so the first head chunk gets model 0, then 1 to
	/// 4, then 0 again; the counter is shared by all instances.
	/// </summary>
	static int LastModelIndex = -1;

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
    float BloodTime = 3f;
    bool StoppedSpawningParticles = false;
    float LastEmitBloodTime;

    MVector previousLocation = new MVector();
    int DeactivateParticleTrailCount = 0;

	public HeadChunk( MWorld world, bool indoors, bool outside, MVector location, MVector velocity ) : base( world )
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

		// Random full-turn yaw plus small tilts below 0.28 on the other two axes.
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
        tokBody.CreateFx(this, StaticModels[LastModelIndex].GetWorldBBoxMax(), 4.0f, MyMaterialIndex, 7);
		tokBody.Location = Location;
		tokBody.Velocity = Velocity;
		tokBody.Rotation = Rotation;
		// Each component lies in [0,1), so the spin axis is in the positive octant; the magnitude
		// is fixed at 24.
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

                // After two sleeping ticks in a row the copy stops, so the actor keeps its last
                // physics pose.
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

	void UpdateParticles()
	{
		if( !StoppedSpawningParticles )
		{
			BloodTime -= MHelpers.DeltaTime;
			
			// Runs at most once per 0.1 s, and only while BloodTime, which starts at 3 s, is still
			// positive.
			if( BloodTime > 0 && MHelpers.Seconds - LastEmitBloodTime > 0.1f)
			{
                // Six checks in a row below 0.01 speed, roughly 0.6 s, mark the chunk as resting
                // and end the trail for good; any faster check resets the count.
                if (tokBody.Velocity.Length() < 0.01f)
				{
					DeactivateParticleTrailCount++;
					if( DeactivateParticleTrailCount == 6 )
					{
						StoppedSpawningParticles = true;
					}
				}
				else
					DeactivateParticleTrailCount = 0;

				LastEmitBloodTime = MHelpers.Seconds;
				Location.Copy(previousLocation);
			}
		}
	}
}
