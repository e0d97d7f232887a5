/*
 * Shows a short-lived, rotating blood billboard that grows and fades over a fixed 0.26 seconds of
 * LifeTime. It is tinted by the global ambient color rather than by one looked up at the spawn
 * point.
 */
using ScriptingSystem;
using CellFactor;

public class BloodSpurt : FXSystem
{
    public static string ClassName = "BloodSpurt";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    private static MMaterial EffectTexture =
        MPrecacher.PrecacheMaterial(ClassName,"bloodstain.xml");


    uint ambientColor;
    float RotationRandomness;

    public BloodSpurt(MWorld world, MVector location)
        : base(world)
    {
        Precache();
        RotationRandomness = -0.6f + 1.2f * (float)MHelpers.random.NextDouble();
        Location = location;
        LifeTime = 0.26f;
        if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
            LifeTime = 0.0f;
        ambientColor = GameCore.GetAmbientColor();
    }

    public override void HDRRender(MCamera camera)
    {
        // Size runs from 0.17 to 0.36 and alpha from 137 to 0; at LifeTime 0.13 both are halfway,
        // about 0.265 and 68.
        MFXManager.QueueShadedBillBoardRotated(camera, Location, Location,
            0.17f + 0.19f * (1.0f - (LifeTime / 0.26f)), MHelpers.Seconds * RotationRandomness,
            MHelpers.ColorSetAlpha(ambientColor, (int)(137 * (LifeTime / 0.26f))), EffectTexture,
            MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_INVSRCALPHA);
    }
}
