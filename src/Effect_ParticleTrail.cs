/*
 * Wraps one particle-trail system owned by MFXManager behind an actor. The constructor precaches
 * shared assets and obtains the system's handle psHash for the actor's world, and each public
 * method then forwards to MFXManager with that handle. Subclasses call their own InitMembers after
 * this constructor to bind materials or textures, a billboard and particle properties, and callers
 * then add nodes and breaks as the trail moves. DisposeResources destroys the system and clears
 * psHash, after which the guarded methods silently do nothing.
 */
using ScriptingSystem;

public class Effect_ParticleTrail : MActor
{
    public static string ClassName = "Effect_ParticleTrail";
    /// <summary>
    /// Per-class flag handed to MPrecacher.Precache, whose result is stored back. Each subclass
    /// declares its own copy, so each class keeps its own precache state.
    /// </summary>
    static bool HasCached = false;
    /// <summary>
    /// ClassName is declared above this array, so it is already assigned when the array is built,
    /// because static initializers run in textual order. Subclasses declare their own m_Materials,
    /// which hides this one inside their code.
    /// </summary>
    protected static MMaterial[] m_Materials = new MMaterial[]
	{
		MPrecacher.PrecacheMaterial(ClassName, "LightningTileB_01.xml"),
		MPrecacher.PrecacheMaterial(ClassName, "LightningTileB_02.xml"),
		MPrecacher.PrecacheMaterial(ClassName, "LightningTileB_03.xml")
	};
	protected static MMaterial m_BillboardMaterial = MPrecacher.PrecacheMaterial(ClassName, "corona.xml");
    /// <summary>
    /// Handle to the MFXManager trail system. It is set in the constructor and reset to null on
    /// disposal, and the null checks below rely on that.
    /// </summary>
    public FXSystemHash psHash;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }
    public Effect_ParticleTrail(MWorld world)
        : base(world)
    {
        // Subclass constructors call their own Precache as well, so constructing a subclass
        // precaches both classes' assets.
        Precache();

        // Registers the system against MyWorld. The subclass InitMembers calls that follow depend
        // on this handle already being set.
        psHash = MFXManager.ParticleTrail_AddSystemHash(MyWorld);
    }
    /// <summary>
    /// The base constructor never calls this; each subclass constructor calls its own override
    /// after base(world) has set psHash. This version binds three lightning tile materials, a blue
    /// billboard and white particles.
    /// </summary>
    protected virtual void InitMembers()
	{
		MVector pos = new MVector(0.0f, 0.1f, 0.0f);
        MVector acc = new MVector(0.0f, 0.0f, 0.0f);

        MFXManager.ParticleTrail_SetMaterials(psHash, m_Materials);
        SetBillboardMaterial(m_BillboardMaterial,
							  MBlendMode.BLENDMODE_ADDITIVE,
							  0.8f,
							  0.8f,
							  2.0f,
							  MHelpers.ColorFromRGBA(0, 0, 255, 196));

		// Sixteen arguments pick the overload that supplies a particle fade-in of 0.
		SetProperties(1.0f,
						0.04f,
						true,
						MBlendMode.BLENDMODE_ADDITIVE,
						0.3f,
						0.0f,
						0.3f,
						pos,
						acc,
						0.25f,
						0.0f,
						1.5f,
						0.0f,
						1.0f,
						MHelpers.ColorFromRGBA(255, 255, 255, 255),
						1.0f);

	}

    public void SetParticleColor(uint color)
    {
        MFXManager.ParticleTrail_SetParticleColor(psHash, color);
    }

	protected override void DisposeResources()
	{
        // Destroying and then nulling the handle makes a second disposal a no-op and turns every
        // guarded method into a no-op afterwards. Base cleanup runs last.
        if (psHash != null)
		{
            MFXManager.DestroyEffect(psHash);
            psHash = null;
		}
        base.DisposeResources();
    }

	/// <summary>
	/// Forwards the alive flag to the trail system, and is ignored once the system has been
	/// disposed.
	/// </summary>
	public void IsAlive(bool bAlive)
    {
        if (psHash != null)
        {
            MFXManager.ParticleTrail_IsAlive(psHash, bAlive);
        }
    }

	public void AddTexture(MTexture Texture)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_AddTexture(psHash, Texture);
		}
	}

    public void SetBillboardTexture(MTexture BillboardTexture, MBlendMode BillboardBlendMode, float fBillboardStartSize, float fBillboardEndSize, float fBillboardDistance, uint BillboardColor)
    {
        if (psHash != null)
        {
            MFXManager.ParticleTrail_SetBillboardTexture(psHash, BillboardTexture, BillboardBlendMode, fBillboardStartSize, fBillboardEndSize, fBillboardDistance, BillboardColor);
        }
    }
    
    public void AddMaterial(MMaterial Material)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_AddMaterial(psHash, Material);
		}
	}

	public void SetBillboardMaterial(MMaterial BillboardMaterial, MBlendMode BillboardBlendMode, float fBillboardStartSize, float fBillboardEndSize, float fBillboardDistance, uint BillboardColor)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_SetBillboardMaterial(psHash, BillboardMaterial, BillboardBlendMode, fBillboardStartSize, fBillboardEndSize, fBillboardDistance, BillboardColor);
		}
	}

	public void AddNode(MVector nodeLocation)
	{
        // Location is updated before the guard, so the actor follows the newest node even after
        // the trail system is gone. The other AddNode overloads do the same while adding a
        // per-node colour, a direction and speed, or both.
        Location = nodeLocation;

        if (psHash != null)
		{
            MFXManager.ParticleTrail_AddNode(psHash, nodeLocation);
		}
	}

    public void AddNode(MVector nodeLocation, uint particleColor)
    {
        Location = nodeLocation;

        if (psHash != null)
        {
            MFXManager.ParticleTrail_AddNode(psHash, nodeLocation, particleColor);
        }
    }

	public void AddNode(MVector nodeLocation, MVector nodeDirection, float fNodeSpeed)
	{
        Location = nodeLocation;

        if (psHash != null)
		{
            MFXManager.ParticleTrail_AddNode(psHash, nodeLocation, nodeDirection, fNodeSpeed);
		}
	}

	public void AddNode(MVector nodeLocation, MVector nodeDirection, float fNodeSpeed, uint particleColor)
	{
        Location = nodeLocation;

        if (psHash != null)
		{
            MFXManager.ParticleTrail_AddNode(psHash, nodeLocation, nodeDirection, fNodeSpeed, particleColor);
		}
	}

	public void AddBreak()
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_AddBreak(psHash);
		}
	}

	/// <summary>
	/// This shorter overload forwards the same values but fixes the particle fade-in at 0.0f, which
	/// sits between lifetime variance and fade-out in the MFXManager call.
	/// </summary>
	public void SetProperties(float fInitialParticleTrailTimeFadein, float fTextureAnimateDelay, bool bAnimateTextures, MBlendMode ParticleBlendMode, float fParticleStartSize, float fParticleStartSizeVariance, float fParticleEndSize, MVector ParticleDirection, MVector ParticleAcceleration, float fParticleSpeed, float fParticleSpeedVariance, float fParticleLifetime, float fParticleLifetimeVariance, float fParticleTimeFadeout, uint ParticleColor, float fParticleAlphaMultiplier)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_SetProperties(psHash, fInitialParticleTrailTimeFadein, fTextureAnimateDelay, bAnimateTextures, ParticleBlendMode, fParticleStartSize, fParticleStartSizeVariance, fParticleEndSize, ParticleDirection, ParticleAcceleration, fParticleSpeed, fParticleSpeedVariance, fParticleLifetime, fParticleLifetimeVariance, 0.0f, fParticleTimeFadeout, ParticleColor, fParticleAlphaMultiplier);
		}
	}

    /// <summary>
    /// Arguments are passed in the same order as the MFXManager signature. Most parameters are
    /// floats, so swapping two would still compile without any error.
    /// </summary>
    public void SetProperties( float fInitialParticleTrailTimeFadein,
                                        float fTextureAnimateDelay,
                                        bool bAnimateTextures,
                                        MBlendMode ParticleBlendMode,
                                        float fParticleStartSize,
                                        float fParticleStartSizeVariance,
                                        float fParticleEndSize,
                                        MVector ParticleDirection,
                                        MVector ParticleAcceleration,
                                        float fParticleSpeed,
                                        float fParticleSpeedVariance,
                                        float fParticleLifetime,
                                        float fParticleLifetimeVariance,
                                        float fParticleTimeFadeIn,
                                        float fParticleTimeFadeout,
                                        uint ParticleColor,
                                        float fParticleAlphaMultiplier)
    {
        if (psHash != null)
        {
            MFXManager.ParticleTrail_SetProperties(psHash, fInitialParticleTrailTimeFadein, fTextureAnimateDelay, bAnimateTextures, ParticleBlendMode, fParticleStartSize, fParticleStartSizeVariance, fParticleEndSize, ParticleDirection, ParticleAcceleration, fParticleSpeed, fParticleSpeedVariance, fParticleLifetime, fParticleLifetimeVariance, fParticleTimeFadeIn, fParticleTimeFadeout, ParticleColor, fParticleAlphaMultiplier);
        }
    }

	/// <summary>
	/// Variable billboard placement is switched on here and tuned separately through
	/// SetVariableBillboardPlacementParams with a minimum and maximum distance.
	/// </summary>
	public void ActivateVariableBillboardPlacement(bool bVariableBillboardPlacement)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_ActivateVariableBillboardPlacement(psHash, bVariableBillboardPlacement);
		}
	}

	public void SetVariableBillboardPlacementParams(float fVariableBillboardMinDistance, float fVariableBillboardMaxDistance)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_SetVariableBillboardPlacementParams(psHash, fVariableBillboardMinDistance, fVariableBillboardMaxDistance);
		}
	}

	public void ActivateBillboardRotation(bool bBillboardRotation)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_ActivateBillboardRotation(psHash, bBillboardRotation);
		}
	}

	public void SetBillboardRotationParams(float fBillboardRotationSpeed, float fBillboardRotationSpeedVariance)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_SetBillboardRotationParams(psHash, fBillboardRotationSpeed, fBillboardRotationSpeedVariance);
		}
	}

	/// <summary>
	/// The blood, fire extinguisher and helicopter rocket trails enable this in InitMembers, while
	/// the impact grenade and plutonium container trails do not.
	/// </summary>
	public void ActivateAdvancedRenderParticleLinkRendering(bool bAdvancedRenderParticleLinkRendering)
	{
        if (psHash != null)
		{
            MFXManager.ParticleTrail_ActivateAdvancedRenderParticleLinkRendering(psHash, bAdvancedRenderParticleLinkRendering);
		}
	}

}
