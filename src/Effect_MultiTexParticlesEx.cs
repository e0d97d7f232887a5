/*
 * Extends the multi-texture particle actor with per-particle rotation speed, its variance and sign
 * option, and a per-second scale factor. It replaces system creation with the engine's Ex variant
 * and sends every setting, including the new ones, in a single
 * SetMultiTextureParticleSystemExProperties call. The deferred setup, texture loading, per-frame
 * updates and disposal of the base class are used unchanged.
 */
using System.ComponentModel;

using ScriptingSystem;

[Browsable(true)] 
public class Effect_MultiTexParticlesEx : Effect_MultiTexParticles
{
	private float m_ParticleRotationSpeed;
	[Description("The rotation speed of each particle, in radians")]
	public float ParticleRotationSpeed { get{ return m_ParticleRotationSpeed; } set{ m_ParticleRotationSpeed = value; RefreshSystem(); } }	

	private float m_ParticleRotationSpeedVariance;
	[Description("A random rotation speed variance added to the base particle rotation speed.")]
	public float ParticleRotationSpeedVariance { get{ return m_ParticleRotationSpeedVariance; } set{ m_ParticleRotationSpeedVariance = value; RefreshSystem(); } }	

	private float m_ParticleScale = 1;
	[Description("A scale multiplier, how much % to scale each particle per Second.")]
	public float ParticleScale { get{ return m_ParticleScale; } set{ m_ParticleScale = value; RefreshSystem(); } }	

	private bool m_ParticleRotationVarianceSigned;
	[Description("A random rotation speed variance added to the base particle rotation speed.")]
	public bool ParticleRotationVarianceSigned { get{ return m_ParticleRotationVarianceSigned; } set{ m_ParticleRotationVarianceSigned = value; RefreshSystem(); } }

	public Effect_MultiTexParticlesEx( MWorld world ) : base( world )
	{
	}

	/// <summary>
	/// Unlike the base, the rotation speed, scale and rotation variance are passed in at creation;
	/// the other arguments are fixed and later overwritten by RefreshSystem.
	/// </summary>
	protected override void InitializeMultiTexSystem()
	{
		if ( psHash != null )
		{
			MFXManager.DestroyEffect( psHash );
		}

		psHash = MFXManager.AddMultiTextureParticleSystemExHash( 
			MyWorld, EffectTextures, MHelpers.FullBrightColor, MBlendMode.Additive, 10, 0, 0, 
			Location, 
			m_ParticleRotationSpeed, m_ParticleScale,
			MHelpers.VectorRight, MHelpers.VectorDown * -6, 0.6f, 0.65f, 0.15f, m_ParticleRotationSpeedVariance, 
			1000, 300, 300, 0.15f, 0.05f );
	}

	/// <summary>
	/// Replaces the base refresh rather than extending it. The sky tint uses the same blend as the
	/// base, and the transform and visibility reach the system through PreRender.
	/// </summary>
	protected override void RefreshSystem()
	{
		if ( CanRefresh )
		{
			uint FinalColor = m_Color;
			if ( m_LitBySky && MSkyController.HasSky( MyWorld ) )
			{
				MFloatColor TempColor = new MFloatColor( m_Color );
				MFloatColor SkyColor = MSkyController.GetAmbientLight().Diffuse;
				SkyColor.Clamp();
				MFloatColor fResult = (1.0f - m_SkyLitAmount) * TempColor + m_SkyLitAmount * (TempColor * SkyColor);
				fResult.Clamp();
				FinalColor = MHelpers.ColorSetAlpha( MHelpers.ColorFromFloatColor( fResult ), m_ColorAlpha );
			}

			MFXManager.SetMultiTextureParticleSystemExProperties( psHash,
				FinalColor,
				m_DestBlendMode,
				m_SpawnInterval,
				m_NumUnits,
				Location,
				m_ParticleRotationSpeed, m_ParticleScale,
				Rotation.GetDir(),
				new MVector( m_AccelX, m_AccelY, m_AccelZ ),
				m_ParticleSpeed, m_ParticleDirVariance, m_ParticleSpeedVariance, m_ParticleRotationSpeedVariance, m_ParticleRotationVarianceSigned,
				m_ParticleLifeTime, m_ParticleLifeTimeVariance,
				m_ParticleTimeFadeOut,
				m_ParticleSize,
				m_ParticleSizeVariance, new MVector( m_PosVarX, m_PosVarY, m_PosVarZ ), m_PreventIndoors, m_YAxisConstraint, m_SpawnTogetherAmount );
			MFXManager.SetEffectSorting( psHash, m_SortedSystem );
			MFXManager.SetEffectFrustumCulling( psHash, m_FrustumCulling );
		}
	}

	/// <summary>
	/// Copies the base settings first, then the four rotation and scale properties through their
	/// setters.
	/// </summary>
	public override void Clone(MActor dest)
	{
		base.Clone( dest );
		Effect_MultiTexParticlesEx efx = (Effect_MultiTexParticlesEx)dest;
		efx.ParticleRotationVarianceSigned = this.ParticleRotationVarianceSigned;
		efx.ParticleRotationSpeed = this.ParticleRotationSpeed;
		efx.ParticleScale = this.ParticleScale;
		efx.ParticleRotationSpeedVariance = this.ParticleRotationSpeedVariance;
	}
}
