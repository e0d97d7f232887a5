/*
 * Sets up a dark red particle trail on top of the generic trail actor. The base constructor
 * registers the trail system in psHash, and then this constructor precaches the class's assets and
 * calls InitMembers, which binds a tiled texture, a billboard and particle settings to that
 * system.
 */
using ScriptingSystem;

public class Effect_BloodParticleTrail : Effect_ParticleTrail
{
    public static string ClassName = "Effect_BloodParticleTrail";
    static bool HasCached = false;
    /// <summary>
    /// Static initializers run in textual order, so ClassName is already set when this array uses
    /// it. This trail binds textures rather than materials.
    /// </summary>
    protected static MTexture[] m_Textures = new MTexture[]
	{
		MPrecacher.PrecacheTexture(ClassName, "bloodtrail_tile.xml")
	};
	protected static MMaterial m_BillboardMaterial = MPrecacher.PrecacheMaterial(ClassName, "bloodParticle.xml");

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }
    public Effect_BloodParticleTrail(MWorld world)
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

        // Both colours share RGB (82, 8, 2). The billboard uses alpha 200 and the particles a
        // fainter 162.
        clr = MHelpers.ColorFromRGBA(82, 8, 2, 200);
        clr2 = MHelpers.ColorFromRGBA(82, 8, 2, 162);

        SetBillboardMaterial(m_BillboardMaterial,
                              MBlendMode.BLENDMODE_ADDITIVE1,
                              0.25f,
                              0.075f,
                              0.15f,
                              clr);
        MFXManager.ParticleTrail_SetTextures(psHash, m_Textures);

        // Seventeen arguments select the overload with an explicit particle fade-in, here 0.3
        // before a 0.4 fade-out. The final 0.75 alpha multiplier further dims clr2.
        SetProperties(0.0f,
                        0.1f,
                        true,
                        MBlendMode.BLENDMODE_ADDITIVE1,
                        0.23f,
                        0.0f,
                        0.1f,
                        pos,
                        acc,
                        0.0f,
                        0.1f,
                        0.75f,
                        0.0f,
                        0.3f,
                        0.4f,
                        clr2,
                        0.75f);

        ActivateAdvancedRenderParticleLinkRendering(true);
    }
}
