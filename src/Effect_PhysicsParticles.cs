/*
 * Runs a physics-driven particle effect, held by MFXManager through the psHash handle, as a
 * placeable actor. Each editable property stores its value in a field. It then pushes the values
 * to the effect through RefreshSystem (emission, color, sorting, culling) or RefreshPhysics
 * (count, mass, radius, groups, force multiplier). DeserializationComplete creates the effect with
 * fixed startup values, and the refresh calls replace those values with the fields only once
 * CanRefresh is true. CanRefresh turns on either in DeserializationComplete or on the first
 * PreRender, and that first PreRender pushes everything. After that, PreRender syncs the transform
 * and hidden flag each frame and, for sky-lit systems, the blended color.
 */
using System;
using System.Drawing;
using System.ComponentModel;



using ScriptingSystem;



[Browsable(true)]
public class Effect_PhysicsParticles : MActor
{
	public static string ClassName = "Effect_PhysicsParticles";
	static bool HasCached = false;
	public static void Precache()
	{
		// HasCached is passed in and overwritten with the result, so this one static flag is
		// shared by every instance of the class.
		HasCached = MPrecacher.Precache(ClassName, HasCached);
	}

//---------------------------------------------------------
	static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ArrowTiny.reb", false);
	/// <summary>
	/// Together with BBoxMax this gives a 0.02-unit cube, set as the actor's collision box in the
	/// constructor.
	/// </summary>
	static MVector BBoxMin = new MVector(-0.01f, -0.01f, -0.01f);
	static MVector BBoxMax = new MVector(0.01f, 0.01f, 0.01f);

	/// <summary>
	/// When non-null, DeserializationComplete builds the effect with this texture instead of
	/// GlowTex, and ParticleTextureFileName stops loading files. Clone hands it on to copies.
	/// </summary>
	public MTexture StaticParticlesTexture;

	/// <summary>
	/// When true outside editor mode, DeserializationComplete leaves CanRefresh false, so the
	/// effect keeps its startup values until the first PreRender pushes the fields.
	/// </summary>
	private bool m_PrecachedParticleSystem = false;
	[Description("Wher this Particle System is for Precaching.")]
	public bool PrecachedParticleSystem
	{
		get { return m_PrecachedParticleSystem; }
		set { m_PrecachedParticleSystem = value; }
	}

	MBlendMode m_DestBlendMode = MBlendMode.One;
	[Description("Mode of destination blending used on the particles.")]
	public MBlendMode DestBlendMode
	{
		get { return m_DestBlendMode; }
		// Like the other RefreshSystem setters, this only stores the value while CanRefresh is
		// false; the stored field is sent at the next full refresh.
		set
		{
			m_DestBlendMode = value;
			RefreshSystem();
		}
	}

	/// <summary>
	/// This count goes to both SetParticleSystemProperties and SetPhysicsParticleSystemProperties.
	/// NumParticles calls only RefreshSystem, so the physics side gets a new count at the next
	/// RefreshPhysics.
	/// </summary>
	int m_NumUnits = 250;
	[Description("How many particles are used in the system.")]
	public int NumParticles
	{
		get { return m_NumUnits; }
		set
		{
			m_NumUnits = value;
			RefreshSystem();
		}
	}

	float m_SpawnInterval = 15;
	[Description("The interval in milliseconds between particle spawns.")]

