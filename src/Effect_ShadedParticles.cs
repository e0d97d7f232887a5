/*
 * Runs one engine particle system, referenced by the psHash handle, as an actor whose settings are
 * exposed to an editor property grid. Each property setter stores its value and calls
 * RefreshSystem, which does nothing until CanRefresh is set by DeserializationComplete or by the
 * first PreRender. The first refresh after that creates the system; every later refresh sends all
 * settings to it again. The shading material GlowTex is created on demand by CheckMaterial and
 * loaded from a file found under "Materials". Clones made from an actor with no world share that
 * material and are marked DontDeleteMaterial, so disposing them leaves it alone.
 */
using System;
using ScriptingSystem;

[System.ComponentModel.Browsable(true)]
public class Effect_ShadedParticles : MActor
{
    public static string ClassName = "Effect_ShadedParticles";

    private static bool HasCached = false;
    public static void Precache() { HasCached = MPrecacher.Precache(ClassName, HasCached); }

    /// <summary>
    /// One shared arrow model for the class, loaded through the precacher; each editor instance
    /// takes its own instance of it in the constructor.
    /// </summary>
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ArrowTiny.reb", false);

    private int m_NumUnits = 250;
    private float m_SpawnInterval = 15.0f;
    protected bool m_StartAllSpawned = true;
    private float m_ParticleDirVariance = 0.65f;
    private float m_ParticleSpeed = 6.3f;
    private float m_ParticleSpeedVariance = 0.8f;
    /// <summary>
    /// Lifetimes and fade times are in milliseconds, so this default is 1000 ms and the fade-out
    /// below is 400 ms.
    /// </summary>
    private float m_ParticleLifeTime = 1.0f * 1000f;
    private float m_ParticleLifeTimeVariance = 300f;
    private float m_ParticleTimeFadeOut = 0.4f * 1000f;
    private float m_ParticleSize = 0.15f;
    private float m_ParticleSizeVariance = 0.08f;
    private float m_AccelX = 0.0f;
    private float m_AccelY = -8.0f;
    private float m_AccelZ = 0.0f;
    private float m_PosVarX = 0.0f;
    private float m_PosVarY = 0.0f;
    private float m_PosVarZ = 0.0f;
    /// <summary>
    /// Packed color sent to the particle system. The four component fields below are kept in step
    /// with it by every color setter, which rebuilds it from all four.
    /// </summary>
    private uint m_Color = MHelpers.ColorFromRGBA(255, 255, 255, 255);
    private int m_ColorRed = 255;
    private int m_ColorBlue = 255;
    private int m_ColorGreen = 255;
    private int m_ColorAlpha = 255;
    /// <summary>
    /// m_LastGlowTextureFileName records the last name loaded into GlowTex, so
    /// ParticleMaterialFileName reloads only when the name actually changes.
    /// </summary>
    private string m_GlowTextureFileName = "DefaultParticle.xml", m_LastGlowTextureFileName = "";
    private bool m_LitBySky = false;
    private float m_SkyLitAmount = 0.6f;
    private bool m_PreventIndoors = false;
    private float m_YAxisConstraint = 0.0f;
    private int m_SpawnTogetherAmount = 1;
    private bool m_SortedSystem = false;
    private bool m_FrustumCulling = true;
    /// <summary>
    /// Created on demand by CheckMaterial. It may be shared with another actor when
    /// DontDeleteMaterial is set.
    /// </summary>
    private MMaterial GlowTex = null;

    /// <summary>
    /// Engine handle for the particle system. It stays null until the first enabled RefreshSystem
    /// and is set back to null in DisposeResources; the start, stop and flush helpers do nothing
    /// while it is null.
    /// </summary>
    public FXSystemHash psHash = null;
    /// <summary>
    /// Gate for RefreshSystem. While it is false, property setters only store their values, so the
    /// many setters run during loading or cloning do not create or update the system early.
    /// </summary>
    private bool CanRefresh = false;
    /// <summary>
    /// True on clones that share another actor's GlowTex. It stops this actor from loading into
    /// that material from the file-name setter or DeserializationComplete, and from releasing it on
    /// dispose.
    /// </summary>
    private bool DontDeleteMaterial = false;

