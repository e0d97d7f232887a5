/*
 * Wraps one engine particle effect (multi-texture, physics-driven particles) as an actor. Settings
 * are stored in fields whose setters push them through RefreshSystem (look and spawning) or
 * RefreshPhysics (physics body settings). The effect handle psHash is built in LoadTextures, which
 * loads a numbered set of textures and then recreates the effect. All building and refreshing
 * waits on CanRefresh: DeserializationComplete turns it on at once, except for precached systems
 * outside the editor, whose first build waits until their first PreRender. Clone can hand its
 * texture list to the copy, which then neither reloads nor disposes those textures.
 */
using System.Windows.Forms;
using System.ComponentModel;
using ScriptingSystem;
using System.Collections;

[Browsable(true)]
public class Effect_MultiTexPhysicsParticles : MActor
{

	/// <summary>
	/// Key for both precache calls below, so every instance of this class shares one precache
	/// entry.
	/// </summary>
	public static string ClassName = "Effect_MultiTexPhysicsParticles";

/// <summary>
/// Passed into and returned from MPrecacher.Precache, so the precache state persists across
/// instances.
/// </summary>
static bool HasCached = false; 

/// <summary>
/// Shared model created once when the class is first used; editor instances each get their own
/// instance of it in the constructor.
/// </summary>
static MModel StaticModel = MPrecacher.PrecacheModel(ClassName,"ArrowTiny.reb", false);
	
	/// <summary>
	/// Called from every constructor; the HasCached round-trip through MPrecacher.Precache carries
	/// the precache state between calls.
	/// </summary>
	public static void Precache()
	{
		HasCached = MPrecacher.Precache(ClassName, HasCached);
	}
	/// <summary>
	/// Read only in DeserializationComplete; when true outside the editor, the first build of the
	/// effect waits until the first PreRender.
	/// </summary>
	bool m_PrecachedParticleSystem = false; 
	[Description("Wher this Particle System is for Precaching.")]
	public bool PrecachedParticleSystem
	{
		get {return m_PrecachedParticleSystem;}
		set{m_PrecachedParticleSystem = value;}
	}

	MBlendMode m_DestBlendMode = MBlendMode.MBLEND_ONE;
	[Description("Mode of destination blending used on the particles.")]
	public MBlendMode DestBlendMode
	{
		get {return m_DestBlendMode;}
		set
		{
			m_DestBlendMode = value;
			// Like most setters here, the value is stored and then RefreshSystem runs; that call
			// returns at once until CanRefresh is set, so values assigned during deserialization
			// are only stored and applied later in one batch.
			RefreshSystem();
		}
	}

	/// <summary>
	/// Sent to both RefreshSystem and RefreshPhysics, but this setter only calls RefreshSystem, so
	/// the physics side gets a new count on the next RefreshPhysics.
	/// </summary>
	int m_NumUnits = 250;
	[Description("How many particles are used in the system.")]
	public int NumParticles
	{
		get {return m_NumUnits;}
		set
		{
			m_NumUnits = value;
			RefreshSystem();
		}
	}

	protected bool m_StartAllSpawned = true;
	[Description("Whether all particles (up to max particles) will start as spawned.")]
	public bool StartAllSpawned
	{
		get { return m_StartAllSpawned; }
		set
		{
			m_StartAllSpawned = value;
			RefreshSystem();
		}
	}


	float m_SpawnInterval = 15;
	[Description("The interval in milliseconds between particle spawns.")]
	public float SpawnInterval
	{
		get {return m_SpawnInterval;}
		set
		{
			m_SpawnInterval = value;
			RefreshSystem();
		}
	}

	float m_ParticleDirVariance = .65f;
	[Description("The % of spherical spread of the particle emittance direction. 0 will shoot particles exactly in the rotation of the emitter, 1 will shoot them in all directions.")]
	public float ParticleDirVariance
	{
		get {return m_ParticleDirVariance;}
		set
		{
			m_ParticleDirVariance = value;
			RefreshSystem();
		}
	}

