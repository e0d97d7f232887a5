/*
 * Sets up a grey particle trail. The base constructor creates the trail system handle psHash, and
 * then this constructor precaches the class's assets and has InitMembers bind a missile-trail
 * material, a corona billboard and particle settings to it.
 */
using ScriptingSystem;

public class Effect_HeliRocketParticleTrail : Effect_ParticleTrail
{
    public static string ClassName = "Effect_HeliRocketParticleTrail";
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
    public Effect_HeliRocketParticleTrail(MWorld world)
        : base(world)
    {
        Precache();

        InitMembers();
    }

    protected override void InitMembers()
    {

        MVector pos = new MVector(0.0f, 0.1f, 0.0f);
        MVector acc = new MVector(0.0f, 0.0f, 0.0f);

        MFXManager.ParticleTrail_SetMaterials(psHash, m_Materials);
        // Billboard and particles share grey RGB (128, 128, 128). The billboard is nearly
        // transparent at alpha 32 while the particles use 200, and the billboard keeps a constant
        // size of 0.4.
        SetBillboardMaterial(m_BillboardMaterial,
                              MBlendMode.BLENDMODE_ADDITIVE1,
                              0.4f,
                              0.4f,
                              0.35f,
                              MHelpers.ColorFromRGBA(128, 128, 128, 32));

        // The initial trail fade-in of 3.5 is the longest among these trail effects. Particles
        // stay at size 0.5 over a lifetime of 0.8.
        SetProperties(3.5f,
                        0.1f,
                        true,
                        MBlendMode.BLENDMODE_ADDITIVE1,
                        0.5f,
                        0.0f,
                        0.5f,
                        pos,
                        acc,
                        0.25f,
                        0.0f,
                        0.8f,
                        0.0f,
                        0.6f,
                        MHelpers.ColorFromRGBA(128, 128, 128, 200),
                        1.0f);

        ActivateAdvancedRenderParticleLinkRendering(true);
    }
}
