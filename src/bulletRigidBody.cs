/*
 * Simulates a spent rifle bullet. It mirrors a physics box for most of its life, then sinks slowly
 * until its lifetime runs out. The constructor fixes the start location, rotation and velocity.
 * The first Tick builds the NxBox from those values, and later ticks copy its pose back onto the
 * actor. DisposeResources releases the box, and GetNxActor exposes its rigid body.
 */
using ScriptingSystem;

public class BulletRigidBody : MActor
{
    public static string ClassName = "BulletRigidBody";
    private static bool HasCached = false;
    static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "RifleBullet.reb", false);
    private static MMatrix mRot = new MMatrix();
    private static MVector Gravity = new MVector(0.0f, -20f, 0.0f);
    private NxBox nxBox;

    public static void Precache()
    {
        if (!HasCached)
        {
            // HasCached is checked before the call, so the identity transform is set on the shared
            // model only once.
            HasCached = MPrecacher.Precache(ClassName, HasCached);
            StaticModel.SetTransform(MHelpers.IdentityMatrix);
        }
    }

    public BulletRigidBody(MWorld world, MVector location, MMatrix rotation, MVector velocity)
        : base(world)
    {
        Precache();

        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);
        GhostObject = true;
        PhysicsFlags = PHYSICS_FLAGS.SASPHY_POLLCOLLPOS;
        LifeTime = 9f;

        Location = location;
        Velocity = velocity;
        Rotation = rotation;
    }

    public override void Tick()
    {
        // The physics box is created lazily on the first tick, seeded with the constructor's
        // location, rotation and velocity plus a random spin.
        if (nxBox == null)
        {
            nxBox = new NxBox();
            nxBox.CreateFx(this, StaticModel.GetWorldBBoxMax(), 0.3f, 0);
            nxBox.Location = Location;
            nxBox.Rotation = Rotation;
            nxBox.Velocity = Velocity;
            nxBox.AngularVelocity = MHelpers.GetRandomVector(8f, 8f, 20f);
        }
        else if (LifeTime > 2f)
        {
            Location = nxBox.Location;
            Rotation = nxBox.Rotation;
        }
        else
        {
            // In the final stretch the physics pose is ignored and the actor moves down by 0.1 per
            // unit of DeltaTime.
            Location.y -= 0.1f * MHelpers.DeltaTime;
        }

        base.Tick();
    }

    protected override void DisposeResources()
    {
        if (nxBox != null)
        {
            nxBox.Dispose();
            nxBox = null;
        }
        base.DisposeResources();
    }

    public override MNxActor GetNxActor()
    {
        if (nxBox != null)
        {
            // Null both before the first tick and after disposal.
            return nxBox.rigidBody;
        }
        return null;
    }
}