    public Effect_ShadedParticles(MWorld world)
        : base(world)
    {
        // Ghost object; outside the game app the actor also gets its own instance of the shared
        // arrow model. Inside the game it has no model.
        Precache();

        GhostObject = true;

        if (!MHelpers.IsGameApp())
        {
            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
        }
    }

#region Properties

    [System.ComponentModel.Description("Change to true to reload the Material XML file, useful for tweaking properties.")]
    public bool ReloadMaterial
    {
        get
        {
            // Always reads false, so the grid offers it as a one-shot switch. Only assigning true
            // has an effect.
            return false;
        }
        set
        {
            // The reload happens only when DontDeleteMaterial is set and a file name exists. It
            // loads into GlowTex, creating it first if needed, and records the name as the last
            // one loaded.
            if(value)
                if (DontDeleteMaterial)
                    if (m_GlowTextureFileName.Length > 0)
                    {
                        string path = m_GlowTextureFileName;
                        MHelpers.findMedia(ref path, "Materials");
                        CheckMaterial();
                        GlowTex.Load(path);
                        m_LastGlowTextureFileName = m_GlowTextureFileName;
                    }
        } 
    }
    [System.ComponentModel.Description("How many particles are used in the system.")]
    public int NumParticles { get { return m_NumUnits; } set { m_NumUnits = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The interval in milliseconds between particle spawns.")]
    public float SpawnInterval { get { return m_SpawnInterval; } set { m_SpawnInterval = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Whether all particles (up to max particles) will start as spawned.")]
    public bool StartAllSpawned { get { return m_StartAllSpawned; } set { m_StartAllSpawned = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The % of spherical spread of the particle emittance direction. 0 will shoot particles exactly in the rotation of the emitter, 1 will shoot them in all directions.")]
    public float ParticleDirVariance { get { return m_ParticleDirVariance; } set { m_ParticleDirVariance = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The base speed of the particles in meters.")]
    public float ParticleSpeed { get { return m_ParticleSpeed; } set { m_ParticleSpeed = value; RefreshSystem(); } }
    [System.ComponentModel.Description("A random speed in meters added onto the base speed for each particle, from 0 to the specified value.")]
    public float ParticleSpeedVariance { get { return m_ParticleSpeedVariance; } set { m_ParticleSpeedVariance = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The base lifetime in milliseconds of each particle.")]
    public float ParticleLifeTime { get { return m_ParticleLifeTime; } set { m_ParticleLifeTime = value; RefreshSystem(); } }
    [System.ComponentModel.Description("A random amount of milliseconds added to the base lifetime for each particle, from 0 to the specified value.")]
    public float ParticleLifeTimeVariance { get { return m_ParticleLifeTimeVariance; } set { m_ParticleLifeTimeVariance = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The amount of milliseconds that a particle fades out for. Shouldn\'t be greater than the ParticleLifeTime (often is about 1/3rd the ParticleLifeTime).")]
    public float ParticleTimeFadeOut { get { return m_ParticleTimeFadeOut; } set { m_ParticleTimeFadeOut = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The base size of each particle, in meters.")]
    public float ParticleSize { get { return m_ParticleSize; } set { m_ParticleSize = value; RefreshSystem(); } }
    [System.ComponentModel.Description("A random size in meters subtracted from the base ParticleSize for each particle, subtracted from 0 to the specified value (often is about 1/3rd of the ParticleSize).")]
    public float ParticleSizeVariance { get { return m_ParticleSizeVariance; } set { m_ParticleSizeVariance = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The X component of particle acceleration used after emittance (such as gravity).")]
    public float AccelX { get { return m_AccelX; } set { m_AccelX = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The Y component of particle acceleration used after emittance (such as gravity).")]
    public float AccelY { get { return m_AccelY; } set { m_AccelY = value; RefreshSystem(); } }
    [System.ComponentModel.Description("The Z component of particle acceleration used after emittance (such as gravity).")]
    public float AccelZ { get { return m_AccelZ; } set { m_AccelZ = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Particle spawn variance along X")]
    public float PosVarianceX { get { return m_PosVarX; } set { m_PosVarX = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Particle spawn variance along Y")]
    public float PosVarianceY { get { return m_PosVarY; } set { m_PosVarY = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Particle spawn variance along Z")]
    public float PosVarianceZ { get { return m_PosVarZ; } set { m_PosVarZ = value; RefreshSystem(); } }

    [System.ComponentModel.Description("Color of the particles (multiplied by the texture).")]
    public System.Drawing.Color ParticleColor { 
        // Rebuilt from the packed value, so the getter reflects whatever the component setters
        // last produced.
        get { return System.Drawing.Color.FromArgb((int)m_Color); } 
        set 
        { 
            m_ColorRed = value.R;
            m_ColorGreen = value.G;
            m_ColorBlue = value.B;
            m_ColorAlpha = value.A;
            // All four components are taken from the System.Drawing color first, then packed again
            // through ColorFromRGBA.
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            RefreshSystem();
        } 
    }
    [System.ComponentModel.Description("Color component.")]
    public int ColorRed { get { return m_ColorRed; } set { m_ColorRed = value; m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha); RefreshSystem(); } }
    [System.ComponentModel.Description("Color component.")]
    public int ColorBlue { get { return m_ColorBlue; } set { m_ColorBlue = value; m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha); RefreshSystem(); } }
    [System.ComponentModel.Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public int ColorGreen { get { return m_ColorGreen; } set { m_ColorGreen = value; m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha); RefreshSystem(); } }
    [System.ComponentModel.Description("Color component.")]
    public int ColorAlpha { get { return m_ColorAlpha; } set { m_ColorAlpha = value; m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha); RefreshSystem(); } }

    [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [System.ComponentModel.Description("The Material file used for shading the system's particles.")]
    public string ParticleMaterialFileName 
    { 
        get { return m_GlowTextureFileName; }
        set
        {
            //Purge the Relative path if it exists, as we need only the media file name
            int slashIndex = value.LastIndexOf("\\");
            if (slashIndex != -1)
            {
                value = value.Substring(slashIndex + 1);
            }

            m_GlowTextureFileName = value;

            // Loading is skipped for actors sharing a material (DontDeleteMaterial), for an
            // unchanged name and for an empty name. The stored name is still updated in every
            // case.
            if(!DontDeleteMaterial)
            if (m_GlowTextureFileName != m_LastGlowTextureFileName)
                if (m_GlowTextureFileName.Length > 0)
                {
                    string path = m_GlowTextureFileName;
                    MHelpers.findMedia(ref path, "Materials");
                    CheckMaterial();
                    GlowTex.Load(path);
                    m_LastGlowTextureFileName = m_GlowTextureFileName;
                }
        }
    }
    [System.ComponentModel.Description("Whether the particle system\'s color is multiplied by the sky light color, useful for non-emissive outdoor particle systems.")]
    public bool LitBySky { get { return m_LitBySky; } set { m_LitBySky = value; } }
    [System.ComponentModel.Description("Percentage of the particles color that is lit by the sky. This allows the particle to bias against the sky lighting during sky color extremes (such as dusk).")]
    public float SkyLitAmount { get { return m_SkyLitAmount; } set { m_SkyLitAmount = value; } }
    [System.ComponentModel.Description("Prevent individual particles from going indoors, such as for rain systems.")]
    public bool PreventIndoors { get { return m_PreventIndoors; } set { m_PreventIndoors = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Amount to constrain particle along Y axis (so it doesn\'t always face you). 0-2")]
    public float YAxisConstraint { get { return m_YAxisConstraint; } set { m_YAxisConstraint = value; RefreshSystem(); } }
    [System.ComponentModel.Description("How many particles you want to spawn every SpawnMS interval.")]
    public int SpawnTogetherAmount { get { return m_SpawnTogetherAmount; } set { m_SpawnTogetherAmount = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Whether the rendering of this system is z-sorted back to front against other sorted-systems.")]
    public bool SortedSystem { get { return m_SortedSystem; } set { m_SortedSystem = value; RefreshSystem(); } }
    [System.ComponentModel.Description("Whether this particle system is culled on the Frustum using a bbox sized to enclose the particles\' physics. (may not be effective with a moving particle system)")]
    public bool FrustumCulling { get { return m_FrustumCulling; } set { m_FrustumCulling = value; RefreshSystem(); } }

    /// <summary>
    /// Creates GlowTex only when it is null, giving it a name made from MHelpers.random with a "_P"
    /// suffix. Later calls return without doing anything, so it can be called before every use of
    /// GlowTex.
    /// </summary>
    private void CheckMaterial()
    {
        if (GlowTex == null)
        {
            GlowTex = new MMaterial(MHelpers.random.Next(1000000).ToString() + "_P");
        }
    }
#endregion
    public override void PreRender(MCamera camera)
    {
        // The first rendered frame turns refresh on, for actors that never had
        // DeserializationComplete called, and creates the system.
        if (!CanRefresh)
        {
            CanRefresh = true;
            RefreshSystem();
        }
        //always do this to keep it updated
        MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);

        // Same blend as in RefreshSystem, repeated each frame so the color follows the sky as it
        // changes. With SkyLitAmount 0.6, a white particle and a sky diffuse of 0.5, each channel
        // is 0.4 × 1 + 0.6 × (1 × 0.5) = 0.7. The alpha is then reset to m_ColorAlpha, so the sky
        // never changes transparency.
        if (m_LitBySky)
        {
            if (MSkyController.HasSky(MyWorld))
            {
                MFloatColor particleSpace = new MFloatColor(m_Color);
                MFloatColor skySpace = MSkyController.GetAmbientLight().Diffuse;
                skySpace.Clamp();

                MFloatColor finalColor = (1.0f - m_SkyLitAmount) * particleSpace + m_SkyLitAmount * (particleSpace * skySpace);
                finalColor.Clamp();

                MFXManager.SetParticleSystemColor(psHash, MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(finalColor), m_ColorAlpha));
            }
        }
    }

    protected override void DisposeResources()
    {
        // psHash is cleared after destroying the effect so the spawn and flush helpers stop
        // calling into the effect manager.
        MFXManager.DestroyEffect(psHash);
        psHash = null;

        // A shared material is left to the actor that owns it. Only an actor that created or
        // loaded its own GlowTex releases it.
        if(!DontDeleteMaterial)
        {
            if (GlowTex != null)
                GlowTex.Release();
            GlowTex = null;
        }

        base.DisposeResources();
    }

    public override void DeserializationComplete()
    {
        // Loading is skipped when the material is shared. After loading, refresh is enabled and
        // one refresh creates the system and sends all the deserialized values at once.
        if(!DontDeleteMaterial)
        {
            //Attempt to load the material
            string path = m_GlowTextureFileName;
            MHelpers.findMedia(ref path, "Materials");
            CheckMaterial();
            GlowTex.Load(path);
        }
        CanRefresh = true;
        RefreshSystem();
    }

    protected void RefreshSystem()
    {
        if (CanRefresh)
        {
            // The creation call receives fixed arguments. SetParticleSystemProperties further down
            // then sends this actor's field values in the same refresh.
            if (psHash == null)
            {
                CheckMaterial();

                psHash = MFXManager.AddParticleSystemHash(MyWorld,      //world
                                                            GlowTex, 
                                                            MHelpers.FullBrightColor,//color
                                                            MBlendMode.BLENDMODE_ALPHAADD, //blend mode
                                                            10,         //spawn interval
                                                            0,          //particle count
                                                            0,          //max particle count
                                                            Location,   //location
                                                            MHelpers.VectorRight,      //Direction
                                                            MHelpers.VectorDown * -6.0f,   //Accel
                                                            0.6f,       //Speed
                                                            0.65f,      //Dir var
                                                            0.15f,      //Speed var
                                                            1.0f*1000,  //Lifetime
                                                            300,        //Lifetime var
                                                            300,        //time fade out
                                                            0.15f,      //size
                                                            0.05f);     //size var
            }

            // Uses the plain packed color unless sky lighting applies. In that case it uses the
            // sky blend described in PreRender, with alpha kept at m_ColorAlpha.
            uint colorToUse = m_Color;

            if (m_LitBySky)
            {
                if (MSkyController.HasSky(MyWorld))
                {
                    MFloatColor particleSpace = new MFloatColor(m_Color);
                    MFloatColor skySpace = MSkyController.GetAmbientLight().Diffuse;
                    skySpace.Clamp();

                    MFloatColor finalColor = (1.0f - m_SkyLitAmount) * particleSpace + m_SkyLitAmount * (particleSpace * skySpace);
                    finalColor.Clamp();

                    colorToUse = MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(finalColor), m_ColorAlpha);
                }
            }

            MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation, IsHidden);
            // Sent on every refresh, not only on creation, so toggling StartAllSpawned takes
            // effect the next time any property changes.
            MFXManager.SetParticleSystem_StartAllParticlesSpawned(psHash, m_StartAllSpawned);

            MFXManager.SetParticleSystemProperties(psHash,//system
                colorToUse,           //color
                MBlendMode.BLENDMODE_ALPHABLEND,   //blend mode
                m_SpawnInterval,    //spawn interval
                m_NumUnits,         //particle count
                Location,          //location
                Rotation.GetDir(),         //Direction
                new MVector(m_AccelX, m_AccelY, m_AccelZ), //Accel
                m_ParticleSpeed,    //Speed
                m_ParticleDirVariance,   //Dir var
                m_ParticleSpeedVariance, //Speed var
                m_ParticleLifeTime, //Lifetime
                m_ParticleLifeTimeVariance, //Lifetime var
                m_ParticleTimeFadeOut,  //time fade out
                m_ParticleSize, //size
                m_ParticleSizeVariance,
                new MVector(m_PosVarX, m_PosVarY, m_PosVarZ),
                m_PreventIndoors,
                m_YAxisConstraint,
                m_SpawnTogetherAmount);

            MFXManager.SetEffectSorting(psHash, m_SortedSystem);

            MFXManager.SetEffectFrustumCulling(psHash, m_FrustumCulling);
        }
    }

    public override void Clone(MActor dest)
    {
        // The cast throws if dest is not an Effect_ShadedParticles.
        Effect_ShadedParticles asDest = (Effect_ShadedParticles)dest;

        // A source with no world shares its material with the copy. DontDeleteMaterial is set
        // before the property copies below, so the ParticleMaterialFileName assignment neither
        // loads into nor replaces the shared material.
        if (MyWorld == null)
        {
            asDest.GlowTex = GlowTex;
            asDest.DontDeleteMaterial = true;
        }

        // Each assignment goes through the public setter, so each one calls RefreshSystem on the
        // destination. That does nothing until the destination's CanRefresh is set.
        asDest.FrustumCulling = FrustumCulling;
        asDest.SortedSystem = SortedSystem;
        asDest.SpawnInterval = SpawnInterval;
        asDest.NumParticles = NumParticles;
        asDest.ParticleColor = ParticleColor;
        asDest.AccelX = AccelX;
        asDest.AccelY = AccelY;
        asDest.AccelZ = AccelZ;
        asDest.ParticleSpeed = ParticleSpeed;
        asDest.ParticleSpeedVariance = ParticleSpeedVariance;
        asDest.ParticleDirVariance = ParticleDirVariance;
        asDest.ParticleLifeTime = ParticleLifeTime;
        asDest.ParticleLifeTimeVariance = ParticleLifeTimeVariance;
        asDest.ParticleTimeFadeOut = ParticleTimeFadeOut;
        asDest.ParticleSize = ParticleSize;
        asDest.ParticleSizeVariance = ParticleSizeVariance;
        asDest.ParticleMaterialFileName = ParticleMaterialFileName;
        asDest.LitBySky = LitBySky;
        asDest.SkyLitAmount = SkyLitAmount;
        asDest.PosVarianceX = PosVarianceX;
        asDest.PosVarianceY = PosVarianceY;
        asDest.PosVarianceZ = PosVarianceZ;
        asDest.SpawnTogetherAmount = SpawnTogetherAmount;
        asDest.StartAllSpawned = StartAllSpawned;
        asDest.PreventIndoors = PreventIndoors;
        asDest.YAxisConstraint = YAxisConstraint;
    }

    protected override void SetWorld(MWorld world)
    {
        // If the particle system already exists it is moved to the new world as well. Otherwise it
        // is created in MyWorld on the first refresh.
        base.SetWorld(world);

        if (psHash != null)
        {
            MFXManager.SetEffectWorld(psHash, world);
        }
    }

    public void StartSpawningParticles()
    {
        if (psHash != null)
        {
            // The transform is updated before spawning starts, so the first particles come from
            // the current location and direction rather than from the last frame's.
            MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);
            MFXManager.StartSpawningParticles(psHash);
        }
    }
    public void StopSpawningParticles() { if (psHash != null) MFXManager.StopSpawningParticles(psHash); }
    /// <summary>
    /// Like StartSpawningParticles, it updates the transform before flushing.
    /// </summary>
    public void FlushParticles() { if (psHash != null) { MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden); MFXManager.FlushParticleSystem(psHash); } }
}
