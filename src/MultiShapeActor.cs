/*
 * Combines several primitive shapes (box, sphere, capsule) into one physics rigid body and lets
 * the editor build and tune that compound shape. Outside the game app, a static constructor builds
 * one shared toolstrip and hooks the editor's X/Y/Z text boxes. Its static handlers act on
 * m_CurrentActor, the instance that Tick marks as selected. The shapes live in m_Shapes and
 * round-trip through ShapesData as '|'-separated text; the setter rebuilds the body. ReCreateActor
 * destroys and rebuilds the physics actor with the summed mass and a mass-weighted centre.
 * ReCreateShapes only swaps the shapes on an existing body, and Tick syncs pose between actor and
 * body and drives in-editor shape picking and gizmo editing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using ScriptingSystem;
using CellFactor;
using System.Text;

[Browsable(true), Localizable(true)]
public class MultiShapeActor : MActor, MultiShapeInterface
{
    /// <summary>
    /// List order matters: ShapesData writes the shapes in this order, and ray picking in Tick
    /// takes the first shape hit.
    /// </summary>
    private List<Shape> m_Shapes = new List<Shape>();
    
    /// <summary>
    /// This gizmo belongs to the instance and edits only the selected shape. While it is in use,
    /// Tick switches off the editor's global gizmo through the static MGizmo.EGizmo flags.
    /// </summary>
    public MGizmo m_Gizmo = new MGizmo();

    /// <summary>
    /// While the simulation is stopped, Tick records the current pose here each tick, and
    /// SimulationReset puts the actor back to it.
    /// </summary>
    protected MVector m_OriginalLocation = new MVector();
    protected MMatrix m_OriginalRotation = new MMatrix();

    /// <summary>
    /// Shared by every instance and built only outside the game app, so it stays null in the game;
    /// code that touches it sits behind IsGameApp checks.
    /// </summary>
    public static ToolStrip m_ToolBar;

    /// <summary>
    /// Lets Tick run the deselection cleanup once, on the first tick after selection ends.
    /// </summary>
    private bool m_WasSelected;

    /// <summary>
    /// The actor that the static toolbar and text-box handlers work on. ActorSelected sets it and
    /// ActorUnSelected clears it.
    /// </summary>
    public static MultiShapeActor m_CurrentActor;

    private GameInputHandle m_MouseDownHandle = new GameInputHandle("GUIClick");

    /// <summary>
    /// When true, a game app that is not the server skips all physics syncing in Tick.
    /// </summary>
    private bool m_ServerOnly = true;

    private bool m_gravity = true;

    /// <summary>
    /// Null until ReCreateActor succeeds. It is always destroyed and rebuilt as a whole, never
    /// patched in place.
    /// </summary>
    public MNxActor rigidBody;
    /// <summary>
    /// Holds the last centre-of-mass offset computed by ReCreateActor, in the actor's local space.
    /// </summary>
    public MVector m_CMass = new MVector();
    /// <summary>
    /// Reused each editor tick to give the gizmo the selected shape's location with an identity
    /// rotation.
    /// </summary>
    private MMatrix objectTransform = new MMatrix();
    /// <summary>
    /// The raw text last passed to the ShapesData setter. Clone reuses it while the source has not
    /// ticked yet.
    /// </summary>
    protected string m_LocalSpaceShapesData = "";

    public MultiShapeActor(MWorld world) : base(world)
    {
        m_Gizmo.UseArcBall = false;
        m_Gizmo.ObjectSize = 1.0f;

        PhysicsFlags = (PHYSICS_FLAGS)PHYSICS_FLAGS.SERVER_ONLY;
        CollisionFlags = (COLLISION_FLAGS)COLLISION_FLAGS.FULL_COLLISION;

        // Goes through the property below, which forwards to the inherited
        // AllowLightIncludeExclude.
        AllowInclusionExclusionLists = true;
    }

    #region Editor Stuff

    /// <summary>
    /// The shape being edited. Null means the actor as a whole is what the property grid shows.
    /// </summary>
    private Shape m_CurrentSelected;


    
    #endregion

    #region ToolStrip stuff
    /// <summary>
    /// Runs once per process. In the game app it builds nothing. Because the editor controls are
    /// shared, every handler is static and finds its target through m_CurrentActor.
    /// </summary>
    static MultiShapeActor()
    {
        if (!MHelpers.IsGameApp())
        {
            m_ToolBar = new ToolStrip();
            m_ToolBar.Dock = DockStyle.None;
            m_ToolBar.Location = new Point(363, 22);
            m_ToolBar.TabIndex = 9;

            ToolStripLabel lable = new ToolStripLabel("Shapes:");
            m_ToolBar.Items.Add(lable);

            ToolStripButton mBoxButton = new ToolStripButton("Box");
            mBoxButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mBoxButton.Click += new EventHandler(m_BoxButton_Click);
            m_ToolBar.Items.Add(mBoxButton);

            ToolStripButton mSphereButton = new ToolStripButton("Sphere");
            mSphereButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mSphereButton.Click += new EventHandler(m_SphereButton_Click);
            m_ToolBar.Items.Add(mSphereButton);

            ToolStripButton mCapsuleButton = new ToolStripButton("Capsule");
            mCapsuleButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mCapsuleButton.Click += new EventHandler(m_CapsuleButton_Click);
            m_ToolBar.Items.Add(mCapsuleButton);

            ToolStripSeparator seperator = new ToolStripSeparator();
            m_ToolBar.Items.Add(seperator);

            ToolStripButton mCloneShapeButton = new ToolStripButton("Clone");
            mCloneShapeButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mCloneShapeButton.Click += new EventHandler(m_Clone_Click);
            m_ToolBar.Items.Add(mCloneShapeButton);

            seperator = new ToolStripSeparator();
            m_ToolBar.Items.Add(seperator);

            ToolStripButton mRemoveShape = new ToolStripButton("Remove");
            mRemoveShape.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mRemoveShape.Click += new EventHandler(m_Remove_Click);
            m_ToolBar.Items.Add(mRemoveShape);

            MEditor.XTextBox.Enter += new EventHandler(TextBoxs_Enter);
            MEditor.YTextBox.Enter += new EventHandler(TextBoxs_Enter);
            MEditor.ZTextBox.Enter += new EventHandler(TextBoxs_Enter);

            MEditor.XTextBox.Leave += new EventHandler(TextBoxs_Leave);
            MEditor.YTextBox.Leave += new EventHandler(TextBoxs_Leave);
            MEditor.ZTextBox.Leave += new EventHandler(TextBoxs_Leave);
            // Refreshing on mouse movement keeps the text boxes in step with gizmo drags.
            MEditor.RenderPanel.MouseMove += new MouseEventHandler(RenderPanel_MouseMove);

            MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_ToolBar);
            // Stays hidden until ActorSelected shows it for a selected instance.
            m_ToolBar.Visible = false;
        }
    }

    private static void RenderPanel_MouseMove(object sender, MouseEventArgs e)
    {
        if (m_CurrentActor != null && m_CurrentActor.m_CurrentSelected != null)
        {
            UpdateTextBoxes();
        }    
    }

    /// <summary>
    /// The text boxes show degrees while shapes store radians; these convert between the two.
    /// </summary>
    private static float radToDeg = 57.295776f;
    private static float degToRad = 0.017453292f;

    /// <summary>
    /// In scaling mode the edited value is spread to other axes. A sphere gets the same value on
    /// all three axes. A capsule gets X and Z set equal unless Y was edited, so Y stays separate.
    /// The text is then applied in every mode.
    /// </summary>
    private static void TextBoxs_Leave(object sender, EventArgs e)
    {
        if ((m_CurrentActor != null) && (m_CurrentActor.m_CurrentSelected != null)
            && (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.SCALING))
        {
            Shape shape = m_CurrentActor.m_CurrentSelected;
            ToolStripTextBox current = (ToolStripTextBox)sender;
            if (shape is SphereShape)
            {
                MEditor.XTextBox.Text = MEditor.YTextBox.Text = MEditor.ZTextBox.Text = current.Text;
            }
            else if ((shape is CapsuleShape) && (current != MEditor.YTextBox))
            {
                MEditor.XTextBox.Text = MEditor.ZTextBox.Text = current.Text;
            }
        }

        UpdateTransform();
    }

    /// <summary>
    /// Parses the three boxes and writes them to the selected shape according to the gizmo mode:
    /// location directly, rotation after degree-to-radian conversion, and otherwise a scale vector.
    /// A parse failure is printed rather than thrown. In translation mode, axes parsed before the
    /// failure keep their new value: X "2" and Y "abc" leaves x at 2.
    /// </summary>
    private static void UpdateTransform()
    {
        try
        {
            if ((m_CurrentActor != null) && (m_CurrentActor.m_CurrentSelected != null))
            {
                Shape shape = m_CurrentActor.m_CurrentSelected;
                if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.TRANSLATION)
                {
                    shape.m_Location.x = Convert.ToSingle(MEditor.XTextBox.Text);
                    shape.m_Location.y = Convert.ToSingle(MEditor.YTextBox.Text);
                    shape.m_Location.z = Convert.ToSingle(MEditor.ZTextBox.Text);
                }
                else if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.ROTATION)
                {
                    shape.m_Rotation.SetRotationsFast(Convert.ToSingle(MEditor.XTextBox.Text) * degToRad, Convert.ToSingle(MEditor.YTextBox.Text) * degToRad, Convert.ToSingle(MEditor.ZTextBox.Text) * degToRad);
                }
                else
                {
                    MVector scale = new MVector();
                    scale.x = Convert.ToSingle(MEditor.XTextBox.Text);
                    scale.y = Convert.ToSingle(MEditor.YTextBox.Text);
                    scale.z = Convert.ToSingle(MEditor.ZTextBox.Text);
                    shape.UpdateScalling(scale);
                }
            }
        }
        catch (Exception exception)
        {
            MHelpers.Printf("Invalid Value: " + exception.Message);
        }
    }

    /// <summary>
    /// The inverse of UpdateTransform: writes the selected shape's location, rotation or scale into
    /// the boxes. A rotation of 1.5708 rad shows as about 90.
    /// </summary>
    private static void UpdateTextBoxes()
    {
        if ((m_CurrentActor != null) && (m_CurrentActor.m_CurrentSelected != null))
        {
            Shape shape = m_CurrentActor.m_CurrentSelected;
            if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.TRANSLATION)
            {
                MEditor.XTextBox.Text = shape.m_Location.x.ToString();
                MEditor.YTextBox.Text = shape.m_Location.y.ToString();
                MEditor.ZTextBox.Text = shape.m_Location.z.ToString();
            }
            else if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.ROTATION)
            {
                float x = 0f, y = 0f, z = 0f;
                shape.m_Rotation.GetRotationsFast(ref x, ref y, ref z);
                x *= radToDeg;
                y *= radToDeg;
                z *= radToDeg;
                MEditor.XTextBox.Text = x.ToString();
                MEditor.YTextBox.Text = y.ToString();
                MEditor.ZTextBox.Text = z.ToString();
            }
            else
            {
                MVector scaling = new MVector(shape.Scale);
                MEditor.XTextBox.Text = scaling.x.ToString();
                MEditor.YTextBox.Text = scaling.y.ToString();
                MEditor.ZTextBox.Text = scaling.z.ToString();
            }
        }
    }

    /// <summary>
    /// Refreshes the boxes on focus, so editing starts from the shape's current values.
    /// </summary>
    private static void TextBoxs_Enter(object sender, EventArgs e)
    {
        UpdateTextBoxes();

    }

    /// <summary>
    /// Remove and Clone act on the current actor's selected shape; with no current actor they do
    /// nothing.
    /// </summary>
    private static void m_Remove_Click(object sender, EventArgs e)
    {
        if (m_CurrentActor != null)
        {
            m_CurrentActor.RemoveShape();
        }
    }
    private static void m_Clone_Click(object sender, EventArgs e)
    {
        if (m_CurrentActor != null)
        {
            m_CurrentActor.CloneShape();
        }
    }
    /// <summary>
    /// Each shape button makes a shape owned by the current actor and passes it to AddShape, which
    /// places it and rebuilds the body.
    /// </summary>
    private static void m_CapsuleButton_Click(object sender, EventArgs e)
    {
        Shape shape = new CapsuleShape(m_CurrentActor);

        if (m_CurrentActor != null)
        {
            m_CurrentActor.AddShape(shape);
        }
    }

    private static void m_SphereButton_Click(object sender, EventArgs e)
    {
        Shape shape = new SphereShape(m_CurrentActor);

        if (m_CurrentActor != null)
        {
            m_CurrentActor.AddShape(shape);
        }
    }

    /// <summary>
    /// Hides the other actor types' toolbars, so only one actor-type toolbar shows at a time.
    /// </summary>
    private static void ActorSelected(MultiShapeActor actor)
    {
        ActorsSelector.m_ToolBar.Visible = false;
        RigidActor.m_ToolBar.Visible = false;
        m_ToolBar.Visible = true;
        m_CurrentActor = actor;
    }

    private static void ActorUnSelected()
    {
        m_ToolBar.Visible = false;
        m_CurrentActor = null;
    }

    private static void m_BoxButton_Click(object sender, EventArgs e)
    {
        Shape shape = new BoxShape(m_CurrentActor);
        
        if (m_CurrentActor != null)
        {
            m_CurrentActor.AddShape(shape);
        }
    }

    /// <summary>
    /// Builds a shape of the same type. A capsule copies height and radius, a sphere copies radius,
    /// and any other type becomes a BoxShape. Location, rotation and local and world bounds are
    /// then copied from the selected shape into the new one.
    /// </summary>
    public void CloneShape()
    {
        if (m_CurrentSelected == null)
        {
            return;
        }

        Shape shape = null;
        if (m_CurrentSelected is CapsuleShape)
        {
            shape = new CapsuleShape(this);
            ((CapsuleShape)shape).m_Height = ((CapsuleShape)m_CurrentSelected).m_Height;
            ((CapsuleShape)shape).m_Radius = ((CapsuleShape)m_CurrentSelected).m_Radius;
        }
        else if (m_CurrentSelected is SphereShape)
        {
            shape = new SphereShape(this);
            ((SphereShape)shape).m_Radius = ((SphereShape)m_CurrentSelected).m_Radius;
        }
        else
        {
            shape = new BoxShape(this);
        }

        m_CurrentSelected.m_Location.Copy(shape.m_Location);
        m_CurrentSelected.m_Rotation.Copy(shape.m_Rotation);
        
        m_CurrentSelected.m_BoxMax.Copy(shape.m_BoxMax);
        m_CurrentSelected.m_BoxMin.Copy(shape.m_BoxMin);
        
        m_CurrentSelected.m_WorldBoxMax.Copy(shape.m_WorldBoxMax);
        m_CurrentSelected.m_WorldBoxMin.Copy(shape.m_WorldBoxMin);

        // ReCreateShapes replaces shapes on the existing body and does not recompute mass; the
        // selected-actor branch of Tick refreshes mass each tick.
        m_Shapes.Add(shape);
        MGizmo.EGizmoRenderable = true;
        MGizmo.EGizmoUpdatable = true;
        ReCreateShapes();
    }

    #endregion
    
    [Browsable(false)]
    public string ShapesData
    {
        // Each entry is followed by "|" and a line end. That line end lands at the start of the
        // next entry, where the setter's Trim removes it. The text after the last "|" is only
        // whitespace, so the setter skips it.
        get
        {
            StringBuilder sb = new StringBuilder();
            foreach (Shape shape in m_Shapes)
            {
                shape.Serialize(this, sb);
                sb.AppendLine("|");
            }
            return sb.ToString();
        }
            
        // The setter replaces every shape. Entries are split on '|'. CR becomes a space, the text
        // is trimmed, and each line end becomes one space. The rest is split on single spaces. An
        // entry needs at least 3 tokens with the type name at index 1. Unknown types and shorter
        // entries are skipped. An empty value leaves no shapes, but the actor is still rebuilt.
        set
        {
            m_LocalSpaceShapesData = value;
            m_Shapes.Clear();

            string[] entries = value.Split('|');
            foreach (string entry in entries)
            {
                // The type test needs the type token at index 1, so tokens such as ["A",
                // "BoxShape", "1"] pass, while a blank entry splits to one empty token and is
                // skipped.
                string newEntry = entry.Replace('\r', ' ').Trim().Replace(" \n", "\n").Replace('\n', ' ');
                string[] data = newEntry.Split(' ');
                if (data.Length >= 3)
                {
                    Shape shape = null;
                    if (data[1] == "BoxShape")
                    {
                        shape = new BoxShape(this);
                    }
                    else if (data[1] == "SphereShape")
                    {
                        shape = new SphereShape(this);
                    }
                    else if (data[1] == "CapsuleShape")
                    {
                        shape = new CapsuleShape(this);
                    }
                    if (shape != null)
                    {
                        // DeSerialize receives the full token array, type name included.
                        shape.DeSerialize(this, data);
                        m_Shapes.Add(shape);
                    }
                }
            }
            // Always a full rebuild, so mass and centre of mass match the new shape list.
            ReCreateActor();
        }
    }

    [Description("Whether the lighting on this Actor acknowledges Lights' Inclusion/Exclusion lists.")]
    public bool AllowInclusionExclusionLists
    {
        get { return AllowLightIncludeExclude; }
        set { AllowLightIncludeExclude = value; }
    }

    public bool ServerOnly
    {
        get {  return m_ServerOnly; }
        set { m_ServerOnly = value; }
    }

    /// <summary>
    /// A value set before the body exists is kept in m_gravity, and ReCreateActor applies it once
    /// the body is created.
    /// </summary>
    public bool Gravity
    {
        get
        {
            return m_gravity;
        }
        set
        {
            m_gravity = value;
            if (rigidBody != null)
            {
                if (m_gravity)
                    rigidBody.ClearBodyFlag(MNxBodyFlag.DISABLE_GRAVITY);
                else
                    rigidBody.RaiseBodyFlag(MNxBodyFlag.DISABLE_GRAVITY);
            }

        }
    }

    private bool m_kinematic = false;
    /// <summary>
    /// Works like Gravity: stored first, then raised or cleared on the body whenever one exists.
    /// </summary>
    public bool Kinematic
    {
        get
        {
            return m_kinematic;
        }
        set
        {
            m_kinematic = value;
            if (rigidBody != null)
            {
                if (m_kinematic)
                    rigidBody.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
                else
                    rigidBody.ClearBodyFlag(MNxBodyFlag.KINEMATIC);
            }
        }
    }

    /// <summary>
    /// Places the new shape offset by (1,1,1) from the actor's location; an actor at (0,0,0) gets a
    /// shape at (1,1,1). A full rebuild follows so the new mass counts.
    /// </summary>
    public void AddShape(Shape shape)
    {
        m_Shapes.Add(shape);
        shape.m_Location = Location + new MVector(1, 1, 1);

        ReCreateActor();
    }

    /// <summary>
    /// Removes the shape only if it is listed, but always re-enables the global gizmo and
    /// re-creates the body shapes, null input included.
    /// </summary>
    public void RemoveShape(Shape shape)
    {
        if (shape != null && m_Shapes.Contains(shape))
        {
            m_Shapes.Remove(shape);
        }
        MGizmo.EGizmoRenderable = true;
        MGizmo.EGizmoUpdatable = true;
        ReCreateShapes();
    }

    /// <summary>
    /// Removes the selected shape and clears the selection.
    /// </summary>
    public void RemoveShape()
    {
        RemoveShape(m_CurrentSelected);
        m_CurrentSelected = null;
    }

    public override ScriptingSystem.MNxActor GetNxActor()
    {
        return rigidBody;
    }

    /// <summary>
    /// After the source has ticked, the live shapes are serialized. Before that, the text it was
    /// first given is reused as is.
    /// </summary>
    public override void Clone(MActor dest)
    {
        if (dest is MultiShapeActor)
        {
            MultiShapeActor multiDest = dest as MultiShapeActor;
            if (HasTicked)
            {
                multiDest.ShapesData = this.ShapesData.Replace('\r', ' ');
            }
            else
            {
                multiDest.ShapesData = this.m_LocalSpaceShapesData;
            }
            multiDest.ServerOnly = ServerOnly;
            multiDest.ReCreateShapes();
        }
    }

    /// <summary>
    /// Puts the actor back to the recorded pose and zeroes the body's linear and angular velocity.
    /// </summary>
    public override void SimulationReset()
    {
        m_OriginalLocation.Copy(Location);
        m_OriginalRotation.Copy(Rotation);
        if (rigidBody != null)
        {
            rigidBody.LinearVelocity = new MVector();
            rigidBody.AngularVelocity = new MVector();
        }
    }

    /// <summary>
    /// Mass is only computed during a rebuild, so updating it means a full rebuild.
    /// </summary>
    public void UpdateMass()
    {
        ReCreateActor();
    }

    /// <summary>
    /// With no body yet, this falls back to a full rebuild. Otherwise it releases every body shape,
    /// ignoring failures, and creates one per Shape. It stores each handle in shape.m_Shape and
    /// sets its global pose from the shape's Transformation.
    /// </summary>
    protected virtual void ReCreateShapes()
    {
        if (rigidBody == null)
        {
            ReCreateActor();
            return;
        }

        ArrayList shapes = rigidBody.GetShapes();

        foreach (MNxShape shape in shapes)
        {
            try
            {
                rigidBody.ReleaseShape(shape);
            }
            catch { }
        }

        MNxShapeDesc shapeDesc;
        foreach (Shape shape in m_Shapes)
        {
            shapeDesc = shape.GetShapeDesc();
            shape.m_Shape = rigidBody.CreateShape(shapeDesc);
            shape.m_Shape.GlobalPose = shape.Transformation;
        }
    }
    public virtual void ReCreateActor()
    {
        if (rigidBody != null)
        {
            MNxPhysics.DestroyNxActor(rigidBody);
            rigidBody = null;
        }

        MNxBodyDesc bodyDesc = new MNxBodyDesc();
        bodyDesc.AngularDamping = 0.05f;
        bodyDesc.LinearDamping = 0.0f;

        MNxActorDesc newActor = new MNxActorDesc();
        newActor.Body = bodyDesc;

        MVector localCMass = new MVector();
        int shapeCount = 0;

        // The actor's world matrix; its inverse maps shape positions into actor-local space.
        MMatrix world = new MMatrix();
        Rotation.Copy(world);
        Location.Copy(world.m3);

        MMatrix worldInv = world.Inverse();

        // Sets the inherited mass field to the sum of all ShapeMass values.
        mass = 0;
        foreach (Shape shape in m_Shapes)
        {
            mass += shape.ShapeMass;
        }

        MNxShapeDesc shapeDesc;
        foreach (Shape shape in m_Shapes)
        {
            shapeDesc = shape.GetShapeDesc();
            // The centre of mass is the mass-weighted average of local shape positions. Masses 1
            // and 3 at local x 0 and 4 give 0*0.25 + 4*0.75 = 3.
            localCMass += worldInv * shape.Transformation.m3 * (shape.ShapeMass / mass);
            shapeCount++;

            newActor.AddShapeDesc(shapeDesc);
        }


        bodyDesc.Mass = mass;
        bodyDesc.AngularDamping = 0.12f;
        bodyDesc.LinearDamping = 0.075f;
        newActor.GlobalPose = world;

        // If creation returns null, no body exists, and the next Tick tries again through its
        // missing-body branch.
        rigidBody = MNxPhysics.CreateNxActor(newActor, this);
        
        if (rigidBody != null)
        {
            rigidBody.CMassOffsetLocalPosition = localCMass;
            localCMass.Copy(m_CMass);
            // Swaps the shapes built from the descriptors for ones posed by each Shape's
            // Transformation, storing their handles. Gravity and Kinematic are then reapplied to
            // the new body through their setters.
            ReCreateShapes();
            rigidBody.UserObject = this;
            Gravity = m_gravity;
            Kinematic = m_kinematic;
        }
    }

    /// <summary>
    /// Location comes from row m3 and rotation from the rotation part of the matrix. Both are
    /// pushed to the body when one exists.
    /// </summary>
    public void SetTransform(MMatrix transform)
    {
        Location = transform.m3;
        Rotation = transform.GetRotationMatrix();
        if (rigidBody != null)
        {
            rigidBody.Position = Location;
            rigidBody.Orientation = Rotation;
        }
    }

    /// <summary>
    /// Set on the first Tick that has a world; Clone reads it to choose its data source.
    /// </summary>
    bool HasTicked = false;

    /// <summary>
    /// Order of work: base tick; a skip on non-server game clients for server-only actors; creating
    /// a missing body; syncing pose; then editor-only selection and gizmo work; and last, the
    /// per-shape updates.
    /// </summary>
    public override void Tick()
    {
        if (MyWorld == null)
        {
            return;
        }

        base.Tick();

        HasTicked = true;
        if (m_ServerOnly && !MyWorld.IsServer && MHelpers.IsGameApp())
        {
            return;
        }

        if (rigidBody == null)
        {
            // Records the current pose as the original before building the body.
            Location.Copy(m_OriginalLocation);
            Rotation.Copy(m_OriginalRotation);
            ReCreateActor();
        }

        // While stopped, the actor pose is recorded and the body is pinned to it. While running,
        // the body drives the actor. A selected actor drives the body instead, and its motion is
        // zeroed so dragging builds no velocity.
        if (MNxPhysics.SimulationStopped)
        {
            Location.Copy(m_OriginalLocation);
            Rotation.Copy(m_OriginalRotation);
            if (rigidBody != null)
            {
                rigidBody.Position = Location;
                rigidBody.Orientation = Rotation;
            }
        }
        else
        {
            if (rigidBody != null)
            {
                if (!IsSelected)
                {
                    Location = rigidBody.Position;
                    Rotation = rigidBody.Orientation;
                }
                else
                {
                    rigidBody.Position = Location;
                    rigidBody.Orientation = Rotation;
                    rigidBody.LinearVelocity = MHelpers.NullVector;
                    rigidBody.AngularMomentum = MHelpers.NullVector;
                }
            }
        }

        // In the game app the method ends here, so the per-shape Update loop at the end runs only
        // in the editor.
        if (MHelpers.IsGameApp())
        {
            return;
        }
        #region Editor Stuff

        // Turned back on each tick and turned off further down while a shape is selected.
        MEditor.TextInputEnabled = true;

        if (IsSelected)
        {
            // A hidden toolbar marks the first tick of selection. The actor becomes current and is
            // made unselectable, so editor clicks go to its shapes.
            if (!m_ToolBar.Visible)
            {
                ActorSelected(this);
                m_WasSelected = true;
                Selectable = false;
            }

            // Follows the editor's gizmo mode and refreshes the boxes when it changes.
            if (m_Gizmo.Mode != MGizmo.CurrentMode)
            {
                m_Gizmo.Mode = MGizmo.CurrentMode;
                UpdateTextBoxes();
            }


            int screenSpaceMouseX = 0, screenSpaceMouseY = 0;
            bool mouseDown = false;

            if (MEditor.MouseInBounds && MInput.ControlDown(m_MouseDownHandle.EngineHandleID))
            {
                mouseDown = true;
            }

            MHelpers.GetMousePosition(ref screenSpaceMouseX, ref screenSpaceMouseY);

            // Unprojecting the cursor at depths 0 and 1 gives the near and far ends of the picking
            // ray.
            MVector mouseStartPosition = MEditor.UnProject(new MVector(screenSpaceMouseX, screenSpaceMouseY, 0));
            MVector mouseEndPosition = MEditor.UnProject(new MVector(screenSpaceMouseX, screenSpaceMouseY, 1));


            if (m_CurrentSelected != null)
            {
                MHelpers.IdentityMatrix.Copy(objectTransform);
                m_CurrentSelected.m_Location.Copy(objectTransform.m3);
                m_Gizmo.OnUpdate(mouseDown, screenSpaceMouseX, screenSpaceMouseY, MEditor.GetEditorCamera(), objectTransform);
                // Scaling passes the gizmo's Rotation value to UpdateScalling; the other modes
                // pass location and rotation. The global gizmo is then disabled so only this one
                // reacts.
                if (m_Gizmo.Mode == MGizmoMode.SCALING)
                {
                    m_CurrentSelected.UpdateScalling(m_Gizmo.Rotation);
                }
                else
                {
                    m_CurrentSelected.UpdateTransform(m_Gizmo.Location, m_Gizmo.Rotation);
                }
                
                MGizmo.EGizmoUpdatable = false;
                MGizmo.EGizmoRenderable = false;
            }
            else
            {
                MGizmo.EGizmoUpdatable = true;
                MGizmo.EGizmoRenderable = true;
            }
            // The first shape in list order that the ray hits is the candidate, and a hit turns
            // off editor object selection.
            Shape selectedShape = null;
            foreach (Shape shape in m_Shapes)
            {
                if (shape.CheckRay(mouseStartPosition, mouseEndPosition))
                {
                    MEditor.SelectionEnabled = false;
                    selectedShape = shape;
                    break;
                }
            }

            if (mouseDown)
            {
                // A click selects the hit shape and shows it in the property grid when nothing is
                // selected, or when it differs from the current one while neither gizmo has focus.
                // A click on empty space, with this gizmo unfocused, clears the selection and
                // shows the actor.
                if (((m_CurrentSelected == null && selectedShape != null) || (selectedShape != m_CurrentSelected && !m_Gizmo.HasFocus)) && !MGizmo.EGizmoHasFocus)
                {
                    m_CurrentSelected = selectedShape;
                    MEditor.SelectionEnabled = false;
                    MEditor.GeneralPropertyGrid.SelectedObject = selectedShape;
                    MEditor.GeneralPropertyGrid.Refresh();
                }
                else if (selectedShape == null && (m_CurrentSelected == null || (m_CurrentSelected != null && !m_Gizmo.HasFocus)))
                {
                    m_CurrentSelected = null;
                    MEditor.SelectionEnabled = true;
                    MEditor.GeneralPropertyGrid.SelectedObject = this;
                    MEditor.GeneralPropertyGrid.Refresh();
                }
            }

            if (m_CurrentSelected != null)
            {
                MEditor.TextInputEnabled = false;
            }

            // Recomputes total mass and the mass-weighted centre every selected tick, with the
            // same formula as ReCreateActor. Shape edits thus reach the body without a rebuild.
            if (rigidBody != null)
            {
                MVector localCMass = new MVector();
                MMatrix worldInv = new MMatrix();
                Rotation.Copy(worldInv);
                Location.Copy(worldInv.m3);

                worldInv = worldInv.Inverse();

                float mass = 0;
                foreach (Shape shape in m_Shapes)
                {
                    mass += shape.ShapeMass;
                }

                int shapeCount = 0;
                foreach (Shape shape in m_Shapes)
                {
                    localCMass += worldInv * shape.Transformation.m3 * (shape.ShapeMass / mass);
                    shapeCount++;
                }

                rigidBody.UpdateMassFromShapes(0, mass);
                rigidBody.CMassOffsetLocalPosition = localCMass;
            }

        }
        else if (m_WasSelected)
        {
            ActorUnSelected();
            m_WasSelected = false;
            Selectable = true;
            MGizmo.EGizmoUpdatable = true;
            MGizmo.EGizmoRenderable = true;
            MEditor.SelectionEnabled = true;
            m_CurrentSelected = null;
        }
        #endregion

        foreach (Shape shape in m_Shapes)
        {
            shape.Update();
        }
    }

    /// <summary>
    /// Editor-only wireframe drawing batched between InitLine3D and EndLine3D. Shapes are grey when
    /// the actor is unselected, green for the selected shape and yellow for the rest. The shape
    /// gizmo is drawn last.
    /// </summary>
    public override void PostRender(MCamera camera)
    {
        if (MHelpers.IsGameApp() || !MEditor.DrawEditorGraphics || IsHidden)
        {
            return;
        }

        MCanvas.InitLine3D();
        foreach (Shape shape in m_Shapes)
        {
            if (!IsSelected)
            {
                shape.Render(ActorsSelector.greyColor);
            }
            else
            {
                if (shape == m_CurrentSelected)
                {
                    shape.Render(ActorsSelector.greenColor);
                }
                else
                {
                    shape.Render(ActorsSelector.yellowColor);
                }
            }
        }
        MCanvas.EndLine3D();

        if (m_CurrentSelected != null && IsSelected)
        {
            m_Gizmo.OnRender();
        }
    }
    
    /// <summary>
    /// Leaving the world (null) destroys the body and, in the editor, restores the global editor
    /// state before the base class detaches.
    /// </summary>
    protected override void SetWorld(MWorld world)
    {
        if (world == null)
        {
            if (rigidBody != null)
            {
                MNxPhysics.DestroyNxActor(rigidBody);
                rigidBody = null;
            }
            if (!MHelpers.IsGameApp())
            {
                MGizmo.EGizmoUpdatable = true;
                MGizmo.EGizmoRenderable = true;
                MEditor.SelectionEnabled = true;
                m_ToolBar.Visible = false;
                MEditor.TextInputEnabled = true;
            }
        }

        base.SetWorld(world);
    }

    /// <summary>
    /// Performs the same body teardown and editor-state restore before base disposal.
    /// </summary>
    protected override void DisposeResources()
    {
        if (rigidBody != null)
        {
            MNxPhysics.DestroyNxActor(rigidBody);
            rigidBody = null;
        }
        if (!MHelpers.IsGameApp())
        {
            MGizmo.EGizmoUpdatable = true;
            MGizmo.EGizmoRenderable = true;
            m_ToolBar.Visible = false;
        }

        base.DisposeResources();
    }

    /// <summary>
    /// Used to ensure that the actor is properly created upon deserialization.
    /// </summary>
    public override void DeserializationComplete()
    {
        // Rebuilds the transform from the deserialized Rotation and Location so the body, if one
        // exists, matches them.
        SetTransform(new MMatrix(Rotation, Location));
        base.DeserializationComplete();
    }
}
