/*
 * Spawns short-lived debris actors that each ride a physics box after an impact. Each chunk class
 * precaches its model set and physics material once. Each instance sets its starting pose in the
 * constructor, builds its box body on its first Tick, and copies the body's pose back each tick
 * until the body sleeps. It removes itself once its lifetime has run out and it is off screen.
 * Both chunk classes share the counter on TinyDirtPhysicsChunk: they increment it on construction,
 * decrement it in DisposeResources, and give up at once when it passes its cap or the FX actor
 * limit is reached.
 */
using ScriptingSystem;

public class TinyDirtPhysicsChunk
{
	/// <summary>
	/// Cap on the shared count of live debris chunks; a chunk whose construction pushes the count
	/// above 700 sets its LifeTime to zero.
	/// </summary>
	public const int MaxPhysicsFX = 700;
	/// <summary>
	/// Shared by both metal chunk classes: incremented in their constructors and decremented in
	/// their DisposeResources.
	/// </summary>
	public static int NumPhysicsFX = 0;

	public TinyDirtPhysicsChunk()
	{
	}

}


/// <summary>
/// tiny metal physics chunks from impacts
/// </summary>
public class TinyMetalPhysicsChunk : MActor
{
	#region static

	public static string ClassName = "TinyMetalPhysicsChunk";

	static bool HasCached = false;

