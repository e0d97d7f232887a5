/*
 * Sets up an opaque pink-magenta particle trail. The base constructor creates psHash, and then
 * this constructor precaches the class's assets and InitMembers binds a corona billboard, a
 * missile-trail material and particle settings, without enabling advanced link rendering.
 */
using ScriptingSystem;

public class Effect_PlutoniumContainerParticleTrail : Effect_ParticleTrail
{
    public static string ClassName = "Effect_PlutoniumContainerParticleTrail";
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
    public Effect_PlutoniumContainerParticleTrail(MWorld world)
        : base(world)
    {
        Precache();

        InitMembers();
    }

    protected override void InitMembers()
    {
        MVector pos = new MVector(0.0f, 0.1f, 0.0f);
        MVector acc = new MVector(0.0f, 0.0f, 0.0f);

        uint clr;
        uint clr2;

        // Both colours are fully opaque, and the particles differ from the billboard only in
        // green, 100 instead of 128.
        clr = MHelpers.ColorFromRGBA(255, 128, 255, 255);
        clr2 = MHelpers.ColorFromRGBA(255, 100, 255, 255);

        SetBillboardMaterial(m_BillboardMaterial,
                                  MBlendMode.BLENDMODE_ADDITIVE1,
                                  0.5f,
                                  0.5f,
                                  0.3f,
                                  clr);


        MFXManager.ParticleTrail_SetMaterials(psHash, m_Materials);
        // Particle speed, speed variance and acceleration are all zero here. Size stays at 0.4
        // over a lifetime of 0.9, with a 0.5 fade-out.
        SetProperties(0.3f,
						0.04f,
						true,
						MBlendMode.BLENDMODE_ADDITIVE1,
						0.4f,
						0.0f,
						0.4f,
						pos,
						acc,
						0.0f,
						0.0f,
						0.9f,
						0.0f,
						0.5f,
						clr2,
						1.0f);

    }
}
