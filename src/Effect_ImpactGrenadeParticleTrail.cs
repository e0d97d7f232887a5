/*
 * Sets up a pale orange particle trail. After the base constructor has created psHash, this
 * constructor precaches the class's assets, and InitMembers binds a missile-trail material, a
 * corona billboard and particle settings. Unlike several sibling trails, it never calls
 * ActivateAdvancedRenderParticleLinkRendering.
 */
using ScriptingSystem;

public class Effect_ImpactGrenadeParticleTrail : Effect_ParticleTrail
{
    public static string ClassName = "Effect_ImpactGrenadeParticleTrail";
    static bool HasCached = false;
	protected static MMaterial m_BillboardMaterial = MPrecacher.PrecacheMaterial(ClassName, "Corona.xml");
    protected static MMaterial[] m_Materials = new MMaterial[]
	{
		MPrecacher.PrecacheMaterial(ClassName, "MissileTrail1.xml")
	};

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }
    public Effect_ImpactGrenadeParticleTrail(MWorld world)
        : base(world)
    {
        Precache();

        InitMembers();
    }
    protected override void InitMembers()
	{
        // Despite its name, emptyVector holds (0, 0.1, 0) and is passed as the particle direction.
        // emptyVector2 is the zero acceleration.
        MVector emptyVector = new MVector(0.0f, 0.1f, 0.0f);
        MVector emptyVector2 = new MVector(0.0f, 0.0f, 0.0f);
        uint clr;
        uint clr2;

        // Both colours use the same RGB (244, 195, 150). The billboard alpha is 16 and the
        // particle alpha is 115.
        clr = MHelpers.ColorFromRGBA(244, 195, 150, 16);
        clr2 = MHelpers.ColorFromRGBA(244, 195, 150, 115);

        MFXManager.ParticleTrail_SetMaterials(psHash, m_Materials);
        SetBillboardMaterial(m_BillboardMaterial,
                              MBlendMode.BLENDMODE_ADDITIVE1,
                              0.2f,
                              0.16f,
                              0.2f,
                              clr);

		SetProperties(0.1f,
						0.3f,
						true,
						MBlendMode.BLENDMODE_ADDITIVE1,
						0.17f,
						0.0f,
						0.17f,
						emptyVector,
						emptyVector2,
						0.25f,
						0.0f,
						0.3f,
						0.0f,
						0.2f,
						clr2,
						1.0f);

	}
}