	/// <summary>
	/// Metal and cement models alternate, and InitPhysics walks through them in order using the
	/// static LastModelIndex rather than picking at random.
	/// </summary>
	static MModel[] StaticModels = new MModel[]
	{
		MPrecacher.PrecacheModel( ClassName, "tiny_metal_chunk_1.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_cement_chunk_1.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_metal_chunk_2.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_cement_chunk_2.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_metal_chunk_3.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_cement_chunk_3.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_metal_chunk_4.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_cement_chunk_4.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_metal_chunk_5.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "tiny_cement_chunk_5.reb", false )
	};

	private static ushort MyMaterialIndex;

	#endregion


	/// <summary>
	/// Registers the class with the precacher and creates the physics material used by every chunk
	/// of this class. It also resets each template model to the identity transform, so the world
	/// bounding box read in InitPhysics carries no leftover transform.
	/// </summary>
	public static void Precache()
	{
		if(!HasCached)
		{
			HasCached = MPrecacher.Precache( ClassName, HasCached );

			MyMaterialIndex = MNxPhysics.CreateMaterialFx( 0.74f, 0.7f );

			foreach(MModel Model in StaticModels)
			{
				Model.SetTransform( MHelpers.IdentityMatrix );
			}
		}
	}


	///<summary>
	/// Constructor
	///</summary>
	public TinyMetalPhysicsChunk(MWorld world, bool indoors, MVector location, MVector velocity) : base(world)
	{
		// Called from every constructor so the material index and models are ready before the
		// first Tick calls InitPhysics.
		Precache();

		Inside			= indoors;
		Outside 		= !Inside;

		MyLifeTime		= 4.0f;


		GhostObject		= true;
		CollisionFlags	= COLLISION_FLAGS.WALKTHROUGH;

		PhysicsFlags	= PHYSICS_FLAGS.FX;	// do not use any extra forces

		Location 		= location;
		Velocity 		= velocity;
		// The first angle is random up to about 2π, so any heading; the other two stay within 0.28
		// for a slight tilt.
		Rotation.SetRotations(6.28f*(float)MHelpers.random.NextDouble(),
							  0.28f*(float)(MHelpers.random.NextDouble()),
							  0.28f*(float)(MHelpers.random.NextDouble()));

		TinyDirtPhysicsChunk.NumPhysicsFX++;

		// The count is raised before this test, so a rejected chunk still holds a slot until
		// DisposeResources gives it back.
		if(TinyDirtPhysicsChunk.NumPhysicsFX > TinyDirtPhysicsChunk.MaxPhysicsFX ||
		   GameCore.ReachedFXActorLimit())
		{
			LifeTime = 0;
		}
	}


	///<summary>
	/// Initialize physics body
	///</summary>
	void InitPhysics()
	{
		// The index is raised before use, so starting from 0 the first chunk takes model 1. With
		// ten models the order is 1 through 9, then 0, then 1 again.
		LastModelIndex++;
		if(LastModelIndex >= StaticModels.Length)
		{
			LastModelIndex = 0;
		}

		MyModel = new MModel();
		StaticModels[LastModelIndex].CreateNewInstance( MyModel );

		// The box collider is sized from the template's bounding-box maximum, uses the material
		// made in Precache, and sits in the low debris collision group.
		tokBody			= new NxBox();
		tokBody.CreateFx( this,
						  StaticModels[LastModelIndex].GetWorldBBoxMax(),
						  1.0f,
						  MyMaterialIndex,
						  (ushort)MNxPhysics.GetCollisionGroup("COLL_DEBRIS_LOW") );

		tokBody.Location = Location;
		tokBody.Velocity = Velocity;
		tokBody.Rotation = Rotation;
		// Each random component lies in [0,1), so the spin axis never has a negative component;
		// after normalizing, the spin magnitude is 24.
		tokBody.AngularVelocity = new MVector((float)MHelpers.random.NextDouble(),
											  (float)MHelpers.random.NextDouble(),
											  (float)MHelpers.random.NextDouble()).Normalized() * 24.0f;

		tokBody.rigidBody.SleepLinearVelocity  = GameCore.RigidBodyObjectSleepLinearVelocity;
		tokBody.rigidBody.SleepAngularVelocity = GameCore.RigidBodyObjectSleepAngularVelocity;
	}


	/// <summary>
	/// The physics body is created on the first tick rather than in the constructor; later ticks
	/// update the actor from the body.
	/// </summary>
	public override void Tick()
	{
		if(tokBody == null)
		{
			InitPhysics();
		}
		else
		{
			if(tokBody.rigidBody.Sleeping)
			{
				SleepingFrames++;
			}
			else
			{
				SleepingFrames = 0;
			}

			// Copying continues for one frame after the body sleeps: the first sleeping frame
			// gives 1 and still copies, the second gives 2 and stops, so the actor keeps its final
			// resting pose.
			if(SleepingFrames < 2)
			{
				tokBody.rigidBody.CopyTransformationToActor(this);
			}
		}

		MyLifeTime -= MHelpers.DeltaTime;
		// Once the lifetime has expired, the view test runs at most once per second. The chunk is
		// removed only when its model is outside the camera frustum, so visible debris remains
		// until it leaves view.
		if(MyLifeTime < 0.0f && MHelpers.Seconds - LastCheckedDeletionViewTime > 1.0f)
		{
			LastCheckedDeletionViewTime = (float)MHelpers.Seconds;

			if(!MCameraHandler.GetCamera().IsInFrustum(MyModel))
			{
				LifeTime = 0;
			}
		}

		base.Tick();
	}

	///<summary>
	/// Cleanup
	///</summary>
	override protected void DisposeResources()
	{
		// Returns the slot taken in the constructor, including for chunks rejected there.
		TinyDirtPhysicsChunk.NumPhysicsFX--;

		if(tokBody != null)
		{
			tokBody.Dispose();
			tokBody = null;
		}

		base.DisposeResources();
	}


	///<summary>
	/// Get the NxActor
	///</summary>
	public override MNxActor GetNxActor()
	{
		// Null until the first Tick has run InitPhysics, and again after DisposeResources.
		if(tokBody != null)
		{
			return tokBody.rigidBody;
		}

		return null;
	}


	/// <summary>
	/// Static, so all instances of this class share one rotation through the model list.
	/// </summary>
	private static int			LastModelIndex;
	private float MyLifeTime;

	NxBox tokBody;
	/// <summary>
	/// Counts consecutive ticks the body has reported sleeping; it goes back to 0 when the body
	/// wakes.
	/// </summary>
	private int SleepingFrames;
	/// <summary>
	/// Holds the Seconds value of the last off-screen check; it starts at 0.
	/// </summary>
	private float LastCheckedDeletionViewTime;
}


/// <summary>
/// large metal physics chunks from impacts
/// </summary>
public class LargeMetalPhysicsChunk : MActor
{
	#region static

	public static string ClassName = "LargeMetalPhysicsChunk";

	static bool HasCached = false;

