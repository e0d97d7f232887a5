/*
 * Draws one drifting, rotating smoke billboard tinted by the ambient color at its spawn point. The
 * constructors fix the starting state. Tick moves the puff by Velocity. HDRRender derives size and
 * alpha each frame from LifeTime/OriginalLifetime. A nonzero fade-in time switches rendering to a
 * two-phase alpha curve that first rises from 0 and then falls back to 0.
 */
using ScriptingSystem;
using CellFactor;

public class BigSmoke : FXSystem
{
    public static string ClassName = "BigSmoke";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    /// <summary>
    /// Each constructor picks one of these with Next(3), so that range must match the array length.
    /// </summary>
    private static MMaterial[] SmokeTextures =
    {
        MPrecacher.PrecacheMaterial(ClassName, "bigsmoke1.xml"),
        MPrecacher.PrecacheMaterial(ClassName, "bigsmoke2.xml"),
        MPrecacher.PrecacheMaterial(ClassName, "bigsmoke.xml")
    };

    uint ambientColor;
    MMaterial MySmokeTexture;
    /// <summary>
    /// Spin rate in [-0.6, 0.6), multiplied by MHelpers.Seconds at render time; its sign sets the
    /// spin direction for each puff.
    /// </summary>
    float RotationRandomness = -0.6f + 1.2f * (float)MHelpers.random.NextDouble();
    float StartAlpha = 160f;
    float OriginalLifetime;

    float FadeInTime;

    public BigSmoke(MWorld world, MVector location,float lifeTime) :
        base(world)
    {
        HasCached = MPrecacher.Precache("BigSmoke", HasCached);
        this.Location = new MVector(location);
        this.Velocity = new MVector();
        this.LifeTime = lifeTime;
        // OriginalLifetime keeps the starting value so both render ratios begin at 1.
        OriginalLifetime = this.LifeTime;
        ambientColor = GameCore.GetAmbientColor(location);
        MySmokeTexture = SmokeTextures[MHelpers.random.Next(3)]; 
        FadeInTime = 0;
    }

    public BigSmoke(MWorld world, MVector location, float lifeTime, float fadeInTime) :
            base(world)
    {
            HasCached = MPrecacher.Precache("BigSmoke", HasCached);
            this.Location = new MVector(location);
            this.Velocity = new MVector();
            this.LifeTime = lifeTime;
            OriginalLifetime = this.LifeTime;
            // A spawn outside camera range gets LifeTime 0 while OriginalLifetime keeps the
            // requested value, so its render ratios start at 0.
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                LifeTime = 0.0f;
            ambientColor = GameCore.GetAmbientColor(location);
            MySmokeTexture = SmokeTextures[MHelpers.random.Next(3)];
            FadeInTime = fadeInTime;
    }

    public BigSmoke(MWorld world, MVector location, float lifeTime, float fadeInTime, float startAlpha)
        : base(world)
    {
            HasCached = MPrecacher.Precache("BigSmoke", HasCached);
            this.Location = new MVector(location);
            this.Velocity = new MVector();
            this.LifeTime = lifeTime;
            OriginalLifetime = this.LifeTime;
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                LifeTime = 0.0f;
            ambientColor = GameCore.GetAmbientColor(location);
            MySmokeTexture = SmokeTextures[MHelpers.random.Next(3)];
            FadeInTime = fadeInTime;
            StartAlpha = startAlpha;
    }

    public override void Tick()
    {
        this.Location += this.Velocity * MHelpers.DeltaTime;
    }

    public override void HDRRender(MCamera camera)
    {
        float rotationAmount = MHelpers.Seconds * RotationRandomness;
        // With no fade-in, size grows from 1.775 to 3.925 and alpha falls from StartAlpha to 0;
        // with OriginalLifetime 4 and LifeTime 2 that gives size 2.85 and alpha 80.
        if(FadeInTime == 0)
        {
            MFXManager.QueueShadedBillBoardRotated(camera, Location, Location,
                1.775f + 2.15f * (1.0f - (LifeTime / OriginalLifetime)), rotationAmount,
                MHelpers.ColorSetAlpha(ambientColor, (int)(StartAlpha * (LifeTime / OriginalLifetime))), MySmokeTexture,
                MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_INVSRCALPHA);
        }
        else
        {
            // While elapsed time is below FadeInTime, alpha rises from 0; with FadeInTime 1, after
            // 0.5 s it is StartAlpha/2.
            if (OriginalLifetime - LifeTime < FadeInTime)
            {
                MFXManager.QueueShadedBillBoardRotated(camera, Location, Location,
                    1.775f + 2.15f * (1.0f - (LifeTime / OriginalLifetime)), rotationAmount,
                    MHelpers.ColorSetAlpha(ambientColor, (int)(StartAlpha * ((OriginalLifetime - LifeTime) / FadeInTime))), MySmokeTexture,
                    MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_INVSRCALPHA);
            }
            else
            {
                // Dividing by the span left after fade-in makes alpha meet StartAlpha where the
                // fade-in ends: OriginalLifetime 4, FadeInTime 1 and LifeTime 3 give lifeFactor 1.
                float lifeFactor = (LifeTime / (OriginalLifetime - FadeInTime));
                MFXManager.QueueShadedBillBoardRotated(camera, Location, Location,
                    1.775f + 2.15f * (1.0f - (LifeTime / OriginalLifetime)), rotationAmount,
                    MHelpers.ColorSetAlpha(ambientColor, (int)(StartAlpha * lifeFactor)), MySmokeTexture,
                    MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_INVSRCALPHA);
            }
        }
    }

}
