/*
 * A short-lived debris piece spawned in fours by OilBarrel's Explode and Shatter. Each piece uses
 * one of four precached models chosen by index. On its first Tick it creates an effect-only
 * physics box with its stored velocity and a random spin, then follows that body. After 20 seconds
 * it is removed once off-screen, checked at most once a second, or at once when it falls below
 * GameCore.MinimumY.
 */
using ScriptingSystem;

public class OilBarrelDebris : MActor
{
    public static string ClassName = "OilBarrelDebris";

    private NxBox tokBody;
    private static bool HasCached = false;
    /// <summary>
    /// Makes Precache run only once, whatever MPrecacher.Precache returns.
    /// </summary>
    private static bool initStatics = false;

    /// <summary>
    /// modelIndex from the constructor indexes this array, so it must be 0 to 3.
    /// </summary>
    private static MModel[] StaticModels = new MModel[4] {
        MPrecacher.PrecacheModel(ClassName, "oilbarrel_a.reb", false),
        MPrecacher.PrecacheModel(ClassName, "oilbarrel_b.reb", false),
        MPrecacher.PrecacheModel(ClassName, "oilbarrel_c.reb", false),
        MPrecacher.PrecacheModel(ClassName, "oilbarrel_d.reb", false)
    };

    private int myModelIndex;

    public static void Precache()
    {
        if (OilBarrelDebris.initStatics == false)
        {
            OilBarrelDebris.HasCached = MPrecacher.Precache(OilBarrelDebris.ClassName, OilBarrelDebris.HasCached);
            foreach (MModel model in OilBarrelDebris.StaticModels)
            {
                // Identity transforms let InitPhysics read the untransformed extents through
                // GetWorldBBoxMax.
                model.SetTransform(MHelpers.IdentityMatrix);
            }

            OilBarrelDebris.initStatics = true;
        }
    }

    private MVector rigidVelocity;
    private float MyLifeTime = 0; // seconds
    private float LastCheckedDeletionViewTime = 0;
    public OilBarrelDebris(MWorld world, int modelIndex, MVector location, MVector velocity, MMatrix rotation)
        : base(world)
    {
        Precache();

        myModelIndex = modelIndex;

        MyModel = new MModel();
        OilBarrelDebris.StaticModels[myModelIndex].CreateNewInstance(MyModel);
        MyLifeTime = 20; // seconds

        GhostObject = true;
        Location = location;
        Rotation = rotation;
        // For example, Explode's (5, 4, 0) becomes (7.5, 6, 0).
        this.rigidVelocity = new MVector(velocity * 1.5f);

        // When the effect actor limit is reached, the piece is still created but is marked for
        // removal immediately.
        if (GameCore.ReachedFXActorLimit() == true)
            LifeTime = 0;
    }

    public override MNxActor GetNxActor()
    {
        if (tokBody != null)
        {
            return tokBody.rigidBody;
        }

        return null;
    }

    private void InitPhysics()
    {
        tokBody = new NxBox();

        // The box is sized at 90% of the model's bounding-box Max, with mass 0.5.
        tokBody.CreateFx(this, OilBarrelDebris.StaticModels[myModelIndex].GetWorldBBoxMax() * 0.9f,
            0.5f,
            (ushort)0,
            (ushort)9);

        tokBody.Location = Location;
        tokBody.Velocity = rigidVelocity;
        // NextDouble is in [0, 1), so every spin component is non-negative before normalising to a
        // magnitude of 10.
        tokBody.AngularVelocity = new MVector((float)MHelpers.random.NextDouble(), (float)MHelpers.random.NextDouble(), (float)MHelpers.random.NextDouble()).Normalized() * (float)(10);
    }

    public override void Tick()
    {
        if (tokBody == null)
        {
            InitPhysics();
        }
        // The physics body drives the actor's transform every tick.
        tokBody.rigidBody.CopyTransformationToActor(this);

        MyLifeTime -= MHelpers.DeltaTime;

        // The frustum test runs at most once per second after the 20 seconds run out.
        if (MyLifeTime < 0 && MHelpers.Seconds - LastCheckedDeletionViewTime > 1.0f)
        {
            LastCheckedDeletionViewTime = MHelpers.Seconds;

            if (MCameraHandler.GetCamera().IsInFrustum(MyModel) == false)
                LifeTime = 0;
        }

        if (Location.y < GameCore.MinimumY)
            LifeTime = 0;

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
}