	static MModel[] StaticModels = new MModel[]
	{
		MPrecacher.PrecacheModel( ClassName, "metal_chunk_1.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "cement_chunk01.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "metal_chunk_2.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "cement_chunk02.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "metal_chunk_3.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "metal_chunk_4.reb", false ),
		MPrecacher.PrecacheModel( ClassName, "metal_chunk_5.reb", false )
	};

	private static ushort MyMaterialIndex;

	#endregion


	public static void Precache()
	{
		if(!HasCached)
		{
			HasCached = MPrecacher.Precache( ClassName, HasCached );

			MyMaterialIndex = MNxPhysics.CreateMaterialFx( 0.74f, 0.6f );

			foreach(MModel Model in StaticModels)
			{
				Model.SetTransform( MHelpers.IdentityMatrix );
			}
		}
	}


	///<summary>
	/// Constructor
	///</summary>
	public LargeMetalPhysicsChunk(MWorld world, bool indoors, MVector location, MVector velocity) : base(world)
	{
		Precache();

		Inside			= indoors;
		Outside 		= !Inside;

		// Large chunks wait 20 seconds before the off-screen removal check begins, against 4 for
		// tiny chunks.
		MyLifeTime		= 20.0f;


		GhostObject		= true;
		CollisionFlags	= COLLISION_FLAGS.WALKTHROUGH;

		PhysicsFlags	= PHYSICS_FLAGS.FX;	// do not use any extra forces

		Location 		= location;
		Velocity 		= velocity;
		Rotation.SetRotations(6.28f*(float)(MHelpers.random.NextDouble()),
							  0.28f*(float)(MHelpers.random.NextDouble()),
							  0.28f*(float)(MHelpers.random.NextDouble()));

		// Uses the same counter and cap as tiny chunks, so many large chunks also leave fewer
		// slots for tiny ones.
		TinyDirtPhysicsChunk.NumPhysicsFX++;

		if(TinyDirtPhysicsChunk.NumPhysicsFX > TinyDirtPhysicsChunk.MaxPhysicsFX ||
		   GameCore.ReachedFXActorLimit())
		{
			LifeTime = 0;
		}
	}


	///<summary>
	/// Initialize physics body
	///</summary>
	void InitPhysics()
	{
		// Cycles through seven models, starting at index 1 as tiny chunks do.
		LastModelIndex++;
		if(LastModelIndex >= StaticModels.Length)
		{
			LastModelIndex = 0;
		}

		MyModel = new MModel();
		StaticModels[LastModelIndex].CreateNewInstance( MyModel );

		tokBody			= new NxBox();
		tokBody.CreateFx( this,
						  StaticModels[LastModelIndex].GetWorldBBoxMax(),
						  1.0f,
						  MyMaterialIndex,
						  (ushort)MNxPhysics.GetCollisionGroup("COLL_DEBRIS_LOW") );

		tokBody.Location = Location;
		tokBody.Velocity = Velocity;
		tokBody.Rotation = Rotation;
		// Spin magnitude here is 22, against 24 for tiny chunks.
		tokBody.AngularVelocity = new MVector((float)MHelpers.random.NextDouble(),
											  (float)MHelpers.random.NextDouble(),
											  (float)MHelpers.random.NextDouble()).Normalized() * 22.0f;

		tokBody.rigidBody.SleepLinearVelocity  = GameCore.RigidBodyObjectSleepLinearVelocity;
		tokBody.rigidBody.SleepAngularVelocity = GameCore.RigidBodyObjectSleepAngularVelocity;
	}


	public override void Tick()
	{
		if(tokBody == null)
		{
			InitPhysics();
		}
		else
		{
			if(tokBody.rigidBody.Sleeping)
			{
				SleepingFrames++;
			}
			else
			{
				SleepingFrames = 0;
			}

			if(SleepingFrames < 2)
			{
				tokBody.rigidBody.CopyTransformationToActor(this);
			}
		}

		MyLifeTime -= MHelpers.DeltaTime;
		if(MyLifeTime < 0.0f && MHelpers.Seconds - LastCheckedDeletionViewTime > 1.0f)
		{
			LastCheckedDeletionViewTime = (float)MHelpers.Seconds;

			if(!MCameraHandler.GetCamera().IsInFrustum(MyModel))
			{
				LifeTime = 0;
			}
		}

		// A large chunk that falls below GameCore.MinimumY is removed at once, whatever its
		// lifetime or visibility.
		if(Location.y < GameCore.MinimumY)
		{
			LifeTime = 0;
		}

		base.Tick();
	}

	///<summary>
	/// Cleanup
	///</summary>
	override protected void DisposeResources()
	{
		TinyDirtPhysicsChunk.NumPhysicsFX--;

		if(tokBody != null)
		{
			tokBody.Dispose();
			tokBody = null;
		}

		base.DisposeResources();
	}


	///<summary>
	/// Get the NxActor
	///</summary>
	public override MNxActor GetNxActor()
	{
		if(tokBody != null)
		{
			return tokBody.rigidBody;
		}

		return null;
	}


	private static int			LastModelIndex;
	private float MyLifeTime;

	NxBox tokBody;
	private int SleepingFrames;
	private float LastCheckedDeletionViewTime;
}