	float m_ParticleSpeed = 6.3f;
	[Description("The base speed of the particles in meters.")]
	public float ParticleSpeed
	{
		get {return m_ParticleSpeed;}
		set
		{
			m_ParticleSpeed = value;
			RefreshSystem();
		}
	}

	float m_ParticleSpeedVariance = .8f;
	[Description("A random speed in meters added onto the base speed for each particle, from 0 to the specified value.")]
	public float ParticleSpeedVariance
	{
		get {return m_ParticleSpeedVariance;}
		set
		{
			m_ParticleSpeedVariance = value;
			RefreshSystem();
		}
	}

	float m_ParticleLifeTime = 1000;
	[Description("The base lifetime in milliseconds of each particle.")]
	public float ParticleLifeTime
	{
		get {return m_ParticleLifeTime;}
		set
		{
			m_ParticleLifeTime = value;
			RefreshSystem();
		}
	}

	float m_ParticleLifeTimeVariance = 300;
	[Description("A random amount of milliseconds added to the base lifetime for each particle, from 0 to the specified value.")]
	public float ParticleLifeTimeVariance
	{
		get {return m_ParticleLifeTimeVariance;}
		set
		{
			m_ParticleLifeTimeVariance = value;
			RefreshSystem();
		}
	}

	float m_ParticleTimeFadeOut = 400;
	[Description("The amount of milliseconds that a particle fades out for. Shouldn't be greater than the ParticleLifeTime (often is about 1/3rd the ParticleLifeTime).")]
	public float ParticleTimeFadeOut
	{
		get {return m_ParticleTimeFadeOut;}
		set
		{
			m_ParticleTimeFadeOut = value;
			RefreshSystem();
		}
	}

	float m_ParticleSize = .15f;
	[Description("The base size of each particle, in meters.")]
	public float ParticleSize
	{
		get {return m_ParticleSize;}
		set
		{
			m_ParticleSize = value;
			RefreshSystem();
		}
	}

	float m_ParticleSizeVariance = .08f;
	[Description("A random size in meters subtracted from the base ParticleSize for each particle, subtracted from 0 to the specified value (often is about 1/3rd of the ParticleSize).")]
	public float ParticleSizeVariance
	{
		get { return m_ParticleSizeVariance; }
		set
		{
			m_ParticleSizeVariance = value;
			RefreshSystem();
		}
	}

	float m_AccelX = 0;
	[Description("The X component of particle acceleration used after emittance (such as gravity).")]
	public float AccelX
	{
		get { return m_AccelX; }
		set
		{
			m_AccelX = value;
			RefreshSystem();
		}
	}

	float m_AccelY = -8;
	[Description("The Y component of particle acceleration used after emittance (such as gravity).")]
	public float AccelY
	{
		get { return m_AccelY; }
		set
		{
			m_AccelY = value;
			RefreshSystem();
		}
	}

	float m_AccelZ = 0;
	[Description("The Z component of particle acceleration used after emittance (such as gravity).")]
	public float AccelZ
	{
		get { return m_AccelZ; }
		set
		{
			m_AccelZ = value;
			RefreshSystem();
		}
	}

	float m_PosVarX = 0;
	[Description("Particle spawn variance along X")]
	public float PosVarianceX
	{
		get {return m_PosVarX;}
		set
		{
			m_PosVarX = value;
			RefreshSystem();
		}
	}	
	
	float m_PosVarY = 0;
	[Description("Particle spawn variance along Y")]
	public float PosVarianceY
	{
		get {return m_PosVarY;}
		set
		{
			m_PosVarY = value;
			RefreshSystem();
		}
	}	
	
	float m_PosVarZ = 0;
	[Description("Particle spawn variance along Z")]
	public float PosVarianceZ
	{
		get {return m_PosVarZ;}
		set
		{
			m_PosVarZ = value;
			RefreshSystem();
		}
	}

