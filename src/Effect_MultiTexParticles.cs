/*
 * Wraps an engine multi-texture particle system in a world actor, and pushes the actor's editable
 * settings to the effect manager through the handle psHash. Setup is deferred: CanRefresh starts
 * false, so the property setters only store values. Setup runs when PreRender,
 * DeserializationComplete or a positive NumberOfTextures sets the flag; then LoadTextures loads
 * the numbered texture set, InitializeMultiTexSystem recreates the system, and RefreshSystem sends
 * every setting. Each frame PreRender pushes the position, direction and hidden state, and blends
 * the color with sky ambient light when that is enabled. Disposal either destroys the system and
 * its textures or, for static effects in the game app, hands the textures to a shared world list.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

using ScriptingSystem;
using CellFactor;

[Browsable(true)] 
public class Effect_MultiTexParticles : MActor
{
	public static string ClassName = "Effect_MultiTexParticles";

	private static bool HasCached = false;

	/// <summary>
	/// Loaded when the class is first used; the constructor instances it into MyModel only outside
	/// the game application.
	/// </summary>
	private static MModel StaticModel = MPrecacher.PrecacheModel( ClassName, "ArrowTiny.reb", false);

	public static void Precache()
	{
		// The current flag is passed in and the result stored back, so later calls see the
		// recorded state.
		HasCached = MPrecacher.Precache( ClassName, HasCached );
	}

	[Description("Mode of destination blending used on the particles.")]
	public MBlendMode DestBlendMode{ get { return m_DestBlendMode; } set { m_DestBlendMode = value; RefreshSystem(); } } 

	[Description("How many particles are used in the system.")]
	public int NumParticles{ get { return m_NumUnits; } set{ m_NumUnits = value; RefreshSystem(); } }

	[Description("The interval in milliseconds between particle spawns.")]
	public float SpawnInterval { get{ return m_SpawnInterval; } set{ m_SpawnInterval = value; RefreshSystem(); } }
	
	[Description("Whether all particles (up to max particles) will start as spawned.")]
	public bool StartAllSpawned { get{ return m_StartAllSpawned; } set{ m_StartAllSpawned = value; RefreshSystem(); } }

	[Description("The % of spherical spread of the particle emittance direction. 0 will shoot particles exactly in the rotation of the emitter, 1 will shoot them in all directions.")]
	public float ParticleDirVariance{ get{ return m_ParticleDirVariance; } set{ m_ParticleDirVariance = value; RefreshSystem(); } }

	[Description("The base speed of the particles in meters.")]
	public float ParticleSpeed { get{ return m_ParticleSpeed; } set{ m_ParticleSpeed = value; RefreshSystem(); } }

	[Description("A random speed in meters added onto the base speed for each particle, from 0 to the specified value.")]
	public float ParticleSpeedVariance { get{ return m_ParticleSpeedVariance; } set{ m_ParticleSpeedVariance = value; RefreshSystem(); } }

	[Description("The base lifetime in milliseconds of each particle.")]
	public float ParticleLifeTime { get{ return m_ParticleLifeTime; } set{ m_ParticleLifeTime = value; RefreshSystem(); } }

	[Description("A random amount of milliseconds added to the base lifetime for each particle, from 0 to the specified value.")]
	public float ParticleLifeTimeVariance { get{ return m_ParticleLifeTimeVariance; } set{ m_ParticleLifeTimeVariance = value; RefreshSystem(); } }

	[Description("The amount of milliseconds that a particle fades out for. Shouldn't be greater than the ParticleLifeTime (often is about 1/3rd the ParticleLifeTime).")]
	public float ParticleTimeFadeOut { get{ return m_ParticleTimeFadeOut; } set{ m_ParticleTimeFadeOut = value; RefreshSystem(); } }

	[Description("The base size of each particle, in meters.")]
	public float ParticleSize { get{ return m_ParticleSize; } set{ m_ParticleSize = value; RefreshSystem(); } }

	[Description("A random size in meters subtracted from the base ParticleSize for each particle, subtracted from 0 to the specified value (often is about 1/3rd of the ParticleSize).")]
	public float ParticleSizeVariance { get{ return m_ParticleSizeVariance; } set{ m_ParticleSizeVariance = value; RefreshSystem(); } }

	[Description("The X component of particle acceleration used after emittance (such as gravity).")]
	public float AccelX { get{ return m_AccelX; } set{ m_AccelX = value; RefreshSystem(); } }

	[Description("The Y component of particle acceleration used after emittance (such as gravity).")]
	public float AccelY { get{ return m_AccelY; } set{ m_AccelY = value; RefreshSystem(); } }

	[Description("The Z component of particle acceleration used after emittance (such as gravity).")]
	public float AccelZ { get{ return m_AccelZ; } set{ m_AccelZ = value; RefreshSystem(); } }

	[Description("Particle spawn variance along X")]
	public float PosVarianceX { get{ return m_PosVarX; } set{ m_PosVarX = value; RefreshSystem(); } }

	[Description("Particle spawn variance along Y")]
	public float PosVarianceY { get{ return m_PosVarY; } set{ m_PosVarY = value; RefreshSystem(); } }

	[Description("Particle spawn variance along Z")]
	public float PosVarianceZ { get{ return m_PosVarZ; } set{ m_PosVarZ = value; RefreshSystem(); } }

	protected MBlendMode m_DestBlendMode = MBlendMode.Additive;

	protected int m_NumUnits = 250;

	protected float m_SpawnInterval = 15;	

	protected bool m_StartAllSpawned = true;	

	protected float m_ParticleDirVariance = 0.65f;

	protected float m_ParticleSpeed = 6.3f;	

	protected float m_ParticleSpeedVariance = 0.8f;

	/// <summary>
	/// Integer division gives 1000 milliseconds.
	/// </summary>
	protected float m_ParticleLifeTime = 2000 / 2;

	protected float m_ParticleLifeTimeVariance = 300;

	protected float m_ParticleTimeFadeOut = 400;

	protected float m_ParticleSize = 0.15f;

	protected float m_ParticleSizeVariance = 0.08f;

	protected float m_AccelX;

	protected float m_AccelY = -8;

	protected float m_AccelZ;

	protected float m_PosVarX;

	protected float m_PosVarY;

	protected float m_PosVarZ;

	/// <summary>
	/// Packed color sent to the effect; every color setter repacks it from the four component
	/// fields so they stay in step.
	/// </summary>
	public uint m_Color = MHelpers.ColorFromRGBA( 255,255,255, 255 );
	protected int m_ColorRed = 255;
	[Description("Color of the particles (multiplied by the texture).")]
	public Color ParticleColor
	{
		get 
		{
			// Casts the packed value to int and reads it as ARGB.
			return Color.FromArgb( (int)m_Color );
		}
		set
		{
			// Splits the color into the component fields first, so a later single-component setter
			// repacks from matching values.
			m_ColorRed = value.R;
			m_ColorGreen = value.G;
			m_ColorBlue = value.B;
			m_ColorAlpha = value.A;
			m_Color = MHelpers.ColorFromRGBA( m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha );
			RefreshSystem();
		}
	} 
	protected int m_ColorBlue = 255;
	[Description("Color component.")]
	public int ColorRed
	{
		get 
		{
			return m_ColorRed;
		}
		set
		{
			m_ColorRed = value;
			// Each component setter repacks all four components, so changing one channel keeps the
			// other three.
			m_Color = MHelpers.ColorFromRGBA( m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha );
			RefreshSystem();
		}
	}
	protected int m_ColorGreen = 255;
	[Description("Color component.")]
	public int ColorBlue
	{
		get
		{
			return m_ColorBlue;
		}
		set
		{
			m_ColorBlue = value;
			m_Color = MHelpers.ColorFromRGBA( m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha );
			RefreshSystem();
		}
	}
	[Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
	public int ColorGreen
	{
		get
		{
			return m_ColorGreen;
		}
		set
		{
			m_ColorGreen = value;
			m_Color = MHelpers.ColorFromRGBA( m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha );
			RefreshSystem();
		}
	}

	protected int m_ColorAlpha = 255;
	[Description("Color component.")]
	public int ColorAlpha
	{
		get
		{
			return m_ColorAlpha;
		}
		set
		{
			m_ColorAlpha = value;
			m_Color = MHelpers.ColorFromRGBA( m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha );
			RefreshSystem();
		}
	}

	protected int m_NumberOfTextures = 4;
	[Description("The number of textures used in the system -- i.e. 3 for a set composed of 'fire0.dds', 'fire1.dds', 'fire2.dds'")]
	public int NumberOfTextures
	{
		get
		{
			return m_NumberOfTextures;
		}
		set
		{
			m_NumberOfTextures = value;
			// Zero or negative counts are stored but trigger nothing. A positive count also ends
			// the deferred setup, so setting it can create the system before the first frame.
			if ( m_NumberOfTextures > 0 )
			{
				CanRefresh = true;
				LoadTextures();
				RefreshSystem();
			}
		}
	}

	private string m_GlowTextureFileName = "flames";
	private string m_LastGlowTextureFileName = "";

	[Description("The base texture name used for the system's set of particles -- i.e. 'fire' for a 3-texture set composed of 'fire0.dds', 'fire1.dds', 'fire2.dds'")]
	public string ParticleTextureFileName  
	{
		get { return m_GlowTextureFileName; } 
		set 
		{	m_GlowTextureFileName = value; 
			// Skips empty names and reassignment of the last applied name. The name is recorded
			// even when LoadTextures returned early because CanRefresh was false; setting it again
			// then does nothing, but the first PreRender still loads it.
			if ( m_GlowTextureFileName != m_LastGlowTextureFileName &&
		         m_GlowTextureFileName.Length > 0 )
			{
				LoadTextures();
				RefreshSystem(); 
				m_LastGlowTextureFileName = m_GlowTextureFileName;
			}
		} 
	}

	protected bool m_LitBySky;
	[Description("Whether the particle system's color is multiplied by the sky light color, useful for non-emissive outdoor particle systems.")]
	public bool LitBySky { get{ return m_LitBySky; } set { m_LitBySky = value; } } // can't refresh right now

	protected float m_SkyLitAmount = 0.6f;
	[Description("Percentage of the particles color that is lit by the sky. This allows the particle to bias against the sky lighting during sky color extremes (such as dusk).")]
	public float SkyLitAmount { get{ return m_SkyLitAmount; } set { m_SkyLitAmount = value; } } // can't refresh right now


	protected bool m_PreventIndoors;
	[Description("Prevent individual particles from going indoors, such as for rain systems.")]
	public bool PreventIndoors { get { return m_PreventIndoors; } set { m_PreventIndoors = value; RefreshSystem(); } }

	protected float m_YAxisConstraint;
	[Description("Amount to constrain particle along Y axis (so it doesn't always face you). 0-2")]
	public float YAxisConstraint { get { return m_YAxisConstraint; } set { m_YAxisConstraint = value; RefreshSystem(); } }

	protected int m_SpawnTogetherAmount = 1;
	[Description("How many particles you want to spawn every SpawnMS interval.")]
	public int SpawnTogetherAmount { get { return m_SpawnTogetherAmount; } set { m_SpawnTogetherAmount = value; RefreshSystem(); } }

	protected bool m_SortedSystem;
	[Description("Whether the rendering of this system is z-sorted back to front against other sorted-systems.")]
	public bool SortedSystem { get{ return m_SortedSystem; } set { m_SortedSystem = value; RefreshSystem(); } }

	protected bool m_FrustumCulling = true;
	[Description("Whether this particle system is culled on the Frustum using a bbox sized to enclose the particles' physics. (may not be effective with a moving particle system)")]
	public bool FrustumCulling{ get{ return m_FrustumCulling; } set { m_FrustumCulling = value; RefreshSystem(); } }

	protected bool m_IsStaticEffect;
	[Description("Whether this Effect is Static (immobile).")]
	public bool IsStaticEffect { get { return m_IsStaticEffect; } set { m_IsStaticEffect = value; } }

	/// <summary>
	/// Textures for the current system, one per index; Clone may share this list with a copy, see
	/// DontReloadTextures.
	/// </summary>
	protected ArrayList EffectTextures = new ArrayList();

	public Effect_MultiTexParticles( MWorld world ) : base( world )
	{
		Precache();

		// Marks the actor as a ghost object in the base class.
		GhostObject = true;

		// Outside the game application the actor gets its own instance of the precached model.
		if ( !MHelpers.IsGameApp() )
		{
			MyModel = new MModel();
			StaticModel.CreateNewInstance( MyModel );
		}
	}

	protected virtual void InitializeMultiTexSystem()
	{
		// Destroys the previous system so a texture reload does not leave the old one alive.
		if ( psHash != null )
		{
			MFXManager.DestroyEffect( psHash );
		}

		// Creates the system with fixed initial arguments; the actor's own settings reach it only
		// through the RefreshSystem call that follows setup.
		psHash = MFXManager.AddMultiTextureParticleSystemHash( 
			MyWorld, EffectTextures, MHelpers.FullBrightColor, MBlendMode.Additive, 10, 0, 0, 
			Location, 
			MHelpers.VectorRight, MHelpers.VectorDown * -6, 0.6f, 0.65f, 0.15f, 1000, 300, 300, 0.15f, 0.05f );
	}

	public FXSystemHash psHash;
	/// <summary>
	/// False until deferred setup; it guards LoadTextures and RefreshSystem so no settings are sent
	/// before psHash exists.
	/// </summary>
	protected bool CanRefresh;
	/// <summary>
	/// Set on a clone that shares the source's texture list; such a clone neither disposes nor
	/// reloads those textures.
	/// </summary>
	private bool DontReloadTextures;

	private void LoadTextures()
	{
		if ( !CanRefresh )
			return;

		if ( !DontReloadTextures )
		{
			// Takes from the front until the list is empty, disposing each texture.
			while ( EffectTextures.Count > 0 )
			{
				MTexture tempTexture = (MTexture)EffectTextures[0];
				tempTexture.Dispose();
				EffectTextures.Remove( tempTexture );
			}

			// File names are base + index + ".dds": with the defaults "flames" and 4 this loads
			// flames0.dds through flames3.dds; a count of zero or less loads nothing.
			for (int x = 0; x < m_NumberOfTextures; x++)
			{
				MTexture TempTexture = new MTexture();
				TempTexture.Load( m_GlowTextureFileName + x + ".dds" );
				EffectTextures.Add( TempTexture );
			}
		}

		// Runs even when textures were kept, so the system is rebuilt around the current list.
		InitializeMultiTexSystem();
	}

	public override void PreRender( MCamera camera )
	{
		// The first frame completes setup if deserialization or NumberOfTextures has not already
		// done it.
		if ( !CanRefresh )
		{
			CanRefresh = true;
			LoadTextures();
			RefreshSystem();
		}

		// Sent every frame so the effect follows the actor's position, facing and visibility.
		MFXManager.SetParticleSystemTransformationAndHidden( psHash, 
			Location,
			Rotation.GetDir(),
			IsHidden );

		// only do sky color if we have a sky, otherwise we can't get sky ambient light
		if ( m_LitBySky && MSkyController.HasSky( MyWorld ) )
		{
			MFloatColor TempColor = new MFloatColor( m_Color );
			MFloatColor SkyColor = MSkyController.GetAmbientLight().Diffuse;
			SkyColor.Clamp();
			// Result = (1 - SkyLitAmount)·color + SkyLitAmount·color·sky. With the default 0.6, a
			// channel of 1.0 under a sky value of 0.5 gives 0.4 + 0.3 = 0.7. Alpha is then
			// replaced by m_ColorAlpha.
			MFloatColor fResult = (1.0f - m_SkyLitAmount) * TempColor + m_SkyLitAmount * (TempColor * SkyColor);
			fResult.Clamp();

			MFXManager.SetParticleSystemColor( psHash, 
				MHelpers.ColorSetAlpha( MHelpers.ColorFromFloatColor( fResult ), m_ColorAlpha ) );
		}

		// Static effects in the game app have LifeTime reset to 0 on every frame.
		if ( m_IsStaticEffect && MHelpers.IsGameApp() )
		{
			LifeTime = 0;
		}
	}

	protected override void DisposeResources()
	{
		// Non-static effects, and every effect outside the game app, destroy the system and
		// dispose the textures they own.
		if ( !m_IsStaticEffect || !MHelpers.IsGameApp() )
		{
			MFXManager.DestroyEffect( psHash );
			psHash = null;

			if ( !DontReloadTextures )
			{
				while ( EffectTextures.Count > 0 )
				{
					MTexture tempTexture = (MTexture)EffectTextures[0];
					tempTexture.Dispose();
					EffectTextures.Remove( tempTexture );
				}
			}
		}
		else
		{
			// Static effects in the game app keep their system and move their textures into
			// FXManager.Instance.WorldEffectTextures instead of disposing them.
			if ( !DontReloadTextures )
			{
				while ( EffectTextures.Count > 0 )
				{
					MTexture tempTexture = (MTexture)EffectTextures[0];
					FXManager.Instance.WorldEffectTextures.Add( tempTexture );
					EffectTextures.Remove( tempTexture );
				}
			}
		}
		
		base.DisposeResources();
	}

	public override void DeserializationComplete()
	{
		// Loaded property values are in place by now, so the deferred setup runs with them.
		CanRefresh = true;
		LoadTextures();
		RefreshSystem();
	}

	protected virtual void RefreshSystem()
	{
		if ( CanRefresh )
		{
			uint FinalColor = m_Color;
			// Same sky blend as in PreRender, so the color at setup matches the per-frame color.
			if ( m_LitBySky && MSkyController.HasSky( MyWorld ) )
			{
				MFloatColor TempColor = new MFloatColor( m_Color );
				MFloatColor SkyColor = MSkyController.GetAmbientLight().Diffuse;
				SkyColor.Clamp();
				MFloatColor fResult = (1.0f - m_SkyLitAmount) * TempColor + m_SkyLitAmount * (TempColor * SkyColor);
				fResult.Clamp();
				FinalColor = MHelpers.ColorSetAlpha( MHelpers.ColorFromFloatColor( fResult ), m_ColorAlpha );
			}

			MFXManager.SetParticleSystemTransformationAndHidden( psHash,
				Location, 
				Rotation,
				IsHidden );

			MFXManager.SetParticleSystem_StartAllParticlesSpawned( psHash, m_StartAllSpawned );

			// Sends every stored setting in one call; acceleration and spawn position variance are
			// packed into vectors.
			MFXManager.SetParticleSystemProperties( psHash,
				FinalColor,
				m_DestBlendMode,
				m_SpawnInterval, 
				m_NumUnits,
				Location,
				Rotation.GetDir(),
				new MVector( m_AccelX, m_AccelY, m_AccelZ ), 
				m_ParticleSpeed,
				m_ParticleDirVariance, 
				m_ParticleSpeedVariance, 
				m_ParticleLifeTime, 
				m_ParticleLifeTimeVariance,
				m_ParticleTimeFadeOut, 
				m_ParticleSize,
				m_ParticleSizeVariance,
				new MVector( m_PosVarX, m_PosVarY, m_PosVarZ ), 
				m_PreventIndoors, 
				m_YAxisConstraint,
				m_SpawnTogetherAmount );
			MFXManager.SetEffectSorting( psHash, m_SortedSystem );
			MFXManager.SetEffectFrustumCulling( psHash, m_FrustumCulling );
		}
	}

	public override void Clone(MActor dest)
	{
		// Copies through the public setters, so each assignment refreshes the destination if its
		// CanRefresh is already true. m_NumberOfTextures is written directly, which skips that
		// setter's reload.
		Effect_MultiTexParticles efx = (Effect_MultiTexParticles)dest;
		efx.FrustumCulling = this.FrustumCulling;
		efx.SortedSystem = this.SortedSystem;
		efx.DestBlendMode = this.DestBlendMode;
		efx.SpawnInterval = this.SpawnInterval;
		efx.NumParticles = this.NumParticles;
		efx.ParticleColor = this.ParticleColor;
		efx.AccelX = this.AccelX;
		efx.AccelY = this.AccelY;
		efx.AccelZ = this.AccelZ;
		efx.ParticleSpeed = this.ParticleSpeed;
		efx.ParticleSpeedVariance = this.ParticleSpeedVariance;
		efx.ParticleDirVariance = this.ParticleDirVariance;
		efx.ParticleLifeTime = this.ParticleLifeTime;
		efx.ParticleLifeTimeVariance = this.ParticleLifeTimeVariance;
		efx.ParticleTimeFadeOut = this.ParticleTimeFadeOut;
		efx.ParticleSize = this.ParticleSize;
		efx.ParticleSizeVariance = this.ParticleSizeVariance;
		efx.ParticleTextureFileName = this.ParticleTextureFileName;
		efx.LitBySky = this.LitBySky;
		efx.SkyLitAmount = this.SkyLitAmount;
		efx.PosVarianceX = this.PosVarianceX;
		efx.PosVarianceY = this.PosVarianceY;
		efx.PosVarianceZ = this.PosVarianceZ;
		efx.SpawnTogetherAmount = SpawnTogetherAmount;
		efx.IsStaticEffect = this.IsStaticEffect;
		efx.m_NumberOfTextures = this.m_NumberOfTextures;
		efx.PreventIndoors = this.PreventIndoors;
		efx.YAxisConstraint = this.YAxisConstraint;
		efx.StartAllSpawned = this.StartAllSpawned;
		// When the source has no world, the copy shares the same texture list and is marked not to
		// dispose or reload it.
		if ( MyWorld == null )
		{
			efx.EffectTextures = this.EffectTextures;
			efx.DontReloadTextures = true;
		}
	}

	protected override void SetWorld( MWorld world )
	{
		base.SetWorld( world );

		// Moves an existing system to the new world; before setup there is no system to move.
		if ( psHash != null )
			MFXManager.SetEffectWorld( psHash, world );
	}	

	public void StartSpawningParticles()
	{
		if ( psHash != null )
		{
			// The transform is updated first so new particles start from the current position and
			// direction.
			MFXManager.SetParticleSystemTransformationAndHidden( psHash, 
					Location,
					Rotation.GetDir(),
					IsHidden );

			MFXManager.StartSpawningParticles( psHash );
		}
	}

	public void StopSpawningParticles()
	{
		if ( psHash != null )
		{
			// Does nothing before setup, when psHash is still null.
			MFXManager.StopSpawningParticles( psHash );
		}
	}
}