	public float SpawnInterval
	{
		get { return m_SpawnInterval; }
		set
		{
			m_SpawnInterval = value;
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

	float m_ParticleDirVariance = 0.65f;
	[Description("The % of spherical spread of the particle emittance direction. 0 will shoot particles exactly in the rotation of the emitter, 1 will shoot them in all directions.")]
	public float ParticleDirVariance
	{
		get { return m_ParticleDirVariance; }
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
		get { return m_ParticleSpeed; }
		set
		{
			m_ParticleSpeed = value;
			RefreshSystem();
		}
	}

	float m_ParticleSpeedVariance = 0.8f;
	[Description("A random speed in meters added onto the base speed for each particle, from 0 to the specified value.")]
	public float ParticleSpeedVariance
	{
		get { return m_ParticleSpeedVariance; }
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
		get { return m_ParticleLifeTime; }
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
		get { return m_ParticleLifeTimeVariance; }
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
		get { return m_ParticleTimeFadeOut; }
		set
		{
			m_ParticleTimeFadeOut = value;
			RefreshSystem();
		}
	}

	float m_ParticleSize = 0.15f;
	[Description("The base size of each particle, in meters.")]
	public float ParticleSize
	{
		get { return m_ParticleSize; }
		set
		{
			m_ParticleSize = value;
			RefreshSystem();
		}
	}

	float m_ParticleSizeVariance = 0.08f;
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
	float m_AccelY = -8.0f;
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
		get { return m_PosVarX; }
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
		get { return m_PosVarY; }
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
		get { return m_PosVarZ; }
		set
		{
			m_PosVarZ = value;
			RefreshSystem();
		}
	}

	bool m_ParticlePhysicsFXOnly = false;
	[Description("Physics Particle Mass (kg)")]
	public bool ParticlePhysicsFXOnly
	{
		get { return m_ParticlePhysicsFXOnly; }
		set 
		{ 
			m_ParticlePhysicsFXOnly = value;
			// The physics setters call RefreshPhysics, which sends count, FX-only flag, mass,
			// radius, material index, shape group, actor group and force multiplier together in
			// one call.
			RefreshPhysics();
		}
	}

	float m_ParticlePhysicsMass = 0.05f;
	[Description("Physics Particle Mass (kg)")]
	public float ParticlePhysicsMass
	{
		get { return m_ParticlePhysicsMass; }
		set
		{
			m_ParticlePhysicsMass = value;
			RefreshPhysics();
		}
	}

	float m_ParticlePhysicsSphereRadius = 0.03f;
	[Description("Phyics Particle Sphere Diameter (m)")]
	public float ParticlePhysicsSphereRadius
	{
		get { return m_ParticlePhysicsSphereRadius; }
		set
		{
			m_ParticlePhysicsSphereRadius = value;
			RefreshPhysics();
		}
	}

	float m_ParticlePhysicsFriction = 0.65f;
	[Description("Physics Particle Friction")]
	public float ParticlePhysicsFriction
	{
		get { return m_ParticlePhysicsFriction; }
		set
		{
			m_ParticlePhysicsFriction = value;
			RefreshMaterial();
		}
	}

	float m_ParticlePhysicsRestitution = 0.77f;
	[Description("Physics Particle Restitution")]
	public float ParticlePhysicsRestitution
	{
		get { return m_ParticlePhysicsRestitution; }
		set
		{
			m_ParticlePhysicsRestitution = value;
			RefreshMaterial();
		}
	}

	int m_ActorGroup = 3;
	[Description("The NxActor Group of its Particles")]
	public int ParticlePhysicsActorGroup
	{
		get { return m_ActorGroup; }
		set 
		{ 
			m_ActorGroup = value;
			RefreshPhysics();
		}
	}

	/// <summary>
	/// Cast to int when sent in RefreshPhysics.
	/// </summary>
	ShapeGroups m_ShapeGroup = ShapeGroups.PHYSXPARTICLES;
	[Description("The NxActor Group of its Particles")]
	public ShapeGroups ParticlePhysicsShapeGroup
	{
		get { return m_ShapeGroup; }
		set 
		{ 
			m_ShapeGroup = value;
			RefreshPhysics();
		}
	}

	float m_PhysicsForceMultiplier = 1.0f;
	[Description("How much to multiply all game-applied forces by for this particle system.")]
	public float PhysicsForceMultiplier
	{
		get { return m_PhysicsForceMultiplier; }
		set 
		{ 
			m_PhysicsForceMultiplier = value;
			RefreshPhysics();
		}
	}

	/// <summary>
	/// m_Color is the packed value actually sent to the effect. The four ints are its cached
	/// components, and every color setter rebuilds m_Color from all four, so they stay in step. No
	/// range check is made on the ints.
	/// </summary>
	uint m_Color = MHelpers.ColorFromRGBA(255, 255, 255, 255);
	int m_ColorRed = 255;
	int m_ColorBlue = 255;
	int m_ColorGreen = 255;
	int m_ColorAlpha = 255;
	[Description("Color of the particles (multiplied by the texture).")]
	public System.Drawing.Color ParticleColor
	{
		// The getter reads the packed m_Color through Color.FromArgb rather than the cached
		// components.
		get { return Color.FromArgb((int)m_Color); }
		set 
		{
			m_ColorRed = value.R;
			m_ColorGreen = value.G;
			m_ColorBlue = value.B;
			m_ColorAlpha = value.A;
			m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
			RefreshSystem();
		}
	}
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

	string m_GlowTextureFileName = "lightring.dds";
	string m_LastGlowTextureFileName = "";
	[Description("The texture file used for the system's particles.")]
    [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public string ParticleTextureFileName
	{
		get { return m_GlowTextureFileName; }
		set 
		{
			// Keeps only the text after the last backslash: "textures\spark.dds" becomes
			// "spark.dds". With no backslash, LastIndexOf gives -1 and the whole name is kept. A
			// null value throws here.
			value = value.Substring(value.LastIndexOf("\\") + 1);

			m_GlowTextureFileName = value;
			// Loads only when no static texture is in use, the name differs from the last one
			// loaded, and it is non-empty. Setting the same name again does not reload.
			if (StaticParticlesTexture == null && m_GlowTextureFileName != m_LastGlowTextureFileName && m_GlowTextureFileName.Length > 0)
			{
				// GlowTex is null after DisposeResources, so it is recreated before loading.
				if (GlowTex == null)
				{
					GlowTex = new MTexture();
				}
				GlowTex.Load(m_GlowTextureFileName);
				m_LastGlowTextureFileName = m_GlowTextureFileName;
			}
		}
	}

	bool m_LitBySky = false;
	[Description("Whether the particle system's color is multiplied by the sky light color, useful for non-emissive outdoor particle systems.")]
	public bool LitBySky
	{
		get { return m_LitBySky; }
		set
		{
			// No refresh is needed: PreRender reads LitBySky and SkyLitAmount every frame.
			m_LitBySky = value;
		}
	}

	float m_SkyLitAmount = 0.6f;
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
		set
		{
			m_PreventIndoors = value;
			RefreshSystem();
		}
	}

	float m_YAxisConstraint = 0f;
	[Description("Amount to constrain particle along Y axis (so it doesn't always face you). 0-2")]
	public float YAxisConstraint
	{
		get { return m_YAxisConstraint; }
		set
		{
			m_YAxisConstraint = value;
			RefreshSystem();
		}
	}

	int m_SpawnTogetherAmount = 1;
	[Description("How many particles you want to spawn every SpawnMS interval.")]
	public int SpawnTogetherAmount
	{
		get { return m_SpawnTogetherAmount; }
		set
		{
			m_SpawnTogetherAmount = value;
			RefreshSystem();
		}
	}

	bool m_SortedSystem = false;
	[Description("Whether the rendering of this system is z-sorted back to front against other sorted-systems.")]
	public bool SortedSystem
	{
		get { return m_SortedSystem; }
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
		get { return m_FrustumCulling; }
		set
		{
			m_FrustumCulling = value;
			RefreshSystem();
		}
	}
	//---------------------------------------------------------

	MTexture GlowTex = new MTexture();
	/// <summary>
	/// Handle to the effect in MFXManager. It is null before DeserializationComplete and after
	/// DisposeResources, and the public spawning and force methods do nothing while it is null.
	/// </summary>
	protected FXSystemHash psHash;
	protected int MaterialIndex;
	/// <summary>
	/// Gate for RefreshSystem and RefreshPhysics; while false, property changes stay in the fields
	/// only.
	/// </summary>
	private bool CanRefresh;

	//---------------------------------------------------------
	//	Constructor
	//---------------------------------------------------------
	public Effect_PhysicsParticles(MWorld world)
		: base(world)
	{
		Precache();
		GhostObject = false;
		CollisionFlags = COLLISION_FLAGS.C_FLAG_SELF_COLLIDABLE;
		PhysicsFlags = PHYSICS_FLAGS.PHYSICS_PARTICLE_FLUID;
		SetCollisionBox(BBoxMin, BBoxMax);
		// Outside the game application, the actor gets its own instance of the shared arrow model.
		if (!MHelpers.IsGameApp())
		{
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);
		}
	}
	public override void PreRender(MCamera camera)
	{
		// For systems left gated by DeserializationComplete, the first render opens the gate and
		// pushes all current field values at once.
		if (!CanRefresh)
		{
			CanRefresh = true;
			RefreshPhysics();
			RefreshSystem();
			RefreshMaterial();
		}

		// Runs every frame, so moving, rotating or hiding the actor follows without a refresh.
		MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);