	int m_ActorGroup = 3;
	[Description("The NxActor Group of its Particles")]
	public int ParticlePhysicsActorGroup
	{
		get {return m_ActorGroup;}
		// Physics settings call RefreshPhysics instead of RefreshSystem; it is gated by CanRefresh
		// in the same way.
		set{m_ActorGroup = value; RefreshPhysics();}
	}

	ShapeGroups m_ShapeGroup = ShapeGroups.PHYSXPARTICLES;
	[Description("The NxActor Group of its Particles")]
	public ShapeGroups ParticlePhysicsShapeGroup
	{
		get {return m_ShapeGroup;}
		set{m_ShapeGroup = value; RefreshPhysics();}
	}
	
	float m_PhysicsForceMultiplier = 1.0f;
	[Description("How much to multiply all game-applied forces by for this particle system.")]
	public float PhysicsForceMultiplier
	{
		get {return m_PhysicsForceMultiplier;}
		set {m_PhysicsForceMultiplier = value;RefreshPhysics(); }
	}

	/// <summary>
	/// Packed form of the four component fields below; each color setter repacks it from all four,
	/// so it always matches them after any setter runs.
	/// </summary>
	uint m_Color = MHelpers.ColorFromRGBA(255, 255, 255, 255);
	[Description("Color of the particles (multiplied by the texture).")]
	public System.Drawing.Color ParticleColor
	{
		get { return System.Drawing.Color.FromArgb((int)m_Color); }
		set
		{
			// The components are set first so that the repack on the next lines, and any later
			// single-component change, start from this color.
			m_ColorRed = value.R;
			m_ColorGreen = value.G;
			m_ColorBlue = value.B;
			m_ColorAlpha = value.A;
			m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
			RefreshSystem();
		}
	}

