/*
 * Spawns a short-lived debris piece that uses one of five shared precached models and flies on a
 * physics box. The constructor only stores the location and a scaled velocity. The box is created
 * on the first Tick, and each later Tick copies its transform back onto the actor. Lifetime ends
 * by setting LifeTime to 0: at once at the effects limit, when the actor drops below
 * GameCore.MinimumY, or when its own timer has run out and the model is off camera.
 */
using ScriptingSystem;
using System.Windows.Forms;

public class PlutoniumContainerDebris : MActor
{
    public static string ClassName = "PlutoniumContainerDebris";
    private static bool HasCached = false;
    private static bool initStatics = false;

    /// <summary>
    /// The constructor's modelIndex selects from these five entries, so it must be 0 to 4.
    /// </summary>
    private static MModel[] StaticModels = {MPrecacher.PrecacheModel(ClassName, "PlutiniumContainerPieceA.reb"),
                                           MPrecacher.PrecacheModel(ClassName,"PlutiniumContainerPieceB.reb"),
                                           MPrecacher.PrecacheModel(ClassName,"PlutiniumContainerPieceC.reb"),
                                           MPrecacher.PrecacheModel(ClassName,"PlutiniumContainerPieceD.reb"),
                                           MPrecacher.PrecacheModel(ClassName,"PlutiniumContainerPieceE.reb")};

    private NxBox tokBody;
    private int myModelIndex;

    private MVector rigidVelocity;

    private float MyLifeTime;

    private float LastCheckedDeletionViewTime;


    public static void Precache()
    {
        // Guards so the identity transforms are applied to the static models only once, however
        // many debris pieces are built.
        if (!initStatics)
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);

            foreach (MModel m in StaticModels)
            {
                m.SetTransform(MHelpers.IdentityMatrix);
            }

            initStatics = true;
        }
    }

    public PlutoniumContainerDebris(MWorld world, int modelIndex, MVector location, MVector velocity)    : base(world)
    {
        Precache();
        myModelIndex = modelIndex;

        MyModel = new MModel();
        
        StaticModels[myModelIndex].CreateNewInstance(MyModel);


        MyLifeTime = 25f;

        GhostObject = true;

        Location = location;

        // The initial velocity is scaled up, for example (2, 0, 0) becomes (3, 0, 0), and is
        // applied only when the body is created.
        rigidVelocity = new MVector(velocity * 1.5f);

        if (GameCore.ReachedFXActorLimit())
        {
            LifeTime = 0;
        }

    }


    private void InitPhysics()
    {

        
        tokBody = new NxBox();
        // The box size comes from 70% of the chosen model's world bounding-box maximum.
        tokBody.CreateFx(this, StaticModels[myModelIndex].GetWorldBBoxMax() * .7f, 0.5f, (ushort)0, (ushort)9);

        tokBody.Location = Location;
        tokBody.Velocity = rigidVelocity;
        // Each random component lies in [0, 1) before normalizing, so the spin axis varies while
        // the spin magnitude stays at 10.
        tokBody.AngularVelocity = new MVector((float)MHelpers.random.NextDouble(), (float)MHelpers.random.NextDouble(), (float)MHelpers.random.NextDouble()).Normalized() * 10.0f;

    }



    public override void Tick()
    {
        //need to have this sequence, need to get the location delivered BEFORE we actually spawn the object.
        if (tokBody == null)
        {
            InitPhysics();
        }

        // Location is set from the physics body here, before the height check below reads it.
        tokBody.rigidBody.CopyTransformationToActor(this);

        

        MyLifeTime -= MHelpers.DeltaTime;


        if (MyLifeTime < 0)  //timer just exceed, we must be careful about deleting and stuff
        {
            // The frustum test runs at most about once per second. With the last check at 29.2 and
            // Seconds at 30.4, it runs again.
            if (MHelpers.Seconds - LastCheckedDeletionViewTime > 1)
            {
                LastCheckedDeletionViewTime = MHelpers.Seconds;

                if (!MCameraHandler.GetCamera().IsInFrustum(MyModel))
                {
                    LifeTime = 0;
                }
            }

        }

        if (Location.y < GameCore.MinimumY)
        {
            LifeTime = 0;
        }

        base.Tick();
    }


    public override MNxActor GetNxActor()
    {
        if (tokBody != null)
        {
            // Returns null before the first Tick and after disposal.
            return tokBody.rigidBody;
        }
        else
        {
            return null;
        }
    }


    //when an actor gets destroyed, we take out the physx object with us.
    protected override void DisposeResources()
    {
        if (tokBody != null)
        {
            tokBody.Dispose();
            // Clearing the field makes GetNxActor return null afterward and makes a second dispose
            // skip this block.
            tokBody = null;
        }

        base.DisposeResources();
    }
 


}
