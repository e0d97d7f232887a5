using System.ComponentModel;
using ScriptingSystem;
using CellFactor;

/// <summary>
/// A dynamic actor with an updatable model.
/// </summary>
[Localizable(true)]
[Browsable(true)]
public class RigidActorChangeable : RigidActor
{
    /// <summary>
    /// Creates an empty rigid actor
    /// </summary>
    /// <param name="world">World.</param>
    public RigidActorChangeable(MWorld world)
        : base(world)
    {
        // Set in the constructor so the base actor treats this model as replaceable from the
        // start.
        ChangeableActor = true;
    }

}

/// <summary>
/// A dynamic actor with an animated model
/// </summary>
[Browsable(true)]
public class RigidActorAnimated : RigidActor
{
	private bool m_AutoInitializeAnimation = true;


    /// <summary>
    /// This will automatically load a nullAnim so that you
    /// can programmatically set animation frames
    /// </summary>
    /// <value><c>true</c> if automatic animation is going to be initialized; otherwise, <c>false</c>.</value>
    public bool AutoInitializeAnimation
    {
        get { return m_AutoInitializeAnimation; }
        set { m_AutoInitializeAnimation = value; }
    }

    /// <summary>
    /// The cast throws if dest is not a RigidActorAnimated, so Clone must only be called with a
    /// matching destination type.
    /// </summary>
    public override void Clone(MActor dest)
    {
        ((RigidActorAnimated)dest).AutoInitializeAnimation = AutoInitializeAnimation;
        base.Clone(dest);
    }

    public RigidActorAnimated(MWorld world) : base (world)
    {
    }

    protected override void LoadMyModel(string modelFile)
    {
        base.LoadMyModel(modelFile);

        // The base load must run first so that MyModel exists before the animation is attached to
        // it.
        if (AutoInitializeAnimation)
        {
            MyModel.LoadAnimation("nullAnim", true);
        }
    }
}
