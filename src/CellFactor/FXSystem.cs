/*
 * Base class for visual effects. Construction registers the instance with FXManager, which then
 * drives its virtual Tick and render hooks and counts down its LifeTime. Subclasses override the
 * hooks, which do nothing here.
 */
using ScriptingSystem;

namespace CellFactor
{
public class FXSystem
{
	protected static float DefaultSpawnCameraRange = 200;
		
	public MWorld MyWorld;
	
	public MActor Parent;
	
	/// <summary>
	/// -1 means the effect never expires, and 0 means FXManager removes it. Any other value is
	/// counted down each tick.
	/// </summary>
	public float LifeTime = -1;

	MVector location = new MVector();
	MMatrix rotation = new MMatrix();
	MVector velocity = new MVector();

	public MVector Location
	{
		get
		{
			return location;
		}
		set
		{
			value.Copy( location );
		}		
	}

	public MMatrix Rotation
	{
		get
		{
			return rotation;
		}
		set
		{
			value.Copy( rotation );
		}
	}

	public MVector Velocity
	{
		get
		{
			return velocity;
		}
		set
		{
			value.Copy( velocity );
		}
	}

	public FXSystem(MWorld world, float lifeTime)
	{
		MyWorld = world;
		LifeTime = lifeTime;

		// A lifetime of 0 never registers and calls Destroy at once. Destroy is virtual, so a
		// subclass override runs before the subclass constructor body.
		if( LifeTime != 0 )
		{
			FXManager.Instance.FXSystems.Add( this );
		}
		else
		{
			Destroy();
		}
	}
	
	public FXSystem(MWorld world)
	{
		MyWorld = world;

		FXManager.Instance.FXSystems.Add( this );
	}

	public virtual void Destroy()
	{
	}

	~FXSystem()
	{
	}

	public virtual void Tick()
	{
	}
	
	public virtual void HDRRender(MCamera camera)
	{
	}
	
	public virtual void OnRender(MCamera camera)
	{
	}

	public virtual void PostRender(MCamera camera)
	{
	}

	public virtual void FinalRender(MCamera camera)
	{
	}
	
	// Useful for cascading particle effects
	protected bool IsWithinCameraRange(MVector location, float range)
	{
		// True when the point is closer to the camera than range and this is not a dedicated
		// server. With the camera at the origin, the point at (0,0,150) and range 200, the result
		// is true.
		return ( (MCameraHandler.GetCameraLocation() -location).Length() < range && MHelpers.IsDedicated() == false);
	}
}

}
