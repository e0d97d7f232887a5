/*
 * Base for rigid bodies that wrap a main physics actor and optionally a second actor in an Fx
 * scene, exposing the main actor's pose, velocities and forces as NxBody members. Subclasses
 * create the actors and then call InitBase. Tick keeps the actors in step with each other or with
 * the parent at jittered intervals. Dispose or Destroy releases both actors once.
 */
using System;
using ScriptingSystem;

public class NxRigidBody : NxBody, IDisposable
{
	/// <summary>
	/// Copied into m_UseCollisionCallback when each instance is constructed, so changing it affects
	/// only bodies built afterwards.
	/// </summary>
	public static bool  UseCollisionCallback = true;

	private const float FxUpdateInterval = 0.5f;
	private const float LocationSleepingThreshold = 0.15f;
	private const float RotationSleepingThreshold = 0.1f;

	public MNxActor  rigidBody = null;
	public MNxActor  rigidBodyFx = null;
	
	protected bool disposed = false;
	private  float LastFxUpdateTime = 0.0f;

	public bool m_UseCollisionCallback = NxRigidBody.UseCollisionCallback; 
	public bool ForceNoFxScene = true;

	private MVector LastParentLocationFxUpdate = new MVector();
	private MVector LastParentRotationFxUpdate = new MVector();
	
	public NxRigidBody()
	{
		rigidBody = null;
	}

	/// <summary>
	/// These members forward to rigidBody, which stays null until a subclass Create has run.
	/// </summary>
	public override MVector AngularMomentum
	{ 
		set
        {
            rigidBody.AngularMomentum = value;
        }
		get
		{
			return rigidBody.AngularMomentum;
		}
	}

	public override MVector Location
	{
		set
		{
			rigidBody.Position = value;
		}
		get
		{
			return rigidBody.Position;
		}
	}

	public override MVector AngularVelocity
	{
		set
		{
			rigidBody.AngularVelocity = value;
		}
		get
		{
			return rigidBody.AngularVelocity;
		}
	}
	
	public override MVector Velocity
	{
		set
		{
			rigidBody.LinearVelocity = value;
		}
		get
		{
			return rigidBody.LinearVelocity;
		}
	}
	
	public override MMatrix Rotation
	{
		set
		{
			rigidBody.Orientation = value;
		}
		get
		{
			return rigidBody.Orientation;
		}
	}
	
	public override void AddForce(MVector force)
	{
		rigidBody.AddForce(force, MNxForceMode.NF_Force);
	}
		
	public MVector GetPointVelocity(MVector PointIn)
	{
		return rigidBody.GetPointVelocity(PointIn);
	}

	protected virtual void ProcessShapeDesc(MNxShapeDesc shapeDesc)
	{
		// virtual impl
	}

	protected void InitBase()
	{
		// The flag must be set before Create, because InitBase runs at the end of it; only the
		// main actor is subscribed.
		if (m_UseCollisionCallback)
		{
			rigidBody.OnCollision += this.rigidBody_OnCollision; 
		}
	}

	public override void Tick()
	{
		// for server update fx body from rigid body (client do vice-versa)

		if (Parent.MyWorld.IsServer)
		{
			if(rigidBodyFx != null && rigidBody != null && (MHelpers.Seconds - LastFxUpdateTime) > FxUpdateInterval)
			{
				// The next update waits FxUpdateInterval plus a random 0 to 0.55 seconds. With
				// Seconds at 10 and a random value of 0.4, LastFxUpdateTime becomes 10.22, and the
				// next update comes once Seconds passes 10.72.
				LastFxUpdateTime = MHelpers.Seconds + 0.55f * (float) MHelpers.random.NextDouble();

				if(!IsParentSleeping())
				{
					rigidBodyFx.Transformation = rigidBody.Transformation;
				}
			}
		}
		else if((MHelpers.Seconds - LastFxUpdateTime) > FxUpdateInterval)
		{
			LastFxUpdateTime = MHelpers.Seconds + 0.55f * (float) MHelpers.random.NextDouble();

			if(rigidBodyFx != null)
			{
				if(!IsParentSleeping())
				{
					rigidBodyFx.Transformation = new MMatrix(Parent.Rotation, Parent.Location);
				}
			}
			else 
			if(rigidBody != null && !IsParentSleeping()) // we have simple rigidbody
			{
				rigidBody.Transformation = new MMatrix(Parent.Rotation, Parent.Location);
			}
		}
	}

