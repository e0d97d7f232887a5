/*
 * Drives a multi-texture particle effect that lives in MFXManager and is reached through the
 * psHash handle. LoadTextures builds a numbered set of materials. InitializeMultiTexSystem then
 * replaces any earlier effect with a new one, and RefreshSystem pushes every tunable value to it.
 * The CanRefresh flag gates both loading and refreshing, so property setters called before
 * DeserializationComplete, a positive NumberOfTextures, or the first PreRender only store their
 * values. Each frame, PreRender updates the effect's transform and hidden state, and when LitBySky
 * is on it also re-tints the color. Clone copies settings through the public setters.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using ScriptingSystem;
using CellFactor;

[Browsable(true)]
public class Effect_MultiMatParticles : MActor
{
	/// <summary>
	/// ClassName is the key passed to MPrecacher. StaticModel is precached when the type is
	/// initialized and is only instanced by the constructor outside the game app.
	/// </summary>
	public static string ClassName = "Effect_MultiMatParticles";
	private static bool HasCached = false;
	private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ArrowTiny.reb", false);

	/// <summary>
	/// HasCached is passed in and overwritten with the result, so the flag returned by MPrecacher
	/// carries over from one constructed instance to the next.
	/// </summary>
	public static void Precache() { HasCached = MPrecacher.Precache(ClassName, HasCached); }

	// properties/variables

    [Description("How many particles are used in the system.")]
	public int NumParticles { get { return m_NumUnits; } set { m_NumUnits = value; RefreshSystem(); } } protected int m_NumUnits = 250;
	
    /// <summary>
    /// Like most properties here, the setter stores the value and then calls RefreshSystem. That
    /// call does nothing until CanRefresh is true, and once it is true every single change resends
    /// the full property set to the effect.
    /// </summary>
    [Description("The interval in milliseconds between particle spawns.")]
	public float SpawnInterval { get { return m_SpawnInterval; } set { m_SpawnInterval = value; RefreshSystem(); } } protected float m_SpawnInterval = 15.0f;
	
    [Description("Whether all particles (up to max particles) will start as spawned.")]
	public bool StartAllSpawned { get { return m_StartAllSpawned; } set { m_StartAllSpawned = value; RefreshSystem(); } } protected bool m_StartAllSpawned = true;
	
    [Description("The % of spherical spread of the particle emittance direction. 0 will shoot particles exactly in the rotation of the emitter, 1 will shoot them in all directions.")]
	public float ParticleDirVariance { get { return m_ParticleDirVariance; } set { m_ParticleDirVariance = value; RefreshSystem(); } } protected float m_ParticleDirVariance = 0.65f;
	
    [Description("The base speed of the particles in meters.")]
	public float ParticleSpeed { get { return m_ParticleSpeed; } set { m_ParticleSpeed = value; RefreshSystem(); } } protected float m_ParticleSpeed = 6.3f;
	
    [Description("A random speed in meters added onto the base speed for each particle, from 0 to the specified value.")]
	public float ParticleSpeedVariance { get { return m_ParticleSpeedVariance; } set { m_ParticleSpeedVariance = value; RefreshSystem(); } } protected float m_ParticleSpeedVariance = 0.8f;
	
    [Description("The base lifetime in milliseconds of each particle.")]
	public float ParticleLifeTime { get { return m_ParticleLifeTime; } set { m_ParticleLifeTime = value; RefreshSystem(); } } protected float m_ParticleLifeTime = 1000.0f;

    [Description("A random amount of milliseconds added to the base lifetime for each particle, from 0 to the specified value.")]
	public float ParticleLifeTimeVariance { get { return m_ParticleLifeTimeVariance; } set { m_ParticleLifeTimeVariance = value; RefreshSystem(); } } protected float m_ParticleLifeTimeVariance = 300.0f;
	
    [Description("The amount of milliseconds that a particle fades out for. Shouldn't be greater than the ParticleLifeTime (often is about 1/3rd the ParticleLifeTime).")]
	public float ParticleTimeFadeOut{ get { return m_ParticleTimeFadeOut; } set { m_ParticleTimeFadeOut = value; RefreshSystem(); } } protected float m_ParticleTimeFadeOut = 400.0f;
	
    [Description("The base size of each particle, in meters.")]
	public float ParticleSize { get { return m_ParticleSize; } set { m_ParticleSize = value; RefreshSystem(); } } protected float m_ParticleSize = 0.15f;
	
    [Description("A random size in meters subtracted from the base ParticleSize for each particle, subtracted from 0 to the specified value (often is about 1/3rd of the ParticleSize).")]
	public float ParticleSizeVariance { get { return m_ParticleSizeVariance; } set { m_ParticleSizeVariance = value; RefreshSystem(); } } protected float m_ParticleSizeVariance = 0.08f;
	
    [Description("The X component of particle acceleration used after emittance (such as gravity).")]
	public float AccelX { get { return m_AccelX; } set { m_AccelX = value; RefreshSystem(); } } protected float m_AccelX = 0.0f;
	
    [Description("The Y component of particle acceleration used after emittance (such as gravity).")]
	public float AccelY { get { return m_AccelY; } set { m_AccelY = value; RefreshSystem(); } } protected float m_AccelY = -8.0f;
	
    [Description("The Z component of particle acceleration used after emittance (such as gravity).")]
	public float AccelZ { get { return m_AccelZ; } set { m_AccelZ = value; RefreshSystem(); } } protected float m_AccelZ = 0.0f;

    [Description("Particle spawn variance along X")]
    public float PosVarianceX { get { return m_PosVarX; } set { m_PosVarX = value; RefreshSystem(); } } protected float m_PosVarX = 0.0f;

    [Description("Particle spawn variance along Y")]
    public float PosVarianceY { get { return m_PosVarY; } set { m_PosVarY = value; RefreshSystem(); } } protected float m_PosVarY = 0.0f;

    [Description("Particle spawn variance along Z")]
    public float PosVarianceZ { get { return m_PosVarZ; } set { m_PosVarZ = value; RefreshSystem(); } } protected float m_PosVarZ = 0.0f;

    [Description("Color of the particles (multiplied by the texture).")]
	public Color ParticleColor 
	{
		// Reads only the packed m_Color. The uint bits are reinterpreted as the int that
		// Color.FromArgb takes; the four component fields are not consulted.
		get { return Color.FromArgb((int)m_Color); } 
		set 
		{
			// Copies each channel into its component field before repacking, so the
			// ColorRed/Green/Blue/Alpha properties report the same color afterwards.
			m_ColorRed = value.R;
			m_ColorGreen = value.G;
			m_ColorBlue = value.B;
			m_ColorAlpha = value.A;
			m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha); 
			RefreshSystem(); 
		} 
	}
	/// <summary>
	/// The packed color actually sent to the effect. Every component setter rebuilds it from all
	/// four fields, so a direct write to this public field leaves those fields stale until the next
	/// component change.
	/// </summary>
	public uint m_Color = MHelpers.ColorFromRGBA(255, 255, 255, 255);

    [Description("Color component.")]
	public int ColorRed
	{
		get { return m_ColorRed; } 
		set 
		{
			m_ColorRed = value;
			m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha); 
			RefreshSystem(); 
		} 
	} protected int m_ColorRed = 255;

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
	} protected int m_ColorBlue = 255;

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
	} protected int m_ColorGreen = 255;
	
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
	} protected int m_ColorAlpha = 255;
	
    [Description("The number of textures used in the system -- i.e. 3 for a set composed of 'fire0.dds', 'fire1.dds', 'fire2.dds'")]
	public int NumberOfTextures
	{
		get { return m_NumberOfTextures; } 
		set 
		{
			m_NumberOfTextures = value;
			// Only a positive count does anything beyond storing the value. This setter also sets
			// CanRefresh itself, so setting it before deserialization finishes forces textures to
			// load and properties to be sent early.
			if(m_NumberOfTextures > 0)
			{
				CanRefresh = true;
				LoadTextures();
				RefreshSystem();
			}
		} 
	} protected int m_NumberOfTextures = 3;
	
    [Description("The base texture name used for the system's set of particles -- i.e. 'fire' for a 3-texture set composed of 'fire0.xml', 'fire1.xml', 'fire2.xml'")]
	public string ParticleTextureFileName
	{ 
		get { return m_GlowTextureFileName; } 
		set 
		{
			m_GlowTextureFileName = value;
			// Reloads only for a non-empty name that differs from the last one recorded. The name
			// is recorded even when LoadTextures returned early because CanRefresh was false;
			// DeserializationComplete or the first PreRender still loads using the current name.
			if(m_GlowTextureFileName != m_LastGlowTextureFileName && m_GlowTextureFileName.Length > 0)
			{
				LoadTextures();
				RefreshSystem();
				m_LastGlowTextureFileName = m_GlowTextureFileName;
			}
		} 
	} private string m_GlowTextureFileName = "FSmoke";
	/// <summary>
	/// Starts empty, so the first non-empty name assigned always counts as a change.
	/// </summary>
	private string m_LastGlowTextureFileName = "";
	
    [Description("Whether the particle system's color is multiplied by the sky light color, useful for non-emissive outdoor particle systems.")]
	public bool LitBySky { get { return m_LitBySky; } set { m_LitBySky = value; } } protected bool m_LitBySky = false;
	
    [Description("Percentage of the particles color that is lit by the sky. This allows the particle to bias against the sky lighting during sky color extremes (such as dusk).")]
	public float SkyLitAmount { get { return m_SkyLitAmount; } set { m_SkyLitAmount = value; } } protected float m_SkyLitAmount = 0.6f;

    [Description("Prevent individual particles from going indoors, such as for rain systems.")]
	public bool PreventIndoors { get { return m_PreventIndoors; } set { m_PreventIndoors = value; RefreshSystem();} } protected bool m_PreventIndoors = false;

    [Description("Amount to constrain particle along Y axis (so it doesn't always face you). 0-2")]
    public float YAxisConstraint { get { return m_YAxisConstraint; } set { m_YAxisConstraint = value; RefreshSystem(); } } protected float m_YAxisConstraint = 0f;

    [Description("How many particles you want to spawn every SpawnMS interval.")]
    public int SpawnTogetherAmount { get { return m_SpawnTogetherAmount; } set { m_SpawnTogetherAmount = value; RefreshSystem(); } } protected int m_SpawnTogetherAmount = 1;
    
    [Description("Whether the rendering of this system is z-sorted back to front against other sorted-systems.")]
    public bool SortedSystem { get { return m_SortedSystem; } set { m_SortedSystem = value; RefreshSystem(); } } protected bool m_SortedSystem = false;
    
    [Description("Whether this particle system is culled on the Frustum using a bbox sized to enclose the particles' physics. (may not be effective with a moving particle system)")]
    public bool FrustumCulling { get { return m_FrustumCulling; } set { m_FrustumCulling = value; RefreshSystem(); } } protected bool m_FrustumCulling = true;
    
    [Description("Whether this Effect is Static (immobile).")]
    public bool IsStaticEffect { get { return m_IsStaticEffect; } set { m_IsStaticEffect = value; } }
    /// <summary>
    /// When set in the game app, PreRender keeps LifeTime at zero and DisposeResources leaves the
    /// effect alive. In the editor, both of those behave as for a normal effect.
    /// </summary>
    protected bool m_IsStaticEffect;
	// logic

    public FXSystemHash psHash;
    /// <summary>
    /// Holds the MMaterial objects handed to AddMultiTextureParticleSystemHash. Clone can share
    /// this same list object with the copy.
    /// </summary>
    protected ArrayList EffectTextures = new ArrayList();
    /// <summary>
    /// False until deserialization completes, a positive texture count is set, or the first
    /// PreRender runs. While false, LoadTextures and RefreshSystem return without touching the
    /// effect.
    /// </summary>
    protected bool CanRefresh = false;
    /// <summary>
    /// Set only by Clone. It makes LoadTextures keep the shared list as it is and go straight to
    /// creating the effect.
    /// </summary>
    private bool DontReloadTextures = false;
    
    /// <summary>
    /// The actor is a ghost object. Outside the game app it gets its own instance of the precached
    /// marker model so it can be seen and picked in the editor.
    /// </summary>
    public Effect_MultiMatParticles(MWorld world) : base(world)
	{
		Precache();
		GhostObject = true;
		if(!MHelpers.IsGameApp())
		{
			// this is more for the level editor
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);
		}
	}

	/// <summary>
	/// Destroys any existing effect before creating a new one, so each texture reload replaces the
	/// system instead of adding another. The creation arguments are fixed defaults; callers follow
	/// with RefreshSystem to apply the real property values.
	/// </summary>
	protected virtual void InitializeMultiTexSystem()
	{
		if(psHash != null)
		{
            MFXManager.DestroyEffect(psHash);
        }
		psHash = MFXManager.AddMultiTextureParticleSystemHash(MyWorld, EffectTextures, MHelpers.FullBrightColor, 10.0f, 0, 0,
            Location, MHelpers.VectorRight, MHelpers.VectorDown * -6.0f, 0.6f, 0.65f, 0.15f, 1000, 300, 300, 0.15f,
            0.05f);
	}

	/// <summary>
	/// Empties the list by repeatedly removing its first item, then adds one material per index.
	/// For example, base name FSmoke with a count of 3 requests FSmoke0.xml, FSmoke1.xml and
	/// FSmoke2.xml. The effect is recreated on every call, even when the textures are unchanged.
	/// </summary>
	private void LoadTextures()
	{
		if(!CanRefresh) { return; }
		if(!DontReloadTextures) 
        {
			while(EffectTextures.Count > 0) 
            {
				MMaterial i = (MMaterial)EffectTextures[0];
				EffectTextures.Remove(i);
			}
        
			for(int i = 0; i < m_NumberOfTextures; i++) 
			{
				EffectTextures.Add(FXManager.Instance.GetFXMaterial(m_GlowTextureFileName + i + ".xml"));
			}
		}
		InitializeMultiTexSystem();
	}

	public override void PreRender(MCamera camera)
	{
		// fixes particle bug for game app, because resources delayed from deserialize
		if(!CanRefresh)
		{
			// CanRefresh is set before LoadTextures because LoadTextures returns immediately while
			// it is false.
			CanRefresh = true;
			LoadTextures();
			RefreshSystem();
		}
        
		// Runs every frame, so moving, rotating or hiding the actor reaches the effect without a
		// full refresh.
		MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);
        
		if(m_LitBySky && MSkyController.HasSky(MyWorld))
		{
			MFloatColor pscolor = new MFloatColor(m_Color);
			MFloatColor skycolor = MSkyController.GetAmbientLight().Diffuse; 
			skycolor.Clamp(); // avoid too-bright particles, looks nasty
			// Blends the plain color with its sky-multiplied version. With SkyLitAmount 0.6, a
			// white channel of 1.0 under a sky value of 0.5 gives 0.4 × 1.0 + 0.6 × 0.5 = 0.7.
			MFloatColor newpscolor = ((1.0f-m_SkyLitAmount) * pscolor) + (m_SkyLitAmount * (pscolor * skycolor));
			newpscolor.Clamp();
			// Alpha is reset to m_ColorAlpha so the sky blend never changes transparency.
			MFXManager.SetParticleSystemColor(psHash, MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(newpscolor), m_ColorAlpha));
		}
		// StaticEffect requires lifetime to be zero so it isn't removed by Process method
        if (m_IsStaticEffect && MHelpers.IsGameApp())
            LifeTime = 0;
    }
	
    /// <summary>
    /// Static effects are left alive in the game app; in the editor they are destroyed like any
    /// other.
    /// </summary>
    protected override void DisposeResources()
	{
		// StaticEffect is responsible for disposing of it's own system; not handled in MActor.
        if (!m_IsStaticEffect || !MHelpers.IsGameApp())
        {
            MFXManager.DestroyEffect(psHash);
            // Clearing the handle makes StartSpawningParticles, StopSpawningParticles and SetWorld
            // skip the effect from now on.
            psHash = null;
        }
		// now dispose resources from actors
		base.DisposeResources();
	}

	public override void DeserializationComplete() 
	{ 
		// Loaded actors only build their effect here or on the first PreRender, once deserialized
		// values such as the texture name and count are in place.
		CanRefresh = true; 
		LoadTextures(); 
		RefreshSystem();
	}

	protected virtual void RefreshSystem()
	{
		if(CanRefresh)
		{
			// Applies the same sky blend as PreRender, so the color is already tinted at refresh
			// time instead of waiting for the next frame.
			uint color = m_Color;
			if(m_LitBySky && MSkyController.HasSky(MyWorld))
			{
				MFloatColor pscolor = new MFloatColor(m_Color);
				MFloatColor skycolor = MSkyController.GetAmbientLight().Diffuse; 
				skycolor.Clamp();
				MFloatColor newpscolor = ((1.0f-m_SkyLitAmount) * pscolor) + (m_SkyLitAmount * (pscolor * skycolor));
				newpscolor.Clamp();
				color = MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(newpscolor), m_ColorAlpha);
			}
            
			// The transform is set first, before the bulk property call, which also receives
			// Location and the rotation direction.
			MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation, IsHidden); // must refresh position and rotation 
			MFXManager.SetParticleSystem_StartAllParticlesSpawned(psHash, m_StartAllSpawned);
			// The blend mode is always additive here; none of the exposed properties changes it.
			MFXManager.SetParticleSystemProperties(
				psHash, color, MBlendMode.Additive,
				m_SpawnInterval, m_NumUnits, Location, Rotation.GetDir(), 
				new MVector(m_AccelX, m_AccelY, m_AccelZ),
				m_ParticleSpeed, m_ParticleDirVariance, 
				m_ParticleSpeedVariance, m_ParticleLifeTime, m_ParticleLifeTimeVariance,
				m_ParticleTimeFadeOut, m_ParticleSize, m_ParticleSizeVariance,
				new MVector(m_PosVarX, m_PosVarY, m_PosVarZ), m_PreventIndoors,
				m_YAxisConstraint, m_SpawnTogetherAmount);
			MFXManager.SetEffectSorting(psHash, m_SortedSystem);
            MFXManager.SetEffectFrustumCulling(psHash, m_FrustumCulling);
        }
	}

	public override void Clone(MActor dest)
	{
		// Every assignment goes through a setter and calls RefreshSystem on the destination, which
		// stays a no-op until the destination's CanRefresh is true.
		Effect_MultiMatParticles a = (Effect_MultiMatParticles)dest;

		a.FrustumCulling = FrustumCulling;
        a.SortedSystem = SortedSystem;

		a.SpawnInterval = SpawnInterval;
		a.NumParticles = NumParticles;
		a.ParticleColor = ParticleColor;
		a.AccelX = AccelX;
		a.AccelY = AccelY;
		a.AccelZ = AccelZ;
		a.ParticleSpeed = ParticleSpeed;
		a.ParticleSpeedVariance = ParticleSpeedVariance;
		a.ParticleDirVariance = ParticleDirVariance;
		a.ParticleLifeTime = ParticleLifeTime;
		a.ParticleLifeTimeVariance = ParticleLifeTimeVariance;
		a.ParticleTimeFadeOut = ParticleTimeFadeOut;
		a.ParticleSize = ParticleSize;
		a.ParticleSizeVariance = ParticleSizeVariance;
		// Written to the field directly, so the destination's CanRefresh is not set and its
		// textures are not reloaded by this line. The ParticleTextureFileName setter on the next
		// line may still load if the name differs.
		a.m_NumberOfTextures = m_NumberOfTextures;
		a.ParticleTextureFileName = ParticleTextureFileName;
		a.LitBySky = LitBySky;
		a.SkyLitAmount = SkyLitAmount;
        a.PosVarianceX = PosVarianceX;
        a.PosVarianceY = PosVarianceY;
        a.PosVarianceZ = PosVarianceZ;
        a.SpawnTogetherAmount = SpawnTogetherAmount;
        a.StartAllSpawned = StartAllSpawned;
        a.PreventIndoors = PreventIndoors;
        a.YAxisConstraint = YAxisConstraint;

		a.IsStaticEffect = IsStaticEffect;
        
        // When this actor has no world, the copy shares this material list and will not rebuild
        // it. Later reloads on the copy then reuse these same materials.
        if(MyWorld == null) 
        {
            a.EffectTextures = EffectTextures;
            a.DontReloadTextures = true;
        }
    }
    
	protected override void SetWorld(MWorld world)
	{
		base.SetWorld(world);
		// Moves an existing effect into the new world; before textures load, only the base actor's
		// world changes.
		if(psHash != null) MFXManager.SetEffectWorld(psHash, world);
	}
	
	public void StartSpawningParticles()
	{
		if(psHash != null)
		{
        	// The transform is sent right before spawning starts so the first particles come from
        	// the current location.
        	MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);
			MFXManager.StartSpawningParticles(psHash);
		}
	}
	
	public void StopSpawningParticles()
	{
		// Does nothing if no effect has been created yet or the effect has already been disposed.
		if(psHash != null)
		{
			MFXManager.StopSpawningParticles(psHash);
		}
	}
}
