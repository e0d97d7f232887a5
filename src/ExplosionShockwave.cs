/*
 * Drives distortion decals through MFXManager. ExplosionShockwave grows one from a point over 0.7
 * seconds. GrenadeDistortionEffect fades one in, shrinks it and keeps it on a grenade found by
 * network ID. Each class registers its decal in the constructor and keeps the returned hash; Tick
 * then pushes size, color and position updates through that hash.
 */
using ScriptingSystem;
using CellFactor;

public class ExplosionShockwave : FXSystem
{
    public static string ClassName = "ExplosionShockwave";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    public static MMaterial EffectMat =
        MPrecacher.PrecacheMaterial(ClassName,"CF_ExpDistortion.xml");

    private FXSystemHash systemHash;
    public float Size = 11f;

    public ExplosionShockwave(MWorld world,MVector location) :
        base(world)
    {
        Precache();
        Location = location;
        // The hash is the only handle Tick has for resizing this decal.
        systemHash = MFXManager.AddSurfaceDecalHash(world, EffectMat, MHelpers.FullBrightColor,
            Location,
            MHelpers.NullVector, 0.1f, 0.7f, 0.3f);
        
        LifeTime = 0.7f;
    }

    public override void Tick()
    {
        // Size grows from 0.1 to 11.1 as LifeTime falls from 0.7 to 0; at LifeTime 0.35 it is 5.6.
        MFXManager.SetSurfaceDecalSize(systemHash,
            0.1f + Size * (1.0f - LifeTime / 0.7f));
    }
}

public class GrenadeDistortionEffect : FXSystem
{
    public static string ClassName = "GrenadeDistortionEffect";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    public static MMaterial EffectMat =
        MPrecacher.PrecacheMaterial(ClassName,"CF_GrenadeDistortion.xml");

    private FXSystemHash systemHash;
    private float MaxSize = 10.0f;
    private float opacity;

    /// <summary>
    /// Network ID of the grenade the decal follows; it is looked up again on every tick.
    /// </summary>
    private ushort MyGrenadeID;

    public GrenadeDistortionEffect(MWorld world, MVector location,ushort grenadeID) :
        base(world)
    {
        Precache();
        Location = location;
        systemHash = MFXManager.AddSurfaceDecalHash(world, EffectMat, MHelpers.FullBrightColor,
            Location,
            MHelpers.NullVector, 0.1f, 0.75f, 0);
        opacity = 0.0f;

        // Opacity starts at 0, so the decal is created fully transparent and Tick fades it in.
        MFXManager.SetSurfaceDecalColor(systemHash, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * opacity)));
        LifeTime = 0.75f;

        MyGrenadeID = grenadeID;
    }

    public GrenadeDistortionEffect(MWorld world, MVector location, ushort grenadeID, float maxSize) :
        base(world)
    {
        Precache();
        Location = location;
        systemHash = MFXManager.AddSurfaceDecalHash(world, EffectMat, MHelpers.FullBrightColor,
            Location,
            MHelpers.NullVector, 0.1f, 0.75f, 0);
        opacity = 0.0f;

        MFXManager.SetSurfaceDecalColor(systemHash, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * opacity)));
        LifeTime = 0.75f;

        MyGrenadeID = grenadeID;

        MaxSize = maxSize;
    }

    public override void Tick()
    {
        if (opacity < 1f)
        {
            // At 3 per second, opacity reaches 1 after about a third of a second; from then on the
            // guard skips color updates.
            opacity += 3f * MHelpers.DeltaTime;
            if (opacity > 1f) opacity = 1f;
            MFXManager.SetSurfaceDecalColor(systemHash, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * opacity)));
        }

        MNetworkActor myGrenade = MNetworkActor.FindFromID(MyGrenadeID);
        // If the grenade is not found, the decal stays where it was last moved.
        if (myGrenade != null)
        {
            MFXManager.SetSurfaceDecalTransformation(systemHash,
           myGrenade.Location, MHelpers.NullVector);
        }

        // Size shrinks from MaxSize to 0.1; with MaxSize 10 and LifeTime 0.375 it is 10 - 9.9 ×
        // 0.5 = 5.05.
        MFXManager.SetSurfaceDecalSize(systemHash,
            MaxSize - (MaxSize - 0.1f) * (1.0f - LifeTime / 0.75f));
    }
}