	private bool IsParentSleeping()
	{
		bool ret = true;
		
		// Treats the parent as moving if it has travelled more than 0.15 or its direction has
		// changed by more than 0.1 since the saved baseline. For example, a move of 0.2 with no
		// turn returns false.
		if((Parent.Location - LastParentLocationFxUpdate).Length() > LocationSleepingThreshold)
		{
			ret = false;
		}
		
		MVector newDir = Parent.Rotation.GetDir();
		
		if((newDir - LastParentRotationFxUpdate).Length() > RotationSleepingThreshold)
		{
			ret = false;
		}

		if(!ret)
		{
			// parent is moving so save its last location after sleep position

			Parent.Location.Copy(LastParentLocationFxUpdate);
			newDir.Copy(LastParentRotationFxUpdate);
		}

		return ret;
	}
	
	public virtual void rigidBody_OnCollision(int pairIndex, MNxActor other, MVector normalForce)
	{
        MActor otherActor = null;
		
		// The other actor becomes the NxBody's MyParent or a directly stored MActor, and stays
		// null for any other user object.
		if(other != null && other.UserObject != null)
		{
			if(other.UserObject is NxBody)
			{
				otherActor = ((NxBody) other.UserObject).MyParent;
			}
			else if(other.UserObject is MActor)
			{
				otherActor = (MActor) other.UserObject;
			}
		}
		
        MCollisionInfo info = new MCollisionInfo();
		info.actualDistance = 0.0;
        info.normal = new MVector(normalForce);
        info.touched = otherActor;
        info.point  = new MVector(MHelpers.NullVector);

		if(Parent != null)
			Parent.RigidBodyContact(info);
	}
	
	public void AddTorque(MVector torque)
	{
		rigidBody.AddTorque(torque, MNxForceMode.NF_Force);
	}

	public override void AddImpulse(MVector impulse)
	{
		impulse *= impulseCoeff;

		rigidBody.AddForce(impulse, MNxForceMode.NF_Impulse);
	}
	
	public override void AddImpulseContactPoint(MVector impulse, MVector point)
	{
		// Impulses at a point are skipped while the main actor is kinematic; AddImpulse does no
		// such check.
		if (!rigidBody.ReadBodyFlag(MNxBodyFlag.NX_BF_Kinematic))  // do not apply force to kinematic ones
        {
			impulse *= impulseCoeff;

			rigidBody.AddForceAtPos(impulse, point, MNxForceMode.NF_Impulse);
		}
	}
	
	public void SetDampings(float linear, float angular)
	{
		rigidBody.LinearDamping = linear;
		rigidBody.AngularDamping = angular;
	}
	
	/// <summary>
	/// The finalizer passes false, so the physics actors are not destroyed on this path; only
	/// base.Destroy runs.
	/// </summary>
	~NxRigidBody()
	{
		Dispose(false);
		disposed = true;
	}
	
	public void Dispose()
	{   
        this.Dispose(true);
        this.disposed = true;

        GC.SuppressFinalize(this);
    }
    #region methods

	public override void Destroy()
	{
		this.Dispose();
	}

	protected virtual void DisposeResources()
	{
		// empty by default
	}

    /// <summary>
    /// The disposed flag turns every call after the first into a no-op. DisposeResources runs
    /// before the actors are destroyed, so overrides can still reach rigidBody and rigidBodyFx.
    /// </summary>
    private void Dispose(bool disposing)
    {
		if (!this.disposed)
        {
			if (disposing)
			{
				// Destroy references to RigidBody
				DisposeResources();
				
				if (rigidBody != null)
				{
					MNxPhysics.DestroyNxActor(rigidBody);

					rigidBody = null;
				}
				
				if (rigidBodyFx != null)
				{
					MNxPhysics.DestroyNxActor(rigidBodyFx);

					rigidBodyFx = null;
				}
			}

			base.Destroy();
		}
    }

    #endregion
}
