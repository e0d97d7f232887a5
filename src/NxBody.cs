/*
 * Abstract base for physics body wrappers whose members are all inert defaults. Getters return
 * newly constructed vectors or matrices, Gravity reports false, and setters and force, impulse and
 * tick methods do nothing. Subclasses override what they support.
 */
using ScriptingSystem;

public abstract class NxBody
{
    /// <summary>
    /// Set to 1 by the constructor; subclasses may scale impulses by it.
    /// </summary>
    protected float impulseCoeff;

    protected MActor Parent;

    public MActor MyParent
    {
        get { return Parent; }
    }

    public NxBody()
    {
        impulseCoeff = 1.0f;
    }

    public virtual MVector Location
    {
        set
        {
        }
        get
        {
            return new MVector();
        }
    }

    public virtual MMatrix Rotation
    {
        set
        {
        }
        get
        {
            return new MMatrix();
        }
    }

    public virtual MVector Velocity
    {
        set
        {
        }
        get
        {
            return new MVector();
        }
    }

    public virtual MVector AngularVelocity
    {
        set
        {
        }
        get
        {
            return new MVector();
        }
    }

    public virtual MVector AngularMomentum
    {
        set
        {
        }
        get
        {
            return new MVector();
        }
    }

    public virtual bool Gravity
    {
        set
        { }

        get
        { return false; }
    }

    /// <summary>
    /// Only drops the parent reference; overrides release the underlying body.
    /// </summary>
    public virtual void Destroy()
    {
        Parent = null;
    }

    public virtual void AddImpulseContactPoint(MVector impulse, MVector point)
    {
    }
    public virtual void AddImpulse(MVector impulse)
    {
    }
    public virtual void AddForce(MVector force)
    {
    }

    public virtual void Tick()
    {
    }
}
