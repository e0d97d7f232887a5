/*
 * Defines scene actors that drive particle effects held by MFXManager. Each actor keeps its
 * emitter settings in fields, and every property setter pushes the full set to the manager through
 * RefreshSystem. The manager-side effect is created in DeserializationComplete and referenced
 * through psHash. Until refreshing is enabled, CanRefresh stays false, so setters only store
 * values. PreRender runs a second-phase init if needed, then updates position, direction,
 * visibility and sky-lit color every frame. Effect_ParticleSystemEx adds per-particle rotation,
 * scaling and fade-in, using the Ex creation and property calls of the manager.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using ScriptingSystem;
using CellFactor;
using ScriptingSystem.DataStructures;


/// <summary>
/// Actor wrapping one manager-side particle emitter identified by psHash. Outside the game
/// application it also gets an instance of a precached arrow model.
/// </summary>
[Browsable(true)]
public class Effect_ParticleSystem : MActor
{
    public static string ClassName = "Effect_ParticleSystem";
    /// <summary>
    /// Shared by all instances; the result of MPrecacher.Precache is stored here and passed back on
    /// every later call.
    /// </summary>
    private static bool HasCached = false;
    // Cached resources
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ArrowTiny.reb", false);
    /// <summary>
    /// When non-null, this texture is used instead of GlowTex. The filename setter then skips
    /// loading, and DeserializationComplete builds the effect on this texture.
    /// </summary>
    public MTexture StaticParticlesTexture;

    /// <summary>
    /// Called from every constructor, so the class resources are requested before any instance uses
    /// them.
    /// </summary>
    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    /// <summary>
    /// Emitter defaults. DeserializationComplete creates the effect with its own fixed values, and
    /// the RefreshSystem call that follows replaces them with these fields.
    /// </summary>
    protected MBlendMode m_DestBlendMode = MBlendMode.Max;
    protected int m_NumUnits = 250;
    protected float m_SpawnInterval = 15f;
    protected bool m_StartAllSpawned = true;
    protected float m_ParticleDirVariance = 0.65f;
    protected float m_ParticleSpeed = 6.3f;
    protected float m_ParticleSpeedVariance = 0.8f;
    protected float m_ParticleLifeTime = 1000f;
    protected float m_ParticleLifeTimeVariance = 300f;
    protected float m_ParticleTimeFadeOut = 400f;
    protected float m_ParticleSize = 0.15f;
    protected float m_ParticleSizeVariance = 0.08f;
    protected float m_AccelX = 0;
    protected float m_AccelY = -8f;
    protected float m_AccelZ = 0;
    protected float m_PosVarX = 0;
    protected float m_PosVarY = 0;
    protected float m_PosVarZ = 0;
    
    [Description("Mode of destination blending used on the particles.")]
    public MBlendMode DestBlendMode
    {
        get { return m_DestBlendMode; }
        set { m_DestBlendMode = value; RefreshSystem(); }
    }
    
    [Description("How many particles are used in the system.")]
    public int NumParticles
    {
        get { return m_NumUnits; }
        set { m_NumUnits = value; RefreshSystem(); }
    }

    [Description("The interval in milliseconds between particle spawns.")]
    public float SpawnInterval
    {
        get { return m_SpawnInterval; }
        set { m_SpawnInterval = value; RefreshSystem(); }
    }

    [Description("Whether all particles (up to max particles) will start as spawned.")]
    public bool StartAllSpawned
    {
        get { return m_StartAllSpawned; }
        set { m_StartAllSpawned = value; RefreshSystem(); }
    }

    [Description("The % of spherical spread of the particle emittance direction. 0 will shoot particles exactly in the rotation of the emitter, 1 will shoot them in all directions.")]
    public float ParticleDirVariance
    {
        get { return m_ParticleDirVariance; }
        set { m_ParticleDirVariance = value; RefreshSystem(); }
    }

    [Description("The base speed of the particles in meters.")]
    public float ParticleSpeed
    {
        get { return m_ParticleSpeed; }
        set { m_ParticleSpeed = value; RefreshSystem(); }
    }

    [Description("A random speed in meters added onto the base speed for each particle, from 0 to the specified value.")]
    public float ParticleSpeedVariance
    {
        get { return m_ParticleSpeedVariance; }
        set { m_ParticleSpeedVariance = value; RefreshSystem(); }
    }

    [Description("The base lifetime in milliseconds of each particle.")]
    public float ParticleLifeTime
    {
        get { return m_ParticleLifeTime; }
        set { m_ParticleLifeTime = value; RefreshSystem(); }
    }

    [Description("A random amount of milliseconds added to the base lifetime for each particle, from 0 to the specified value.")]
    public float ParticleLifeTimeVariance
    {
        get { return m_ParticleLifeTimeVariance; }
        set { m_ParticleLifeTimeVariance = value; RefreshSystem(); }
    }

    [Description("The amount of milliseconds that a particle fades out for. Shouldn't be greater than the ParticleLifeTime (often is about 1/3rd the ParticleLifeTime).")]
    public float ParticleTimeFadeOut
    {
        get { return m_ParticleTimeFadeOut; }
        set { m_ParticleTimeFadeOut = value; RefreshSystem(); }
    }

    [Description("The base size of each particle, in meters.")]
    public float ParticleSize
    {
        get { return m_ParticleSize; }
        set { m_ParticleSize = value; RefreshSystem(); }
    }

    [Description("A random size in meters subtracted from the base ParticleSize for each particle, subtracted from 0 to the specified value (often is about 1/3rd of the ParticleSize).")]
    public float ParticleSizeVariance
    {
        get { return m_ParticleSizeVariance; }
        set { m_ParticleSizeVariance = value; RefreshSystem(); }
    }

    [Description("The X component of particle acceleration used after emittance (such as gravity).")]
    public float AccelX
    {
        get { return m_AccelX; }
        set { m_AccelX = value; RefreshSystem(); }
    }
    
    [Description("The Y component of particle acceleration used after emittance (such as gravity).")]
    public float AccelY
    {
        get { return m_AccelY; }
        set { m_AccelY = value; RefreshSystem(); }
    }

    [Description("The Z component of particle acceleration used after emittance (such as gravity).")]
    public float AccelZ
    {
        get { return m_AccelZ; }
        set { m_AccelZ = value; RefreshSystem(); }
    }

    [Description("Particle spawn variance along X")]
    public float PosVarianceX
    {
        get { return m_PosVarX; }
        set { m_PosVarX = value; RefreshSystem(); }
    }

    [Description("Particle spawn variance along Y")]
    public float PosVarianceY
    {
        get { return m_PosVarY; }
        set { m_PosVarY = value; RefreshSystem(); }
    }

    [Description("Particle spawn variance along Z")]
    public float PosVarianceZ
    {
        get { return m_PosVarZ; }
        set { m_PosVarZ = value; RefreshSystem();}
    }
    
    [Description("Color of the particles (multiplied by the texture).")]
    public Color ParticleColor
    {
        // Reads the packed m_Color as an ARGB integer. The uint is reinterpreted as Int32, so a
        // value with a high alpha byte becomes negative but keeps its bits.
        get { return Color.FromArgb((Int32)m_Color); }
        set
        {
            // All four components are stored so the separate ColorRed, ColorGreen, ColorBlue and
            // ColorAlpha properties stay in step with ParticleColor. The packed value is then
            // rebuilt from them.
            m_ColorRed = value.R;
            m_ColorGreen = value.G;
            m_ColorBlue = value.B;
            m_ColorAlpha = value.A;
            
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            RefreshSystem();
        }
    }
    /// <summary>
    /// Packed form of the four component fields. Each color setter in this class rebuilds it from
    /// all four at once.
    /// </summary>
    public uint m_Color = MHelpers.ColorFromRGBA(255, 255, 255, 255);
    protected int m_ColorRed = 255;
    protected int m_ColorBlue = 255;
    protected int m_ColorGreen = 255;
    protected int m_ColorAlpha = 255;

    [Description("Color component.")]
    public int ColorRed
    {
        get { return m_ColorRed; }
        set
        {
            // Only this channel changes; the other three are read back from their fields to
            // rebuild m_Color.
            m_ColorRed = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            RefreshSystem();
        }
    }
    [Description("Color component.")]
    public int ColorBlue
    {
        get { return m_ColorBlue; }
        set
        {
            m_ColorBlue = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            RefreshSystem();
        }
    }
    [Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public int ColorGreen
    {
        get { return m_ColorGreen; }
        set
        {
            m_ColorGreen = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            RefreshSystem();
        }
    }
    [Description("Color component.")]
    public int ColorAlpha
    {
        get { return m_ColorAlpha; }
        set
        {
            m_ColorAlpha = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            RefreshSystem();
        }
    }

    [Description("The texture file used for the system's particles.")]
    [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string ParticleTextureFileName
    {
        get { return m_GlowTextureFileName; }
        set
        {
            // Keeps only the part after the last backslash. With no backslash, LastIndexOf gives
            // -1, so Substring(0) leaves the name unchanged. Example: "data\\fx\\spark.dds"
            // becomes "spark.dds".
            value = value.Substring(value.LastIndexOf("\\") + 1);
            
            m_GlowTextureFileName = value;
            // Loads only when no shared static texture is in use, the name differs from the last
            // one loaded, and the name is not empty. Setting the same name again therefore does
            // not reload it.
            if (StaticParticlesTexture == null && m_GlowTextureFileName != m_LastGlowTextureFileName
                                               && m_GlowTextureFileName.Length > 0)
            {
                // GlowTex may still be null if DeserializationComplete has not run yet. The
                // texture created here is then reused there instead of a second one being
                // allocated.
                if (GlowTex == null)
                    GlowTex = new MTexture();
                GlowTex.Load(m_GlowTextureFileName);
                m_LastGlowTextureFileName = m_GlowTextureFileName;
            }
        }
    }
    protected string m_GlowTextureFileName = "lightring.dds";
    private string m_LastGlowTextureFileName = "";

    [Description("Whether the particle system's color is multiplied by the sky light color, useful for non-emissive outdoor particle systems.")]
    public bool LitBySky
    {
        get { return m_LitBySky; }
        // No RefreshSystem call here: PreRender reapplies the sky-lit color every frame while
        // LitBySky is on.
        set { m_LitBySky = value; }
    }
    protected bool m_LitBySky = false;

    [Description("Percentage of the particles color that is lit by the sky. This allows the particle to bias against the sky lighting during sky color extremes (such as dusk).")]
    public float SkyLitAmount
    {
        get { return m_SkyLitAmount; }
        // Like LitBySky, this takes effect through the per-frame blend in PreRender rather than
        // through a refresh.
        set { m_SkyLitAmount = value; }
    }
    /// <summary>
    /// Weight between the plain color and the color multiplied by sky diffuse. A value of 0 ignores
    /// the sky; 1 uses only the multiplied color.
    /// </summary>
    protected float m_SkyLitAmount = 0.6f;
    
    [Description("Prevent individual particles from going indoors, such as for rain systems.")]
    public bool PreventIndoors
    {
        get { return m_PreventIndoors; }
        set { m_PreventIndoors = value; RefreshSystem(); }
    }
    protected bool m_PreventIndoors = false;

    [Description("Amount to constrain particle along Y axis (so it doesn't always face you). 0-2")]
    public float YAxisConstraint
    {
        get { return m_YAxisConstraint; }
        set { m_YAxisConstraint = value; RefreshSystem(); }
    }
    protected float m_YAxisConstraint = 0;

    [Description("How many particles you want to spawn every SpawnMS interval.")]
    public int SpawnTogetherAmount
    {
        get { return m_SpawnTogetherAmount; }
        set { m_SpawnTogetherAmount = value; RefreshSystem();}
    }
    protected int m_SpawnTogetherAmount = 1;

    [Description("Whether the rendering of this system is z-sorted back to front against other sorted-systems.")]
    public bool SortedSystem
    {
        get { return m_SortedSystem; }
        set { m_SortedSystem = value; RefreshSystem();}
    }
    protected bool m_SortedSystem = false;

    [Description("Whether this particle system is culled on the Frustum using a bbox sized to enclose the particles' physics. (may not be effective with a moving particle system)")]
    public bool FrustumCulling
    {
        get { return m_FrustumCulling; }
        set { m_FrustumCulling = value; RefreshSystem();}
    }
    protected bool m_FrustumCulling = true;

    [Description("Whether this Effect is Static (immobile).")]
    public bool IsStaticEffect
    {
        get { return m_IsStaticEffect; }
        set { m_IsStaticEffect = value; }
    }
    /// <summary>
    /// When true in the game application, PreRender sets LifeTime to 0. DisposeResources then keeps
    /// the manager-side effect and hands its texture to FXManager.
    /// </summary>
    protected bool m_IsStaticEffect = false;

    /// <summary>
    /// Texture owned by this actor unless StaticParticlesTexture is set. It is disposed with the
    /// actor, or handed to FXManager for static effects in the game.
    /// </summary>
    protected MTexture GlowTex = null;
    // FXManager related
    public FXSystemHash psHash = null;

    
    /// <summary>
    /// The constructor does not create the effect. CanRefresh stays false, so setters only store
    /// values until DeserializationComplete or the first PreRender.
    /// </summary>
    public Effect_ParticleSystem(MWorld world)
        : base(world)
    {
        Precache();
        GhostObject = true;
        // The arrow model instance is created only when MHelpers.IsGameApp is false.
        if (!MHelpers.IsGameApp())
        {
            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
        }
    }

    #region Class methods

    public override void PreRender(MCamera camera)
    {
        // Because MAX scripts are slow re-defining objects in preRender with LifeTimes,
        //   we have to have a 2nd-phase-init when we are sure MForm.gInstance isn't null.
        if (!CanRefresh)
        {
            CanRefresh = true;
            RefreshSystem();
        }
     
        // Runs every frame, so moving, turning or hiding the actor reaches the effect without a
        // full property refresh.
        MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);

        // Per-channel example with color 1.0, sky diffuse 0.5 and SkyLitAmount 0.6: 0.4*1.0 +
        // 0.6*(1.0*0.5) = 0.7. The diffuse is clamped before the blend and the result after it.
        // The alpha is then replaced by m_ColorAlpha, so the sky never changes transparency.
        if (m_LitBySky && MSkyController.HasSky(MyWorld))
        {
            MFloatColor c = new MFloatColor(m_Color);
            MFloatColor d = MSkyController.GetAmbientLight().Diffuse;
            d.Clamp();
            
            MFloatColor res = (1f - m_SkyLitAmount) * c + m_SkyLitAmount * (c * d);
            res.Clamp();
            
            MFXManager.SetParticleSystemColor(psHash, MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(res), m_ColorAlpha));
        }
        
        // Only delete the static effects if we are in the GameApp!
        if (m_IsStaticEffect && MHelpers.IsGameApp())
        {
            // failsafe for orphaned static objects
            LifeTime = 0;
        }
    }

    protected override void DisposeResources()
    {
        // Non-static effects, and any effect outside the game application, destroy the
        // manager-side effect and dispose the texture here. Static effects in the game keep their
        // effect, and the texture moves into FXManager.Instance.WorldEffectTextures. GlowTex is
        // nulled in both branches, so this actor no longer refers to it.
        if (!m_IsStaticEffect || !MHelpers.IsGameApp())
        {
            MFXManager.DestroyEffect(psHash);
            psHash = null;
            if (GlowTex != null)
            {
                GlowTex.Dispose();
                GlowTex = null;
            }
        }
        else
        {
            FXManager.Instance.WorldEffectTextures.Add(GlowTex);
            GlowTex = null;
        }
        
        // Base cleanup runs only after the effect and texture have been dealt with.
        base.DisposeResources();
    }

    /// <summary>
    /// Creates the effect with fixed placeholder parameters only when psHash is null. It then
    /// enables refreshing and pushes the actual fields through RefreshSystem, which overwrites the
    /// placeholders. A repeated call reuses the existing effect and just refreshes it.
    /// </summary>
    public override void DeserializationComplete()
    {
        // XML loading doesn't preserve psHash since its a non-serialized non-field, so
        //   we have to add it for it to be loaded right.
        if (psHash == null)
        {
            if (StaticParticlesTexture == null)
            {
                if (GlowTex == null)
                    GlowTex = new MTexture();
            
                psHash = MFXManager.AddParticleSystemHash(MyWorld, GlowTex, MHelpers.FullBrightColor, MBlendMode.Max, 10, 0, 0, Location, MHelpers.VectorRight,
                                                          MHelpers.VectorDown * -6f, 0.6f, 0.65f, 0.15f, 1000, 300, 300, 0.15f,0.05f);
                GlowTex.Load(m_GlowTextureFileName);
            }
            else
            {
                psHash = MFXManager.AddParticleSystemHash(MyWorld, StaticParticlesTexture, MHelpers.FullBrightColor, 
                                                          MBlendMode.Max, 10, 0, 0, Location, MHelpers.VectorRight, 
                                                          MHelpers.VectorDown * -6f, 0.6f, 0.65f, 0.15f, 1000, 300, 300, 
                                                          0.15f, 0.05f);
            }
        }
        // Must come before RefreshSystem, which does nothing while CanRefresh is false.
        CanRefresh = true;
        RefreshSystem();
    }
    
    /// <summary>
    /// Sends every stored setting to the effect in one pass. It computes the sky-lit color if
    /// enabled, then sets the transform, the start-all-spawned flag, the full property list,
    /// sorting and culling. Because every property setter calls it, each assignment resends
    /// everything, for example once per line in Clone.
    /// </summary>
    protected virtual void RefreshSystem()
    {
        if (CanRefresh)
        {
            // Without sky lighting, the packed m_Color is sent unchanged, alpha included.
            uint color = m_Color;

            if (m_LitBySky && MSkyController.HasSky(MyWorld))
            {
                MFloatColor c = new MFloatColor(m_Color);
                MFloatColor d = MSkyController.GetAmbientLight().Diffuse;
                d.Clamp();
                
                MFloatColor res = (1f - m_SkyLitAmount) * c + m_SkyLitAmount * (c * d);
                res.Clamp();

                color = MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(res), m_ColorAlpha);
            }
            
            MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation, IsHidden);
            MFXManager.SetParticleSystem_StartAllParticlesSpawned(psHash, m_StartAllSpawned);
            MFXManager.SetParticleSystemProperties(psHash, 
                                                   color, 
                                                   m_DestBlendMode, 
                                                   m_SpawnInterval, 
                                                   m_NumUnits,
                                                   Location,
                                                   Rotation.GetDir(),
                                                   new MVector(m_AccelX, m_AccelY, m_AccelZ), 
                                                   m_ParticleSpeed, 
                                                   m_ParticleDirVariance, 
                                                   m_ParticleSpeedVariance, 
                                                   m_ParticleLifeTime, 
                                                   m_ParticleLifeTimeVariance, 
                                                   m_ParticleTimeFadeOut, 
                                                   m_ParticleSize, 
                                                   m_ParticleSizeVariance, 
                                                   new MVector(m_PosVarX, m_PosVarY, m_PosVarZ),
                                                   m_PreventIndoors,
                                                   m_YAxisConstraint,
                                                   m_SpawnTogetherAmount);
            MFXManager.SetEffectSorting(psHash, m_SortedSystem);
            MFXManager.SetEffectFrustumCulling(psHash, m_FrustumCulling);
        }
    }
    /// <summary>
    /// False until DeserializationComplete or the first PreRender. It keeps RefreshSystem silent
    /// while setters run during construction or deserialization, before those calls.
    /// </summary>
    protected bool CanRefresh = false;

    /// <summary>
    /// Copies settings through the public setters, so each assignment triggers RefreshSystem on the
    /// destination if its CanRefresh is already true. The cast throws InvalidCastException if dest
    /// is not an Effect_ParticleSystem.
    /// </summary>
    public override void Clone(MActor dest)
    {
        Effect_ParticleSystem e = (Effect_ParticleSystem) dest;
        e.StaticParticlesTexture = StaticParticlesTexture;
        // With no world, the destination takes this actor's GlowTex as its static texture and
        // shares it. When that texture is non-null, the destination's ParticleTextureFileName
        // setter skips loading.
        if (MyWorld == null)
            e.StaticParticlesTexture = GlowTex;
        e.FrustumCulling = FrustumCulling;
        e.SortedSystem = SortedSystem;
        e.DestBlendMode = DestBlendMode;
        e.SpawnInterval = SpawnInterval;
        e.NumParticles = NumParticles;
        // Color goes through ParticleColor, which sets all four components and the packed value at
        // once.
        e.ParticleColor = ParticleColor;
        e.AccelX = AccelX;
        e.AccelY = AccelY;
        e.AccelZ = AccelZ;
        e.ParticleSpeed = ParticleSpeed;
        e.ParticleSpeedVariance = ParticleSpeedVariance;
        e.ParticleDirVariance = ParticleDirVariance;
        e.ParticleLifeTime = ParticleLifeTime;
        e.ParticleLifeTimeVariance = ParticleLifeTimeVariance;
        e.ParticleTimeFadeOut = ParticleTimeFadeOut;
        e.ParticleSize = ParticleSize;
        e.ParticleSizeVariance = ParticleSizeVariance;
        // Runs after StaticParticlesTexture is assigned above, since that field decides whether
        // this setter loads a texture on the destination.
        e.ParticleTextureFileName = ParticleTextureFileName;
        e.LitBySky = LitBySky;
        e.SkyLitAmount = SkyLitAmount;
        e.PosVarianceX = PosVarianceX;
        e.PosVarianceY = PosVarianceY;
        e.PosVarianceZ = PosVarianceZ;
        e.SpawnTogetherAmount = SpawnTogetherAmount;
        e.StartAllSpawned = StartAllSpawned;
        e.PreventIndoors = PreventIndoors;
        e.YAxisConstraint = YAxisConstraint;
        e.IsStaticEffect = IsStaticEffect;
    }

    /// <summary>
    /// Keeps the effect's world in step with the actor's. Before psHash exists, only the base is
    /// updated.
    /// </summary>
    protected override void SetWorld(MWorld world)
    {
        base.SetWorld(world);
        if (psHash != null)
        {
            MFXManager.SetEffectWorld(psHash, world);
        }
    }

    #endregion

    #region Public methods
    
    /// <summary>
    /// The transform is sent first, so the first new particles spawn at the current position and
    /// direction. Without an effect this does nothing.
    /// </summary>
    public void StartSpawningParticles()
    {
        if (psHash != null)
        {
            MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);
            MFXManager.StartSpawningParticles(psHash);
        }
    }
    
    /// <summary>
    /// Does nothing when no effect has been created.
    /// </summary>
    public void StopSpawningParticles()
    {
        if (psHash != null)
        {
            MFXManager.StopSpawningParticles(psHash);
        }
    }

    #endregion
}


/// <summary>
/// Emitter with per-particle rotation, scaling and fade-in. It creates its effect with
/// AddParticleSystemExHash and pushes settings with SetParticleSystemExProperties. PreRender,
/// disposal, spawn control and the shared part of Clone come from the base.
/// </summary>
[Browsable(true)]
public class Effect_ParticleSystemEx : Effect_ParticleSystem
{
    float m_ParticleRotationSpeed = 0;
    float m_ParticleRotationSpeedVariance = 0;
    float m_ParticleScale = 1;
    bool m_ParticleRotationVarianceSigned = false;
    bool m_FadeIn = false;
    float m_FadeInSpeed = 0.1f;

    [Description("The rotation speed of each particle, in radians")]
    public float ParticleRotationSpeed
    {
        get { return m_ParticleRotationSpeed; }
        set { m_ParticleRotationSpeed = value; RefreshSystem(); }
    }


    [Description("A random rotation speed variance added to the base particle rotation speed.")]
    public float ParticleRotationSpeedVariance
    {
        get { return m_ParticleRotationSpeedVariance; }
        set { m_ParticleRotationSpeedVariance = value; RefreshSystem(); }
    }

    [Description("A scale multiplier, how much % to scale each particle per Second.")]
    public float ParticleScale
    {
        get { return m_ParticleScale; }
        set { m_ParticleScale = value; RefreshSystem(); }
    }

    [Description("A random rotation speed variance added to the base particle rotation speed.")]
    public bool ParticleRotationVarianceSigned
    {
        get { return m_ParticleRotationVarianceSigned; }
        set { m_ParticleRotationVarianceSigned = value; RefreshSystem(); }
    }

    [Description("Fade in Speed.")]
    public float FadeInSpeed
    {
        get { return m_FadeInSpeed; }
        set { m_FadeInSpeed = value; RefreshSystem(); }
    }

    [Description("Fade In?.")]
    public bool FadeIn
    {
        get { return m_FadeIn; }
        set { m_FadeIn = value; RefreshSystem(); }
    }


    public Effect_ParticleSystemEx(MWorld world)
        : base(world)
    {
    }

    /// <summary>
    /// Creates an Ex effect each time it is called and assigns it to psHash, picking the texture
    /// the same way as the base. The fixed arguments are placeholders that the RefreshSystem call
    /// below replaces with the fields.
    /// </summary>
    public override void DeserializationComplete()
    {
        if (StaticParticlesTexture == null)
        {
            if (GlowTex == null)
                GlowTex = new MTexture();

            psHash = MFXManager.AddParticleSystemExHash(MyWorld, GlowTex, MHelpers.FullBrightColor,
                                                      MBlendMode.Max, 10, 0, 0, Location, 0, 1, 
                                                      MHelpers.VectorRight,
                                                      MHelpers.VectorDown * -6f, 0.6f, 0f, 0.65f, 0.15f, 1000, 300, 300,
                                                      0.15f, 0.05f, false, 0.1f);
            GlowTex.Load(m_GlowTextureFileName);
        }
        else
        {
            psHash = MFXManager.AddParticleSystemExHash(MyWorld, StaticParticlesTexture, MHelpers.FullBrightColor,
                                                      MBlendMode.Max, 10, 0, 0, Location, 0, 1,
                                                      MHelpers.VectorRight,
                                                      MHelpers.VectorDown * -6f, 0.6f, 0f, 0.65f, 0.15f, 1000, 300, 300,
                                                      0.15f, 0.05f, false, 0.1f);
        }
        
        // Must precede RefreshSystem, which is a no-op while CanRefresh is false.
        CanRefresh = true;
        RefreshSystem();
    }

    /// <summary>
    /// Uses the same sky-lit color blend as the base. It then sends rotation speed, scale, rotation
    /// variance and its sign flag, and fade-in settings through the Ex property call. No separate
    /// transform call is made here; PreRender updates position and visibility every frame.
    /// </summary>
    protected override void RefreshSystem()
    {
        if (CanRefresh)
        {
            uint color = m_Color;

            if (m_LitBySky && MSkyController.HasSky(MyWorld))
            {
                MFloatColor c = new MFloatColor(m_Color);
                MFloatColor d = MSkyController.GetAmbientLight().Diffuse;
                d.Clamp();
                
                MFloatColor res = (1f - m_SkyLitAmount) * c + m_SkyLitAmount * (c * d);
                res.Clamp();

                color = MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(res), m_ColorAlpha);
            }
            
            MFXManager.SetParticleSystemExProperties(psHash,
                                                   color,
                                                   m_DestBlendMode,
                                                   m_SpawnInterval,
                                                   m_NumUnits,
                                                   Location,
													ParticleRotationSpeed,
                                                    ParticleScale,
                                                    Rotation.GetDir(),
                                                   new MVector(m_AccelX, m_AccelY, m_AccelZ),
                                                   m_ParticleSpeed,
                                                   m_ParticleDirVariance,
                                                   m_ParticleSpeedVariance,
                                                   m_ParticleRotationSpeedVariance,
                                                   m_ParticleRotationVarianceSigned,
                                                   m_ParticleLifeTime,
                                                   m_ParticleLifeTimeVariance,
                                                   m_ParticleTimeFadeOut,
                                                   m_ParticleSize,
                                                   m_ParticleSizeVariance,
                                                   new MVector(m_PosVarX, m_PosVarY, m_PosVarZ),
                                                   m_PreventIndoors,
                                                   m_YAxisConstraint,
                                                   m_SpawnTogetherAmount,
                                                   m_FadeIn,
                                                   m_FadeInSpeed);
            MFXManager.SetEffectSorting(psHash, m_SortedSystem);
            MFXManager.SetEffectFrustumCulling(psHash, m_FrustumCulling);
        }
    }

    public override void Clone(MActor dest)
    {
        // The base copy runs first so the shared fields are set before the Ex-only ones.
        base.Clone(dest);
        // This cast requires an Effect_ParticleSystemEx destination, and each setter below
        // refreshes it again.
        Effect_ParticleSystemEx e = (Effect_ParticleSystemEx)dest;
        e.ParticleRotationVarianceSigned = ParticleRotationVarianceSigned;
        e.FadeInSpeed = FadeInSpeed;
        e.FadeIn = FadeIn;
        e.ParticleRotationSpeed = ParticleRotationSpeed;
        e.ParticleScale = ParticleScale;
        e.ParticleRotationSpeedVariance = ParticleRotationSpeedVariance;
    }
}
