/*
 * Acts as a kill plane at its own height: about once per second, on the server, it finds each
 * non-dormant Destroyable below it and disposes, damages or expires it. The static Instance points
 * at the most recently constructed plane and is cleared on disposal. Outside the game app it loads
 * a visible model; in the game it is only a static ghost actor.
 */
using ScriptingSystem;

[System.ComponentModel.Browsable(true)]
public class PitPlane : MActor
{
    public static string ClassName = "PitPlane";
    private static bool HasCached = false;

    private static bool initStatics = false;

    public static PitPlane Instance = null;

    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "BigPlane.reb", false);

    public static void Precache()
    {
        if (!initStatics)
        {
            initStatics = true;

            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
    }

    public PitPlane(MWorld world) : base(world)
    {
        Precache();
        if (!MHelpers.IsGameApp())
        {
            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
        }
        else
        {
            StaticObject = true;
        }
        GhostObject = true;

        Instance = this;
    }

    public override string ToString()
    {
        return "";
    }

    protected override void DisposeResources()
    {
        Instance = null;
        base.DisposeResources();
    }

    private float CheckTimer = 1.0f;

    public override void Tick()
    {
        if (!MyWorld.IsServer)
        {
            return;
        }
        // Counts down by frame time and rescans when the timer passes zero, so checks run about
        // once per second whatever the frame rate.
        CheckTimer -= MHelpers.DeltaTime;
        if (CheckTimer < 0.0f)
        {
            CheckTimer = 1.0f;

            float FallFactorY = Location.y;
            foreach (Destroyable d in Destroyable.Destroyables)
            {
                if (d.Location.y < FallFactorY && !d.IsDormant)
                {
                    // MegaCrates not shown with opacity are disposed outright and skip the damage
                    // path.
                    if (d is MegaCrate && !(d as MegaCrate).m_ShowWithOpacity)
                    {
                        (d as MegaCrate).DoDispose();
                        continue;
                    }

                    if (d.GetMaxHealth() > 0)
                    {
                        // Damage equals current health. For a player, the damage is credited to
                        // the last held actor if one is recorded, otherwise to the player itself.
                        int HealthBeforeCrush = d.GetHealth();
                        if (d is PlayerBase)
                        {
                            PlayerBase pb = d as PlayerBase;
                            if (pb.m_LastHeldActorID != -1)
                            {
                                d.Server_TakeDamage(DamageType.PAINFULL_FALL, HealthBeforeCrush, MNetworkActor.FindFromID((ushort)(pb.m_LastHeldActorID)), null , null , 0);
                            }
                            else
                            {
                                d.Server_TakeDamage(DamageType.PAINFULL_FALL, HealthBeforeCrush, d, null, null, 0);
                            }
                        }
                        else
                        {
                            d.Server_TakeDamage(DamageType.PAINFULL_FALL, HealthBeforeCrush, null, null, null, 0);
                        }
                        // If the damage left health unchanged and the object is neither a Pawn nor
                        // a BreakableObject, its LifeTime is set to 0; objects with no max health
                        // get the same.
                        if (d.GetHealth() == HealthBeforeCrush && !(d is Pawn) && !(d is BreakableObject))
                        {
                            d.LifeTime = 0;
                        }
                    }
                    else
                    {
                        d.LifeTime = 0;
                    }
                }
            }
        }

        base.Tick();
    }
}
