/*
 * Renders one fading, resizing smoke puff that rides a tiny physics box after a bullet impact. The
 * constructor records the particle's size, alpha and lift settings. The first Tick builds the box,
 * and later ticks read its position back. Each Tick interpolates alpha and size from the elapsed
 * fraction of the lifetime, pushes the box with a constant force, and ends the puff as soon as it
 * leaves the camera frustum. HDRRender draws the current state as an alpha-blended billboard.
 */
using ScriptingSystem;
using CellFactor;

public class BulletRichochet : FXSystem 
{
	public static string ClassName = "BulletRichochet";
	static bool HasCached = false;

	/// <summary>
	/// Ambient tint is opaque tan outdoors and dark grey at half alpha indoors; Tick replaces the
	/// alpha with the interpolated value.
	/// </summary>
	static uint OutsideColor = MHelpers.ColorFromRGBA(179, 154,130, 255);
	static uint InsideColor = MHelpers.ColorFromRGBA(38, 38, 38, 128);

	static MMaterial m_SmokeMaterial = MPrecacher.PrecacheMaterial(ClassName, "tinySmoke2.xml");

	static MBBox bullettestBox = new MBBox();
	static MVector BoxMin = new MVector(-0.2f,-0.2f,-0.2f);
	static MVector BoxMax = new MVector(0.2f,0.2f,0.2f);

	NxBox tokBody;
	static ushort MyMaterialIndex;

	public static void Precache()
	{
		if( !HasCached )
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
			MyMaterialIndex = MNxPhysics.CreateMaterialFx(0.1f, 0.1f);
		}
	}

	uint m_AmbientColor = 1;

	MMaterial m_Material;
	float m_fAngle;
	float m_fOriginalLifetime;

	/// <summary>
	/// Constant force applied each tick. The constructor always overwrites y with the gravity
	/// attraction argument, so the -8.9 default never reaches the body.
	/// </summary>
	MVector InvGravity = new MVector(0, -8.9f, 0);

	// Properties of particle
	float m_fPhysicsParticleSize;
	float m_fParticleSize;
	float m_fParticleStartSize;
    float m_fParticleEndSize;
    float m_fParticleStartAlpha;
	float m_fParticleEndAlpha;
	float m_fParticleRotationSpeed;
	float m_fParticleGravityAttraction;

	// Dynamic particle information
	uint	m_CurrentColor;
	float	m_fCurrentAlpha;
	float	m_fCurrentSize;
	float	m_fCurrentParticleRotationSpeed;

    MVector previousLocation = new MVector();

	public BulletRichochet(
		MWorld world, 
		bool IsInside,
		MVector location, 
		MVector velocity, 
		float fLifetime, 
		float fPhysicsParticleSize,
		float fParticleStartSize,
        float fParticleEndSize,
        float fParticleStartAlpha,
		float fParticleEndAlpha,
		float fParticleGravityAttraction ) : base( world )
	{
		Precache();

		if( IsInside ) m_AmbientColor  = InsideColor;
		else m_AmbientColor  = OutsideColor;

		m_fPhysicsParticleSize = fPhysicsParticleSize;
		m_fParticleStartSize = fParticleStartSize;
        m_fParticleEndSize = fParticleEndSize;
        m_fParticleStartAlpha = fParticleStartAlpha;
		m_fParticleEndAlpha = fParticleEndAlpha;
		m_fParticleGravityAttraction = fParticleGravityAttraction;
		InvGravity.y = m_fParticleGravityAttraction;

		LifeTime = fLifetime;
		m_fOriginalLifetime = fLifetime;

		m_Material = m_SmokeMaterial;
		Location = location;
		Velocity = velocity;

        if (GameCore.ReachedFXActorLimit())
            LifeTime = 0f;
    }

	private void InitPhysics()
	{
		tokBody = new NxBox();
        // The box is not attached to this actor, so Tick copies its location back by hand.
        tokBody.CreateFx(null, 
			new MVector (m_fPhysicsParticleSize, m_fPhysicsParticleSize, m_fPhysicsParticleSize ), 
			0.01f, 
			MyMaterialIndex, 7);

		tokBody.Location = Location;
		tokBody.Velocity = Velocity;
		tokBody.Rotation = Rotation;
		tokBody.SetDampings(3f, 0.4f);	// These two will adjust the speed of the shell
		// The body ignores world gravity; the force applied each Tick stands in for it.
		tokBody.rigidBody.RaiseBodyFlag( MNxBodyFlag.DisableGravity );
        tokBody.rigidBody.SleepLinearVelocity = GameCore.RigidBodyObjectSleepLinearVelocity;
        tokBody.rigidBody.SleepAngularVelocity = GameCore.RigidBodyObjectSleepAngularVelocity;
    }

	public override void Tick()
	{
		if( tokBody == null )
		{
			InitPhysics();
		}
		else
		{
			Location = tokBody.Location;
		}
		// The blend weight is the elapsed fraction 1 - LifeTime/original, so the original lifetime
		// must be nonzero. For example, start 1, end 0 and lifetime 2 with 0.5 left gives weight
		// 0.75, alpha 0.25 and a colour alpha of 63.
		m_fCurrentAlpha = m_fParticleStartAlpha + (m_fParticleEndAlpha - m_fParticleStartAlpha) * (1f - (LifeTime / m_fOriginalLifetime));
		m_CurrentColor = MHelpers.ColorSetAlpha(m_AmbientColor, (int)((m_fCurrentAlpha * 255.0f)));

		m_fCurrentSize = m_fParticleStartSize + (m_fParticleEndSize - m_fParticleStartSize) * (1f - (LifeTime / m_fOriginalLifetime));

		// This also runs on the first tick, right after InitPhysics has created the body.
		tokBody.AddForce(InvGravity);

		// A 0.4-unit cube around the puff is the visibility test volume. It is a static shared by
		// all instances and is refilled before each check.
		bullettestBox.Min.Set(Location + BoxMin);
		bullettestBox.Max.Set(Location + BoxMax);

		if( !MCameraHandler.GetCamera().IsInFrustum( bullettestBox ) )
		{
			LifeTime = 0f;
		}
	}

	public override void Destroy()
	{
		if( tokBody != null )
		{
			tokBody.Dispose();
			tokBody = null;
		}
		base.Destroy();
	}

	public override void HDRRender( MCamera camera )
	{
        MFXManager.QueueShadedBillBoard(camera, Location, m_fCurrentSize, m_CurrentColor, m_Material, 
            MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha);
    }
}
