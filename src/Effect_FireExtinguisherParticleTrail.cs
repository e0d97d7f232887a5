/*
 * Sets up a faint white particle trail. After the base constructor has created psHash, this
 * constructor precaches the class's assets, and InitMembers binds a missile-trail material, a
 * corona billboard and particle settings to that trail system.
 */
using ScriptingSystem;

public class Effect_FireExtinguisherParticleTrail : Effect_ParticleTrail
{
    public static string ClassName = "Effect_FireExtinguisherParticleTrail";
    static bool HasCached = false;

    protected static MMaterial[] m_Materials = new MMaterial[]
	{
		MPrecacher.PrecacheMaterial(ClassName, "MissileTrail1.xml")
	};

	protected static MMaterial m_BillboardMaterial = MPrecacher.PrecacheMaterial(ClassName, "Corona.xml");

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }
    public Effect_FireExtinguisherParticleTrail(MWorld world)
        : base(world)
    {
        Precache();

        InitMembers();
    }

    protected override void InitMembers()
    {
        MVector pos = new MVector(0.0f, 0.1f, 0.0f );
        MVector acc = new MVector(0.0f, 0.0f, 0.0f );
        uint clr;
        uint clr2;

		// Both colours are white and differ only in alpha: 70 for the billboard and 80 for the
		// particles.
		clr  = MHelpers.ColorFromRGBA( 255, 255, 255, 70 );
        clr2 = MHelpers.ColorFromRGBA( 255, 255, 255, 80 );

        MFXManager.ParticleTrail_SetMaterials(psHash, m_Materials);
        SetBillboardMaterial(m_BillboardMaterial,
                              MBlendMode.BLENDMODE_ADDITIVE1,
							  0.34f,
							  0.10f,
							  0.10f,
							  clr );

        // Sixteen arguments select the overload that passes a particle fade-in of 0. Particles
        // start at size 0.2 with variance 0.04 and end at 0.05.
        SetProperties(    0.2f,
							0.1f,
							true,
							MBlendMode.BLENDMODE_ADDITIVE1,
							0.2f,
							0.04f,
							0.05f,
							pos,
							acc,
							0.35f,
							0.1f,
							0.8f,
							0.0f,
							0.5f,
							clr2,
							1.0f );

		ActivateAdvancedRenderParticleLinkRendering(true);
	}
}