		if (m_LitBySky && MSkyController.HasSky(MyWorld))
		{
			MFloatColor skyColor = new MFloatColor(m_Color);
			MFloatColor ambientLight = MSkyController.GetAmbientLight().Diffuse;
			ambientLight.Clamp();
			// Mixes plain and ambient-tinted color by SkyLitAmount. With amount 0.6, a channel of
			// 1.0 and ambient 0.5, the result is 0.4 + 0.6 × 0.5 = 0.7.
			MFloatColor skyLitColor = (1.0f - m_SkyLitAmount) * skyColor + m_SkyLitAmount * (skyColor * ambientLight);
			skyLitColor.Clamp();


			// The alpha is put back from m_ColorAlpha, so sky lighting changes only the RGB
			// channels.
			MFXManager.SetParticleSystemColor(psHash, 
				MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(skyLitColor), m_ColorAlpha));
		}
	}

	/// <summary>
	/// Destroys the effect and nulls the handle first, so later calls to the spawning or force
	/// methods are skipped. The texture is released before the base cleanup.
	/// </summary>
	protected override void DisposeResources()
	{
		if (psHash != null)
		{
			MFXManager.DestroyEffect(psHash);
		}
		psHash = null;

		GlowTex.Dispose();
		GlowTex = null;

		base.DisposeResources();
	}


	//---------------------------------------------------------
	//	DeserializationComplete
	//---------------------------------------------------------
	public override void DeserializationComplete()
	{
		if (StaticParticlesTexture == null)
		{
			if (GlowTex == null)
			{
				GlowTex = new MTexture();
			}

			// Created with fixed startup values (blend One, 10 ms spawn, upward acceleration, and
			// so on) rather than the fields. The refresh calls below replace them only if
			// CanRefresh is already true.
			psHash = MFXManager.AddPhysicsParticleSystemHash(ParticlePhysicsFXOnly, ParticlePhysicsMass, ParticlePhysicsSphereRadius, this.MaterialIndex, MyWorld, GlowTex, MHelpers.FullBrightColor, MBlendMode.One,
			10.0f, 0, 0,
			Location, MHelpers.VectorRight, 
			MHelpers.VectorDown * (-6.0f), 0.6f, 0.65f, 0.15f, 1000, 300, 300, 0.15f, 0.05f);
			// The texture object is handed to the effect first and then loaded from the stored
			// file name.
			GlowTex.Load(m_GlowTextureFileName);
		}
		else
		{
			psHash = MFXManager.AddPhysicsParticleSystemHash(ParticlePhysicsFXOnly, ParticlePhysicsMass, ParticlePhysicsSphereRadius, this.MaterialIndex, MyWorld, StaticParticlesTexture, MHelpers.FullBrightColor, MBlendMode.One,
			10.0f, 0, 0,
			Location, MHelpers.VectorRight, 
			MHelpers.VectorDown * (-6.0f), 0.6f, 0.65f, 0.15f, 1000, 300, 300, 0.15f, 0.05f);
		}

		if (PrecachedParticleSystem == false || MHelpers.EditorMode == true)
		{
			CanRefresh = true;
		}

		// These are no-ops when CanRefresh stayed false; PreRender repeats them later.
		RefreshPhysics();
		RefreshSystem();
		RefreshMaterial();
	}

	//---------------------------------------------------------
	//	RefreshSystem
	//		Called to refresh the Particle System so its up to
	//		date on any change.
	//---------------------------------------------------------
	protected void RefreshSystem()
	{
		if (CanRefresh)
		{
			// Starts from the packed color and swaps in the same sky blend PreRender uses, so a
			// refresh does not briefly undo sky lighting.
			uint color = m_Color;
			if (m_LitBySky && MSkyController.HasSky(MyWorld))
			{
				MFloatColor skyColor = new MFloatColor(m_Color);
				MFloatColor ambientLight = MSkyController.GetAmbientLight().Diffuse;
				ambientLight.Clamp();
				MFloatColor skyLitColor = (1.0f - m_SkyLitAmount) * skyColor + m_SkyLitAmount * (skyColor * ambientLight);
				skyLitColor.Clamp();

				color = MHelpers.ColorSetAlpha(MHelpers.ColorFromFloatColor(skyLitColor), m_ColorAlpha);
			}

			MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation, IsHidden);
			MFXManager.SetParticleSystem_StartAllParticlesSpawned(psHash, m_StartAllSpawned);
			// Both physics update calls come before any property push, here and in RefreshPhysics;
			// new pushes should keep that order.
			MNxPhysics.EndNxUpdate();
			MNxPhysics.EndFxUpdate();

			// Sends every emission field at once, so changing any single RefreshSystem property
			// resends them all.
			MFXManager.SetParticleSystemProperties(psHash,
				color,
				m_DestBlendMode, m_SpawnInterval, m_NumUnits,
				Location, Rotation.GetDir(), new MVector(m_AccelX, m_AccelY, m_AccelZ),
				m_ParticleSpeed, m_ParticleDirVariance, m_ParticleSpeedVariance, m_ParticleLifeTime,
				m_ParticleLifeTimeVariance, m_ParticleTimeFadeOut, m_ParticleSize, m_ParticleSizeVariance,
				new MVector(m_PosVarX, m_PosVarY, m_PosVarZ), m_PreventIndoors, m_YAxisConstraint,
				m_SpawnTogetherAmount
				);

			MFXManager.SetEffectSorting(psHash, m_SortedSystem);
			MFXManager.SetEffectFrustumCulling(psHash, m_FrustumCulling);
		}
	}

	//---------------------------------------------------------
	//	RefreshMaterial
	//---------------------------------------------------------
	protected void RefreshMaterial()
	{
	}
	protected void RefreshPhysics()
	{
		if (CanRefresh)
		{
			MNxPhysics.EndNxUpdate();
			MNxPhysics.EndFxUpdate();
			// Reads the physics values through their properties, which return the same fields.
			MFXManager.SetPhysicsParticleSystemProperties(psHash, m_NumUnits, ParticlePhysicsFXOnly, ParticlePhysicsMass, ParticlePhysicsSphereRadius,
				this.MaterialIndex, (int)this.ParticlePhysicsShapeGroup, ParticlePhysicsActorGroup, PhysicsForceMultiplier);
		}
	}
	//---------------------------------------------------------
	//	Clone
	//---------------------------------------------------------
	public override void Clone(MActor dest)
	{
		// Throws InvalidCastException if dest is not this type.
		Effect_PhysicsParticles t = (Effect_PhysicsParticles)dest;


		t.StaticParticlesTexture = StaticParticlesTexture;
		// A source with no world passes its own GlowTex as the copy's static texture, so the copy
		// draws with it instead of loading its own.
		if (MyWorld == null)
			t.StaticParticlesTexture = GlowTex;

		// Each assignment runs the copy's setter, so the copy refreshes itself only if its
		// CanRefresh is already true.
		t.FrustumCulling = FrustumCulling;
		t.SortedSystem = SortedSystem;
		t.DestBlendMode = DestBlendMode;
		t.SpawnInterval = SpawnInterval;
		t.NumParticles = NumParticles;
		// Copies through the packed getter; the copy's setter then rebuilds its four components
		// from that color.
		t.ParticleColor = ParticleColor;
		t.AccelX = AccelX;
		t.AccelY = AccelY;
		t.AccelZ = AccelZ;
		t.ParticleSpeed = ParticleSpeed;
		t.ParticleSpeedVariance = ParticleSpeedVariance;
		t.ParticleDirVariance = ParticleDirVariance;
		t.ParticleLifeTime = ParticleLifeTime;
		t.ParticleLifeTimeVariance = ParticleLifeTimeVariance;
		t.ParticleTimeFadeOut = ParticleTimeFadeOut;
		t.ParticleSize = ParticleSize;
		t.ParticleSizeVariance = ParticleSizeVariance;
		// Set after StaticParticlesTexture, so a copy that received a static texture skips loading
		// the file.
		t.ParticleTextureFileName = ParticleTextureFileName;
		t.ParticlePhysicsFXOnly = ParticlePhysicsFXOnly;
		t.ParticlePhysicsMass = ParticlePhysicsMass;
		t.ParticlePhysicsSphereRadius = ParticlePhysicsSphereRadius;
		t.ParticlePhysicsFriction = ParticlePhysicsFriction;
		t.ParticlePhysicsRestitution = ParticlePhysicsRestitution;
		t.LitBySky = LitBySky;
		t.SkyLitAmount = SkyLitAmount;
		t.PosVarianceX = PosVarianceX;
		t.PosVarianceY = PosVarianceY;
		t.PosVarianceZ = PosVarianceZ;
		t.SpawnTogetherAmount = SpawnTogetherAmount;
		t.StartAllSpawned = StartAllSpawned;
		t.PreventIndoors = PreventIndoors;
		t.YAxisConstraint = YAxisConstraint;

		t.ParticlePhysicsShapeGroup = ParticlePhysicsShapeGroup;
		t.ParticlePhysicsActorGroup = ParticlePhysicsActorGroup;
		t.PhysicsForceMultiplier = PhysicsForceMultiplier;
	}


	// *** NON-STANDARD METHODS ***
	protected override void SetWorld(MWorld world)
	{
		// The base world is changed first, then the existing effect is moved to the same world.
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
			// Updates the transform before spawning starts, so the first new particles appear at
			// the actor's current place and direction.
			MFXManager.SetParticleSystemTransformationAndHidden(psHash, Location, Rotation.GetDir(), IsHidden);
			MFXManager.StartSpawningParticles(psHash);
		}
	}
	public void StopSpawningParticles()
	{
		if (psHash != null)
		{
			MFXManager.StopSpawningParticles(psHash);
		}
	}

	public void ApplyForceFrom(MVector forceOrigin, float fImpulseMagnitude, bool bPushAway, bool isImpulse)
	{
		if (psHash != null)
		{
			// Forwards the force origin, magnitude and push direction to MFXManager; nothing
			// happens when the effect is gone.
			MFXManager.ApplyForceToPhysicsParticleSystem(psHash, forceOrigin, fImpulseMagnitude, bPushAway, isImpulse);
		}
	}
}