	int m_ColorRed = 255;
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
	}

	int m_ColorBlue = 255;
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

	int m_ColorGreen = 255;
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

	int m_ColorAlpha = 255;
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

	int m_NumberOfTextures = 4;
	[Description("The number of textures used in the system -- i.e. 3 for a set composed of 'fire0.dds', 'fire1.dds', 'fire2.dds'")]
	public int NumberOfTextures
	{
		get { return m_NumberOfTextures; }
		set
		{
			m_NumberOfTextures = value;
			
			// A count of zero or less is stored but triggers no reload, so the previous textures
			// and effect stay in place.
			if (m_NumberOfTextures > 0)
			{
				LoadTextures();
				RefreshSystem();
			}
		}
	}

	string m_GlowTextureFileName = "flames";
	[Description("The base texture name used for the system's set of particles -- i.e. 'fire' for a 3-texture set composed of 'fire0.dds', 'fire1.dds', 'fire2.dds'")]
	public string ParticleTextureFileName
	{
		get { return m_GlowTextureFileName; }
		set
		{
			m_GlowTextureFileName = value;
			
			// Reloads only when the name differs from the last one loaded through this setter and
			// is not empty; setting the same name again, or an empty name, keeps the current
			// textures.
			if (m_GlowTextureFileName != m_LastGlowTextureFileName && m_GlowTextureFileName.Length > 0)
			{
				LoadTextures();
				RefreshSystem();
				m_LastGlowTextureFileName = m_GlowTextureFileName;
			}
		}
	}
	/// <summary>
	/// Starts empty, so the first non-empty name assigned always loads. Only the setter above
	/// updates it; loads from other paths leave it unchanged.
	/// </summary>
	string m_LastGlowTextureFileName = "";
	
	bool m_LitBySky = false;
	[Description("Whether the particle system's color is multiplied by the sky light color, useful for non-emissive outdoor particle systems.")]
	public bool LitBySky
	{
		get { return m_LitBySky; }
		// No refresh is needed here because PreRender recomputes the sky-lit color every frame
		// while this is on; SkyLitAmount below relies on the same thing.
		set { m_LitBySky = value; }
	}

	float m_SkyLitAmount = .6f;
	[Description("Percentage of the particles color that is lit by the sky. This allows the particle to bias against the sky lighting during sky color extremes (such as dusk).")]
	public float SkyLitAmount
	{
		get { return m_SkyLitAmount; }
		set { m_SkyLitAmount = value; }
	}

	bool m_PreventIndoors = false;
	[Description("Prevent individual particles from going indoors, such as for rain systems.")]
	public bool PreventIndoors
	{
		get { return m_PreventIndoors; }
		set { m_PreventIndoors = value; RefreshSystem(); }
	}
	float m_YAxisConstraint = 0;
	[Description("Amount to constrain particle along Y axis (so it doesn't always face you). 0-2")]
	public float YAxisConstraint
	{
		get { return m_YAxisConstraint; }
		set { m_YAxisConstraint = value; RefreshSystem(); }
	}
	
	int m_SpawnTogetherAmount = 1;
	[Description("How many particles you want to spawn every SpawnMS interval.")]
	public int SpawnTogetherAmount
	{
		get { return m_SpawnTogetherAmount; }
		set { m_SpawnTogetherAmount = value; RefreshSystem(); }
	}
	
	bool m_ParticlePhysicsFXOnly;
	[Description("Physics Particle Mass (kg)")]
	public bool ParticlePhysicsFXOnly
	{
		get { return m_ParticlePhysicsFXOnly; } 
		set { m_ParticlePhysicsFXOnly = value; RefreshPhysics(); } 
	}

	float m_ParticlePhysicsMass = .05f;
	[Description("Physics Particle Mass (kg)")]
	public float ParticlePhysicsMass
	{
		get { return m_ParticlePhysicsMass; } 
		set { m_ParticlePhysicsMass = value; RefreshPhysics(); } 
	}
	float m_ParticlePhysicsSphereRadius = .03f;
	[Description("Phyics Particle Sphere Diameter (m)")]
	public float ParticlePhysicsSphereRadius
	{
		get { return m_ParticlePhysicsSphereRadius; } 
		set { m_ParticlePhysicsSphereRadius = value; RefreshPhysics(); } 
	}
	float m_ParticlePhysicsFriction = .65f;
	[Description("Physics Particle Friction")]
	public float ParticlePhysicsFriction
	{
		get { return m_ParticlePhysicsFriction; } 
		set { m_ParticlePhysicsFriction = value; RefreshMaterial(); } 
	}
	float m_ParticlePhysicsRestitution = .77f;
	[Description("Physics Particle Restitution")]
	public float ParticlePhysicsRestitution
	{
		get { return m_ParticlePhysicsRestitution; } 
		set { m_ParticlePhysicsRestitution = value; RefreshMaterial(); } 
	}

	bool m_SortedSystem = false;
	[Description("Whether the rendering of this system is z-sorted back to front against other sorted-systems.")]
	public bool SortedSystem
	{
		get {return m_SortedSystem;}
		set
		{
			m_SortedSystem = value;
			RefreshSystem();
		}
	}

	bool m_FrustumCulling = true;
	[Description("Whether this particle system is culled on the Frustum using a bbox sized to enclose the particles' physics. (may not be effective with a moving particle system)")]
	public bool FrustumCulling
	{
		get
		{
			return m_FrustumCulling;
		}
		set
		{
			m_FrustumCulling = value;
			RefreshSystem();
		}
	}

	/// <summary>
	/// Handle to the engine effect. It is null until the first LoadTextures that runs with
	/// CanRefresh set, and again after DisposeResources; the public calls at the end check it
	/// before use.
	/// </summary>
	public FXSystemHash psHash;
	 
	protected int MaterialIndex;	

	/// <summary>
	/// Gives the actor a tiny collision box, 0.02 m on each side, centered on its location.
	/// </summary>
	static MVector BBoxMin = new MVector(-.01f, -.01f, -.01f);
	static MVector BBoxMax = new MVector(.01f, .01f, .01f);
	static MVector boxSizeMin = new MVector(-.01f, -.01f, -.01f);
	static MVector boxSizeMax	= new MVector(.01f, .01f, .01f);

	/// <summary>
	/// Loaded MTexture objects handed to the effect on creation. They are disposed here unless
	/// DontReloadTextures marks them as shared from another instance.
	/// </summary>
	private ArrayList EffectTextures = new ArrayList();
	
	public		Effect_MultiTexPhysicsParticles(MWorld world) : base(world)
	{
		// The engine actor is set up without a physics model; the particles carry their own
		// physics through the effect.
		Precache();
		GhostObject = false;
		CollisionFlags = COLLISION_FLAGS.CF_Player;
		PhysicsFlags = PHYSICS_FLAGS.USE_NO_PHYSICS_MODEL;

		SetCollisionBox(BBoxMin, BBoxMax);

		// Outside the game app the actor gets its own instance of the shared model; in the game it
		// has none.
		if (MHelpers.IsGameApp() == false)
		{
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);
		}
	}
	
	/// <summary>
	/// Destroys any existing effect before creating a new one, so there is never more than one
	/// effect per actor and every texture reload rebuilds the effect.
	/// </summary>
	void InitializeMultiTexSystem()
	{
		if (psHash != null)
			MFXManager.DestroyEffect(psHash);
		// The physics settings passed here come from this actor; the look and spawn values are
		// fixed literals. The configured ones are applied afterwards: the texture setters and
		// callers of LoadTextures run RefreshSystem after it.
		psHash = MFXManager.AddMultiTexturePhysicsParticleSystemHash(ParticlePhysicsFXOnly,ParticlePhysicsMass, ParticlePhysicsSphereRadius, MaterialIndex, MyWorld, EffectTextures,
									MHelpers.FullBrightColor,
									MBlendMode.MBLEND_ONE,
									10,
									0,
									0,
									Location,
									MHelpers.VectorRight,
									MHelpers.VectorDown*-6,
									.6f,
									.65f,
									.15f,
									1000,
									300,
									300,
									.15f,
									.05f);
	}

	private void LoadTextures()
	{
		
		// Before CanRefresh nothing is loaded or built; PreRender or DeserializationComplete calls
		// this again once the gate is open.
		if (CanRefresh == false)
		{
			return;
		}
		// Textures shared through Clone are neither freed nor reloaded; the effect is still
		// rebuilt from the shared list.
		if (DontReloadTextures == false)
		{
		
			// Frees every old texture before loading, so repeated loads do not pile up native
			// textures.
			while (EffectTextures.Count > 0)
			{
				
				MTexture tN = (MTexture)EffectTextures[0];
				tN.Dispose();
				EffectTextures.Remove(tN);
			}
			for (int i = 0; i < m_NumberOfTextures; i++)
			{
				MTexture texture = new MTexture();
				// Files are named base name plus index plus ".dds"; with the defaults ("flames",
				// 4) that is flames0.dds through flames3.dds.
				texture.Load(m_GlowTextureFileName + i + ".dds");
				EffectTextures.Add(texture);
			}
		}
		InitializeMultiTexSystem();
	}

	/// <summary>
	/// Runs each frame before drawing. It first builds the effect if that has not happened yet,
	/// then keeps the effect following the actor's transform and hidden state, and reapplies the
	/// sky-lit color.
	/// </summary>
	public override void PreRender(MCamera camera)
	{
		
		// Deferred first build for precached systems: this is the first point where CanRefresh is
		// turned on for them, and the order matches DeserializationComplete.
		if (CanRefresh == false)
		{
			CanRefresh = true;
			LoadTextures();
			RefreshPhysics();
			RefreshSystem();
			RefreshMaterial();
		}

		// Keeps the effect following the actor every frame, because moving or hiding the actor
		// does not go through RefreshSystem.
		MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);

		if (m_LitBySky && MSkyController.HasSky(MyWorld))
		{
			MFloatColor origColor = new MFloatColor(m_Color);
			MFloatColor ambientLight = MSkyController.GetAmbientLight().Diffuse;
			ambientLight.Clamp();
			// Blends the plain color with the color multiplied by the clamped sky ambient. For a
			// channel of 1.0, ambient 0.5 and SkyLitAmount 0.6, the result is 0.4*1.0 + 0.6*0.5 =
			// 0.7.
			MFloatColor finalColor = (1-m_SkyLitAmount)*(origColor) + m_SkyLitAmount*(origColor*ambientLight);
			finalColor.Clamp();

			// The blend also scales alpha, so the configured alpha is put back before the color is
			// sent.
			MFXManager.SetParticleSystemColor(psHash, MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(finalColor), m_ColorAlpha));
		}

	}

	/// <summary>
	/// Clearing psHash makes the later null checks skip the destroyed effect. Shared textures are
	/// left for their owner to dispose.
	/// </summary>
	protected override void DisposeResources()
	{
		if (psHash != null)
			MFXManager.DestroyEffect(psHash);
		psHash = null;
		if (DontReloadTextures == false)
		{
			while (EffectTextures.Count > 0)
			{
			
				MTexture tN = (MTexture)EffectTextures[0];
				tN.Dispose();
				EffectTextures.Remove(tN);
			}
		}
		base.DisposeResources();
	}
	/// <summary>
	/// Gate checked by LoadTextures, RefreshSystem and RefreshPhysics; it is only ever set to true,
	/// either here at load or in the first PreRender.
	/// </summary>
	private bool CanRefresh = false;
	/// <summary>
	/// Set on clones that share another instance's texture list; it stops this instance from
	/// reloading or disposing those textures.
	/// </summary>
	private bool DontReloadTextures = false;
	/// <summary>
	/// Runs after all properties are loaded. LoadTextures goes first because it creates psHash,
	/// which the refreshes then configure.
	/// </summary>
	public override void DeserializationComplete()
	{
		// Precached systems in the game skip this, so the four calls below return without work and
		// the build is left to PreRender.
		if ((PrecachedParticleSystem == false) || (MHelpers.EditorMode))
		{
			CanRefresh=  true;
		}
		LoadTextures();
		RefreshPhysics();
		RefreshSystem();
		RefreshMaterial();
	}

	/// <summary>
	/// Sends every look and spawn setting to the effect in one call, along with start-all-spawned,
	/// sorting and frustum culling.
	/// </summary>
	protected void RefreshSystem()
	{
		if (CanRefresh == false)
		{
			return;
		}
		// Same sky blend as PreRender, so the color sent here already matches what the next frame
		// will set.
		uint colour = m_Color;

		if (m_LitBySky && MSkyController.HasSky(MyWorld))
		{
			MFloatColor origColor = new MFloatColor(m_Color);
			MFloatColor ambientLight = MSkyController.GetAmbientLight().Diffuse;
			ambientLight.Clamp();
			MFloatColor finalColor = (1-m_SkyLitAmount)*(origColor) + m_SkyLitAmount*(origColor*ambientLight);
			finalColor.Clamp();

			colour = MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(finalColor), m_ColorAlpha);
		}

		MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation, IsHidden);
		MFXManager.SetParticleSystem_StartAllParticlesSpawned(psHash, m_StartAllSpawned);

		MFXManager.SetParticleSystemProperties(psHash,
												colour,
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

	protected void RefreshMaterial()
	{
	}
	
	/// <summary>
	/// Sends the particle count, mass, sphere size, group settings and force multiplier to the
	/// effect's physics side after ending both engine physics updates.
	/// </summary>
	protected void RefreshPhysics()
	{
		if (!CanRefresh)
		{
			return;
		}
		MNxPhysics.EndNxUpdate();
		MNxPhysics.EndFxUpdate();
		MFXManager.SetPhysicsParticleSystemProperties(psHash, m_NumUnits,ParticlePhysicsFXOnly, ParticlePhysicsMass, ParticlePhysicsSphereRadius, MaterialIndex, (int)ParticlePhysicsShapeGroup, 
													ParticlePhysicsActorGroup, PhysicsForceMultiplier);
	}
	
	
	/// <summary>
	/// Copies through the public setters, so each assignment also refreshes the destination; those
	/// refreshes do nothing until the destination's CanRefresh is set.
	/// </summary>
	public override void Clone(MActor dest)
	{
		Effect_MultiTexPhysicsParticles p = (Effect_MultiTexPhysicsParticles)dest;
		p.FrustumCulling = FrustumCulling;
		p.SortedSystem = SortedSystem;
		p.DestBlendMode = DestBlendMode;
		p.SpawnInterval = SpawnInterval;
		p.NumParticles = NumParticles;
	
		p.ParticleColor = ParticleColor;
		
		p.AccelX = AccelX;
		p.AccelY = AccelY;
		p.AccelZ = AccelZ;
		p.ParticleSpeed = ParticleSpeed;
		p.ParticleSpeedVariance = ParticleSpeedVariance;
		p.ParticleDirVariance = ParticleDirVariance;
		p.ParticleLifeTime = ParticleLifeTime;
		p.ParticleLifeTimeVariance = ParticleLifeTimeVariance;
		p.ParticleTimeFadeOut = ParticleTimeFadeOut;
		p.ParticleSize = ParticleSize;
		p.ParticleSizeVariance = ParticleSizeVariance;
		
		// The texture count is copied before the name, so the destination already has the right
		// count when the name change causes a load.
		p.NumberOfTextures = NumberOfTextures;
		p.ParticleTextureFileName = ParticleTextureFileName;
		p.ParticlePhysicsFXOnly = ParticlePhysicsFXOnly;
		p.ParticlePhysicsMass = ParticlePhysicsMass;
		p.ParticlePhysicsSphereRadius = ParticlePhysicsSphereRadius;
		p.ParticlePhysicsFriction = ParticlePhysicsFriction;
		p.ParticlePhysicsRestitution = ParticlePhysicsRestitution;
		
		p.LitBySky = LitBySky;
		p.SkyLitAmount = SkyLitAmount;
		
		p.PosVarianceX = PosVarianceX;
		p.PosVarianceY = PosVarianceY;
		p.PosVarianceZ = PosVarianceZ;
		p.SpawnTogetherAmount = SpawnTogetherAmount;
		p.StartAllSpawned = StartAllSpawned;
		p.PreventIndoors = PreventIndoors;
		p.YAxisConstraint = YAxisConstraint;
		p.ParticlePhysicsShapeGroup = ParticlePhysicsShapeGroup;
		p.ParticlePhysicsActorGroup = ParticlePhysicsActorGroup;
		p.PhysicsForceMultiplier = PhysicsForceMultiplier;
		// A source with no world hands its texture list to the copy and marks the copy as
		// non-owning, so the copy never frees textures that belong to the source.
		if (MyWorld == null)
		{
			p.EffectTextures = EffectTextures;
			p.DontReloadTextures = true;
		}
	}
	
	/// <summary>
	/// Moves an existing effect into the new world along with the actor; if no effect exists yet,
	/// the world is simply set on the actor.
	/// </summary>
	protected override void SetWorld(MWorld world)
	{
		base.SetWorld(world);
		if (psHash != null)
		{
			MFXManager.SetEffectWorld(psHash, world);
		}
	}
	
	/// <summary>
	/// Pushes the current transform first so particles begin spawning from where the actor is now,
	/// not from the last frame's position.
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
	/// Does nothing when no effect exists, that is before the first build or after disposal.
	/// </summary>
	public void StopSpawningParticles()
	{
		if (psHash != null)
		{
			MFXManager.StopSpawningParticles(psHash);
		}		
	}

	/// <summary>
	/// Passes the force straight to the effect's physics particles. When psHash is null, before the
	/// first build or after disposal, the call has no effect.
	/// </summary>
	public void ApplyForceFrom(MVector forceOrigin, float fImpulseMagnitude, bool bPushAway, bool isImpulse)
	{
		
		if(psHash != null)
		{                
			MFXManager.ApplyForceToPhysicsParticleSystem(psHash, forceOrigin, fImpulseMagnitude, bPushAway, isImpulse);                
		}
	}
}
