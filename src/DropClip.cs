/*
 * Spawns a short-lived physics prop at a given location and velocity, creating its physics box
 * lazily on the first Tick rather than in the constructor. Static state caches the model and a
 * physics material once for the whole class. While LifeTime exceeds 1, the actor copies the box's
 * pose. After that it sinks, and falling below the world minimum zeroes LifeTime.
 */
using ScriptingSystem;

public class DropClip : MActor
{
    public DropClip(MWorld world, bool indoors, bool outside, MVector location, MVector velocity)
        : base(world)
    {
        // Makes sure the shared model and material exist before any instance builds its physics.
        Precache();
        Inside = indoors;
        Outside = outside;
        LifeTime = 20.0f;
        this.GhostObject = true;
        this.CollisionFlags = COLLISION_FLAGS.CF_EXEMPT;
        this.PhysicsFlags = PHYSICS_FLAGS.PF_DYNAMIC_BODY;
        this.Location = location;
        this.Velocity = velocity;
    }

    public static void Precache()
    {
        if (!HasCached)
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
            MyMaterialIndex = MNxPhysics.CreateMaterialFx(0.74F, 0.70F);
            StaticModel.SetTransform(MHelpers.IdentityMatrix);
        }
    }

    private void InitPhysics()
    {
        //init model
        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);

        //init physics
        tokBody = new NxBox();
        // The box is sized from the shared model's world bounding-box maximum and placed in the
        // debris collision group.
        tokBody.CreateFx(this, StaticModel.GetWorldBBoxMax(), 1.0F, MyMaterialIndex, (ushort)CollisionGroup.CG_DEBRIS);
        tokBody.Location = this.Location;
        tokBody.Velocity = this.Velocity;
        tokBody.Rotation = this.Rotation;
        // Each random component lies in [0,1), so after normalizing, the spin has magnitude 8 with
        // non-negative axes.
        tokBody.AngularVelocity = new MVector((float)MHelpers.random.NextDouble(), (float)MHelpers.random.NextDouble(), (float)MHelpers.random.NextDouble()).Normalized() * 8.0f;
    }

    public override void Tick()
    {
        if (tokBody == null)
        {
            InitPhysics();
        }
        else
            if (LifeTime > 1.0f)
            {
                Location = tokBody.Location;
                Rotation = tokBody.Rotation;
            }
            else
            {
                // The box is no longer followed here, so the actor sinks by DeltaTime units each
                // tick.
                Location.y -= MHelpers.DeltaTime;
            }

        if (Location.y < GameCore.MinimumY)
        {
            LifeTime = 0.0f;
        }
        base.Tick();
    }

    protected override void DisposeResources()
    {
        if (tokBody != null)
        {
            tokBody.Dispose();
            tokBody = null;
        }
        base.DisposeResources();
    }

    public override MNxActor GetNxActor()
    {
        // Returns null before the first Tick and after disposal.
        return tokBody == null ? null : tokBody.rigidBody;
    }

    NxBox tokBody;

    public static string ClassName = "DropClip";
    private static bool HasCached = false;
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "R5_Styx_Clip.reb", false);
    private static ushort MyMaterialIndex;
}
