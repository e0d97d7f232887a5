/*
 * Two effect classes that, on construction, run their class's precache step and then hand one
 * effect to the FX manager: a blood particle burst at a point, or a randomly chosen blood decal on
 * a surface.
 */
using ScriptingSystem;
using CellFactor;

public class LargeBloodExplosion : FXSystem 
{
	public static string ClassName="LargeBloodExplosion";

	private static bool HasCached=false;
	private static MMaterial bloodParticle=MPrecacher.PrecacheMaterial(ClassName, "bloodParticle_Large.xml");
	/// <summary>
	/// Zero vector shared by every instance and passed as the burst's acceleration.
	/// </summary>
	private static MVector Acceleration=new MVector(0.0f, 0.0f, 0.0f);

	public static void Precache() 
	{	
		// The cached flag goes in and is replaced by the result, so each constructor can call this
		// every time.
		HasCached=MPrecacher.Precache(ClassName, HasCached);
	}

	public LargeBloodExplosion(MWorld world, MVector location):base(world, 0.0f) 
	{ 
		Precache();
		Location=location;
		MFXManager.AddParticleSystem(MyWorld, bloodParticle, MHelpers.ColorFromRGBA(95, 95, 95, 60), 0.0f, 2000, 2000, Location, MHelpers.NullVector, Acceleration, 5.0f, 2.0f, 0.25f, 300.0f, 200.0f, 190.0f, 0.38f, 0.2f, 515.0f, true);
	}
}

public class TinyBloodStain : FXSystem 
{
	public static string ClassName="TinyBloodStain";

	private static MTexture[] BloodTextures=new MTexture[]{MPrecacher.PrecacheTexture(ClassName, "blood1.xml"),
																													MPrecacher.PrecacheTexture(ClassName, "blood2.xml"),
																													MPrecacher.PrecacheTexture(ClassName, "blood3.xml")};

	private static bool HasCached=false;

	public static void Precache() 
	{	
		HasCached=MPrecacher.Precache(ClassName, HasCached);
	}

	public TinyBloodStain(MWorld world, MVector location, MVector normal):base(world, 0.0f) 
	{ 
		Precache();
		// Next(3) yields 0 to 2, matching the three textures, and the seventh argument falls
		// between 0.15 and just under 0.45.
		MFXManager.AddSurfaceDecal(MyWorld, BloodTextures[MHelpers.random.Next(3)], MHelpers.FullBrightColor, MBlendMode.AddAttenuate, location, normal, 0.15f+(float)MHelpers.random.NextDouble()*0.30f, 20.0f, 10.0f);
	}
}
