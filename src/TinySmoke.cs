/*
 * Spawns a small rotating smoke puff, tinted by the ambient color at its location, that drifts by
 * Velocity and grows and fades over a 0.65 second LifeTime. The two shorter constructors chain
 * into the three-argument one, which sets all state. The four-argument one then replaces the
 * starting alpha.
 */
using ScriptingSystem;
using CellFactor;

public class TinySmoke : FXSystem
{
    public static string ClassName = "TinySmoke";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    private static MMaterial[] SmokeTextures =
    {
        MPrecacher.PrecacheMaterial(ClassName, "tinySmoke.xml"),
        MPrecacher.PrecacheMaterial(ClassName, "tinySmoke1.xml"),
        MPrecacher.PrecacheMaterial(ClassName, "tinySmoke2.xml"),
        MPrecacher.PrecacheMaterial(ClassName, "tinySmoke3.xml")
    };

    uint ambientColor;
    MMaterial MySmokeTexture;
    float RotationRandomness;
    float SizeFactor;
    int startAlpha = 200;

    public TinySmoke(MWorld world, MVector location)
        : this(world, location, 1.0f)
    { 
    }

    public TinySmoke(MWorld world, MVector location, float sizeFactor)
        : base(world)
    {
        Precache();
        Location = location;
        LifeTime = 0.65f;
        SizeFactor = sizeFactor;
        RotationRandomness = -0.6f + 1.2f * (float)MHelpers.random.NextDouble();
        // A spawn outside camera range gets LifeTime 0, so HDRRender computes an alpha of 0 for
        // it.
        if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
            LifeTime = 0.0f;
        ambientColor = GameCore.GetAmbientColor(location);
        // Next(4) matches the four entries of SmokeTextures.
        MySmokeTexture = SmokeTextures[MHelpers.random.Next(4)];
    }

    public TinySmoke(MWorld world, MVector location, float sizeFactor, int alpha) :
        this(world,location,sizeFactor)
    {
            startAlpha = alpha;
    }

    public override void Tick()
    {
        Location += Velocity * MHelpers.DeltaTime;

        base.Tick();
    }

    public override void HDRRender(MCamera camera)
    {
        float rotationAmount = MHelpers.Seconds * RotationRandomness;
        // Alpha falls linearly from startAlpha; at LifeTime 0.325 the default 200 becomes 100.
        MFXManager.QueueShadedBillBoardRotated(camera, Location, Location,
            SizeFactor * (0.16f + 0.2f * (1.0f - (LifeTime / 0.75f))), rotationAmount,
            MHelpers.ColorSetAlpha(ambientColor, (int)(startAlpha * (LifeTime / 0.65f))), MySmokeTexture,
            MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_INVSRCALPHA);
    }



}
