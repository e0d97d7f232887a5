/*
 * Simulates an ejected bullet shell like BulletRigidBody, but with a smaller box and a slower
 * start. The physics box is created on the first Tick from the constructor's values and followed
 * while LifeTime is above 2, after which the shell sinks slowly. DisposeResources releases the
 * box, and GetNxActor returns its rigid body or null.
 */
using ScriptingSystem;

public class BulletShell : MActor
{
    public static string ClassName = "BulletShell";
    private static bool HasCached = false;
    static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "RifleBulletShell.reb", false);
    private static MMatrix mRot = new MMatrix();
    private static MVector Gravity = new MVector(0.0f, -20f, 0.0f);
    private NxBox nxBox;

    public static void Precache()
    {
        if (!HasCached)
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
            // Runs once per class because of the HasCached check; it gives the shared model an
            // identity transform.
            StaticModel.SetTransform(MHelpers.IdentityMatrix);
        }
    }

    public BulletShell(MWorld world, MVector location, MMatrix rotation, MVector velocity)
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
        if (nxBox == null)
        {
            nxBox = new NxBox();
            // The box extent is 0.725 times the model's world bounding-box maximum, so it is
            // smaller than the bullet's box.
            nxBox.CreateFx(this, StaticModel.GetWorldBBoxMax() * 0.725f, 0.3f, 0);
            nxBox.Location = Location;
            nxBox.Rotation = Rotation;
            // The shell starts with three quarters of its given velocity: (4, 0, 0) becomes (3, 0,
            // 0).
            nxBox.Velocity = Velocity * 0.75f;
            nxBox.AngularVelocity = MHelpers.GetRandomVector(8f, 8f, 20f);
        }
        else if (LifeTime > 2f)
        {
            Location = nxBox.Location;
            Rotation = nxBox.Rotation;
        }
        else
        {
            // After that the actor sinks by 0.1 per unit of DeltaTime while the box is left alone.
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
            // Returns the rigid body only while the box exists, that is, from the first tick until
            // disposal.
            return nxBox.rigidBody;
        }
        return null;
    }




}
