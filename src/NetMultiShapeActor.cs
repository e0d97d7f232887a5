/*
 * Holds a networked rigid body built from several primitive shapes, plus the editor tools for
 * building it. In play, Tick mirrors the pose between the actor and its physics body, and
 * collisions lead through RigidBodyContact to impact effects, network messages and damage. In the
 * editor, a static toolbar, the shared X/Y/Z text boxes, a list view and the property grid all act
 * on the one actor held in m_CurrentActor. Each edit of the shape list ends in ReCreateActor or
 * ReCreateShapes, which rebuild the physics data from m_Shapes. ShapesData turns the shape list
 * into one text string and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using ScriptingSystem;
using CellFactor;
using static CellFactor.RigidActor;
using System.ComponentModel;

[System.ComponentModel.Browsable(true)]
[System.ComponentModel.Localizable(true)]
public class NetMultiShapeActor : NetRigidBody , MultiShapeInterface  
{
    /// <summary>
    /// Built once in the static constructor, and only outside the game app, so it is null in the
    /// game; every use of it sits behind an IsGameApp check.
    /// </summary>
    public static ToolStrip m_ToolBar;
    /// <summary>
    /// The actor whose shapes the static toolbar, text boxes and list handlers edit. ActorSelected
    /// sets it and ActorUnSelected clears it, so only one actor is edited at a time.
    /// </summary>
    public static NetMultiShapeActor m_CurrentActor;
    /// <summary>
    /// The editable shape list, and the one source from which all physics shapes, mass, centre of
    /// mass and ShapesData are built.
    /// </summary>
    List<Shape> m_Shapes = new List<Shape>();
    MGizmo      m_Gizmo  = new MGizmo();
    GameInputHandle m_MouseDownHandle = new GameInputHandle("GUIClick");
    bool        m_WasSelected = false;
    /// <summary>
    /// Re-entry guard for GeneralPropertyGrid_SelectedObjectsChanged: setting SelectedObject inside
    /// that handler raises the same event again.
    /// </summary>
    static bool fromSelect    = false;
    private bool m_ServerOnly = true;
    private bool m_gravity    = true;
    /// <summary>
    /// Copy of the centre-of-mass offset computed by ReCreateActor; the per-tick mass update in the
    /// editor doesn't refresh it.
    /// </summary>
    public MVector m_CMass    = new MVector();
    /// <summary>
    /// Physics actor owned by this object; ReCreateActor, DestroyRigidBody, SetWorld and
    /// DisposeResources create or release it. Null until the first rebuild.
    /// </summary>
    public MNxActor myRigidBody;
    /// <summary>
    /// The shape picked in the editor; the gizmo, text boxes, property grid and Remove/Clone act on
    /// it.
    /// </summary>
    private Shape m_CurrentSelected;
    protected int NumTicks;

    // Constructor
    public NetMultiShapeActor(MWorld world) : base(world) 
    {
        // The gizmo is placed each tick at the selected shape's location, with an identity
        // rotation.
        m_Gizmo.UseArcBall = false;
        m_Gizmo.ObjectSize = 1.0f;

        // Physics here is not set up by the base class; the body comes from ReCreateActor, which
        // Tick calls whenever myRigidBody is null.
        PhysicsFlags   = PHYSICS_FLAGS.DISABLE_FLAGS;
        CollisionFlags = COLLISION_FLAGS.HAMMER_FLAGS;
        AutoActivatePhysics = false;
    }
    public bool ServerOnly
    {
        get { return m_ServerOnly; }
        set { m_ServerOnly = value; }
    }
    /// <summary>
    /// The flag is kept even while no body exists; ReCreateActor re-applies it through this setter
    /// on each new body.
    /// </summary>
    public bool Gravity
    {
        get { return m_gravity; }
        set
        {
            m_gravity = value;
            if (myRigidBody != null)
            {
                if (m_gravity)
                {
                    myRigidBody.ClearBodyFlag(MNxBodyFlag.DISABLE_GRAVITY);
                }
                else
                {
                    myRigidBody.RaiseBodyFlag(MNxBodyFlag.DISABLE_GRAVITY);
                }
            }
        }
    }

    private bool m_kinematic = false;
    [System.ComponentModel.Description(".6 for medium friction")]
    public override float Friction
    {
        get { return m_Friction; }
        set { m_Friction = value; }
    }
    [System.ComponentModel.Description(".35 for medium bouncy")]
    public override float Restitution
    {
        get { return m_Restitution; }
        set { m_Restitution = value; }
    }
    /// <summary>
    /// Same pattern as Gravity: store the value, push it to a live body, and have ReCreateActor
    /// re-apply it after each rebuild.
    /// </summary>
    public bool Kinematic
    {
        get { return m_kinematic; }
        set
        {
            m_kinematic = value;
            if (myRigidBody != null)
            {
                if (m_kinematic)
                {
                    myRigidBody.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
                }
                else
                {
                    myRigidBody.ClearBodyFlag(MNxBodyFlag.KINEMATIC);
                }
            }
        }
    }

    /// <summary>
    /// The new shape is placed one unit off the actor on each axis. The whole actor is then
    /// rebuilt, so mass and centre of mass are recomputed at once.
    /// </summary>
    public void AddShape(Shape shape)
    {
        m_Shapes.Add(shape);
        shape.m_Location = Location + new MVector(1.0f, 1.0f, 1.0f);
        ReCreateActor();
    }

    /// <summary>
    /// A null shape, or one not in the list, leaves the list as it is, but the physics shapes and
    /// list view are still rebuilt and the shared gizmo flags are switched back on.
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
        PopulateList();
    }
    /// <summary>
    /// Removes the editor's current shape and clears the selection. With nothing selected this only
    /// runs the rebuild part of RemoveShape(null).
    /// </summary>
    public void RemoveShape()
    {
        RemoveShape(m_CurrentSelected);
        m_CurrentSelected = null;
    }

    /// <summary>
    /// Capsule and sphere sizes are copied field by field. Any other shape type is cloned as a
    /// plain BoxShape, so it carries only the box bounds and pose copied below.
    /// </summary>
    public void CloneShape()
    {
        if (m_CurrentSelected == null)
        {
            return;
        }

        Shape newShape = null;
        if (m_CurrentSelected is CapsuleShape)
        {
            newShape = new CapsuleShape(this);
            ((CapsuleShape)newShape).m_Height = ((CapsuleShape)m_CurrentSelected).m_Height;
            ((CapsuleShape)newShape).m_Radius = ((CapsuleShape)m_CurrentSelected).m_Radius;
        }
        else if (m_CurrentSelected is SphereShape)
        {
            newShape = new SphereShape(this);
            ((SphereShape)newShape).m_Radius = ((SphereShape)m_CurrentSelected).m_Radius;
        }
        else
        {
            newShape = new BoxShape(this);
        }

        // Copy writes from the source into its argument, so the clone gets the same pose and
        // bounds and sits exactly on the original. The selection stays on the original.
        m_CurrentSelected.m_Location.Copy(newShape.m_Location);
        m_CurrentSelected.m_Rotation.Copy(newShape.m_Rotation);
        m_CurrentSelected.m_BoxMax.Copy(newShape.m_BoxMax);
        m_CurrentSelected.m_BoxMin.Copy(newShape.m_BoxMin);
        m_CurrentSelected.m_WorldBoxMax.Copy(newShape.m_WorldBoxMax);
        m_CurrentSelected.m_WorldBoxMin.Copy(newShape.m_WorldBoxMin);

        m_Shapes.Add(newShape);
        MGizmo.EGizmoRenderable = true;
        MGizmo.EGizmoUpdatable = true;
        // Only the physics shapes are rebuilt here. Mass and centre of mass follow on the next
        // editor tick in which the actor is selected.
        ReCreateShapes();
        PopulateList();
    }

    /// <summary>
    /// Sum of the shape masses; ReCreateActor and Tick compute the same total into Mass.
    /// </summary>
    public float TotalMass
    {
        get
        {
            float mass = 0;
            foreach (Shape shape in m_Shapes)
            {
                mass += shape.ShapeMass;
            }
            return mass;
        }
    }

    public override MNxActor GetNxActor()
    {
        return myRigidBody;
    }

    /// <summary>
    /// Copies only the shape layout and ServerOnly flag into another NetMultiShapeActor; any other
    /// target type is ignored.
    /// </summary>
    public override void Clone(MActor dest)
    {
        if (dest is NetMultiShapeActor)
        {
            NetMultiShapeActor actor = dest as NetMultiShapeActor;

            // After the first tick the live shapes are serialized, with carriage returns turned
            // into spaces so the setter's space split doesn't leave '\r' inside tokens. Before
            // that, the string last given to ShapesData is passed on as it stands.
            if (HasTicked)
            {
                actor.ShapesData = ShapesData.Replace('\r', ' ');
            }
            else
            {
                actor.ShapesData = m_LocalSpaceShapesData;
            }
            actor.ServerOnly = ServerOnly;
            actor.ReCreateShapes();
        }
    }

    /// <summary>
    /// Pushes the loaded Location and Rotation into the body (when one exists) before base handling
    /// runs.
    /// </summary>
    public override void DeserializationComplete()
    {
        SetTransform(new MMatrix(Rotation, Location));
        base.DeserializationComplete();
    }

    /// <summary>
    /// Records the present pose as the one Tick snaps back to while the simulation is stopped, and
    /// zeroes the body's velocities.
    /// </summary>
    public override void SimulationReset()
    {
        m_OriginalLocation.Copy(Location);
        m_OriginalRotation.Copy(Rotation);
        if (myRigidBody != null)
        {
            myRigidBody.LinearVelocity = new MVector();
            myRigidBody.AngularVelocity = new MVector();
        }
    }

    /// <summary>
    /// Swaps the physics shapes in place and keeps the body. With no body yet it falls back to a
    /// full ReCreateActor. Mass and centre of mass are not touched here.
    /// </summary>
    protected virtual void ReCreateShapes()
    {
        if (myRigidBody == null)
        {
            ReCreateActor();
            return;
        }
       
        // Every current physics shape is released first, so the body ends up with exactly one
        // physics shape for each entry in m_Shapes.
        ArrayList shapes = myRigidBody.GetShapes();
        foreach (MNxShape minxshapes in shapes)
        {
            myRigidBody.ReleaseShape(minxshapes);
        }

        MNxShapeDesc desc;
        foreach (Shape shape in m_Shapes)
        {
            desc = shape.GetShapeDesc();
            desc.MaterialIndex = MaterialIndex;
            // Each Shape keeps its physics shape in m_Shape. Its global pose is set from the
            // shape's own world transformation.
            shape.m_Shape = myRigidBody.CreateShape(desc);
            shape.m_Shape.GlobalPose = shape.Transformation;
        }
    }

    public virtual void DestroyRigidBody()
    {
        if (myRigidBody != null)
        {
            MNxPhysics.DestroyNxActor(myRigidBody);
            myRigidBody = null;
        }
    }

    /// <summary>
    /// Rebuilds the editor list view from m_Shapes; the game app has no list. The selected row is
    /// found again by its Shape reference, so the selection survives the rebuild when that shape
    /// still exists.
    /// </summary>
    public void PopulateList()
    {
        if (MHelpers.IsGameApp())
        {
            return;
        }

        object Selected = null;
        if (m_ListControl.SelectedItems.Count > 0)
        {
            Selected = m_ListControl.SelectedItems[0].Tag;
        }

        m_ListControl.Clear();
        m_ListControl.Columns.Add("Shape No");
        m_ListControl.Columns.Add("Type");
        m_ListControl.Columns.Add("Mass");
        m_TabPage1.Text = "Shapes";
        int num = 0;
        foreach (Shape shape in m_Shapes)
        {
            // The first column is the shape's index in m_Shapes, counting from 0.
            ListViewItem item = new ListViewItem(num.ToString());
            item.SubItems.Add(shape.GetType().Name);
            item.SubItems.Add(shape.ShapeMass.ToString());
            item.Tag = shape;
            m_ListControl.Items.Add(item);
            num += 1;
        }

        foreach (ListViewItem item in m_ListControl.Items)
        {
            if (item.Tag == Selected)
            {
                item.Selected = true;
                break;
            }
        }
    }

    /// <summary>
    /// Throws away any existing body and builds a new one from the current pose and shapes. The
    /// body mass is the sum of the shape masses, and the centre of mass is their mass-weighted
    /// average position in actor-local space.
    /// </summary>
    public virtual void ReCreateActor()
    {
        DestroyRigidBody();

        MNxBodyDesc bodyDesc = new MNxBodyDesc();
        // These damping values are overwritten below before the descriptor is used; 0.12 and 0.075
        // are the values the body gets.
        bodyDesc.AngularDamping = 0.05f;
        bodyDesc.LinearDamping = 0.0f;
        
        MNxActorDesc actorDesc = new MNxActorDesc();
        actorDesc.Body = bodyDesc;

       MVector massVec     = new MVector();
       int totalMassFactor = 0;

       // World matrix of the actor, made of Rotation with Location as the translation row m3. Its
       // inverse maps shape positions into actor-local space.
       MMatrix oneofourmatrices = new MMatrix();

       Rotation.Copy(oneofourmatrices);
       Location.Copy(oneofourmatrices.m3);

       MMatrix negativematrix = oneofourmatrices.Inverse();

       // The total has to be known before the loop below, because each shape's weight is its mass
       // divided by the total.
       Mass = 0.0f;
       foreach (Shape s in m_Shapes)
       {
           Mass += s.ShapeMass;
       }

       foreach (Shape shape in m_Shapes)
       {
           MNxShapeDesc shapeDesc = shape.GetShapeDesc();
           shapeDesc.MaterialIndex = MaterialIndex;

           MMatrix compareMat = negativematrix;
        
           // Worked example: masses 1 and 3 at local x = 0 and x = 4 give weights 0.25 and 0.75,
           // so the centre of mass is at x = 0 × 0.25 + 4 × 0.75 = 3.
           massVec         += (compareMat * shape.Transformation.m3)*(shape.ShapeMass/Mass);
           totalMassFactor++;
           actorDesc.AddShapeDesc(shapeDesc);
       }

       bodyDesc.Mass = Mass;
       bodyDesc.AngularDamping = 0.12f;
       bodyDesc.LinearDamping = 0.075f;

       // The body is created at the actor's present pose. Shapes in the descriptor are later
       // replaced by ReCreateShapes.
       actorDesc.GlobalPose = oneofourmatrices;
        myRigidBody = MNxPhysics.CreateNxActor(actorDesc, this);
        if (myRigidBody != null)
        {
            // Mass is set again from the shapes with the same total. After that the centre of mass
            // is moved to the computed local offset.
            myRigidBody.UpdateMassFromShapes(0.0f, Mass);
            myRigidBody.CMassOffsetLocalPosition = massVec;
            massVec.Copy(m_CMass);
            // A new body needs its collision handler attached again. UserObject lets other bodies'
            // collision handlers find this actor from the physics actor.
            myRigidBody.OnCollision += new CollisionNotify(rigidBody_OnCollision);
            ReCreateShapes();
            myRigidBody.UserObject = this;
            // Going through the setters writes the stored gravity and kinematic flags onto the new
            // body.
            Gravity = m_gravity;
            Kinematic = m_kinematic;
        }
        PopulateList();
    }

    /// <summary>
    /// Takes the translation row m3 as Location and the rotation part as Rotation, then moves any
    /// live body to match.
    /// </summary>
    public void SetTransform(MMatrix transform)
    {
        Location = transform.m3;
        Rotation = transform.GetRotationMatrix();

        if (myRigidBody != null)
        {
            myRigidBody.Position = Location;
            myRigidBody.Orientation = Rotation;
        }
    }
    MMatrix objectTransform = new MMatrix();

    /// <summary>
    /// Last string given to the ShapesData setter; Clone uses it until the first tick.
    /// </summary>
    protected string m_LocalSpaceShapesData = "";


    /// <summary>
    /// Order matters: base tick first, then pose sync with physics, then the editor-only work, with
    /// the shape updates last.
    /// </summary>
    public override void Tick()
    {
        if (MyModel == null)
        {
            MyModel = GetMyModel();
        }
        // Handle the Actor down here....
        base.Tick();
        // A server-only actor on a game client stops after the base tick: it builds no body and
        // never syncs a pose.
        if (m_ServerOnly && MyWorld.IsServer == false && MHelpers.IsGameApp())
        {
            return;
        }
        
        // Missing body (first tick, or after an external destroy): restore the recorded pose and
        // build a new one.
        if (myRigidBody == null)
        {
            Location.Copy(m_OriginalLocation);
            Rotation.Copy(m_OriginalRotation);
            ReCreateActor();
        }

        // While the simulation is stopped, the actor and body are held at the pose recorded by
        // SimulationReset.
        if (MNxPhysics.SimulationStopped)
        {
            Location.Copy(m_OriginalLocation);
            Rotation.Copy(m_OriginalRotation);

            if (myRigidBody != null)
            {
                myRigidBody.Position = Location;
                myRigidBody.Orientation = Rotation;
            }
        }
        else
        {
            if (myRigidBody != null)
            {
                // Unselected actors follow the simulation. A selected actor drives the body
                // instead, with motion cleared each tick, so the body stays where the editor puts
                // it.
                if (IsSelected == false)
                {
                    Location = myRigidBody.Position;
                    Rotation = myRigidBody.Orientation;
                }
                else
                {
                    myRigidBody.Position = Location;
                    myRigidBody.Orientation = Rotation;

                    myRigidBody.LinearVelocity = MHelpers.NullVector;
                    myRigidBody.AngularMomentum = MHelpers.NullVector;
                }
            }

        }

        // NumTicks counts only game-app ticks.
        if (MHelpers.IsGameApp())
        {
            ++NumTicks;
        }


        if (MHelpers.IsGameApp())
        {
            return;
        }
        MEditor.TextInputEnabled = true;

        if (IsSelected == true)
        {
            // Runs once when the actor becomes selected, while the toolbar is still hidden. It
            // claims the static toolbar and m_CurrentActor, fills the list, and turns off editor
            // selection of the actor itself so clicks can pick shapes.
            if (m_ToolBar.Visible == false)
            {
                ActorSelected(this);
                m_WasSelected = true;
                PopulateList();
                Selectable = false;
            }

            if (m_Gizmo.Mode != MGizmo.CurrentMode)
            {
                m_Gizmo.Mode = MGizmo.CurrentMode;
                UpdateTextBoxes();
            }

            // The button counts as clicked only while the mouse is over the editor view and the
            // GUIClick input is held.
            int x = 0; int y = 0;
            bool catchMouse = false;
            if (MEditor.MouseInBounds == true)
            {
                if (MInput.ControlDown(m_MouseDownHandle.EngineHandleID) == true)
                {
                    catchMouse = true;
                }
            }

            MHelpers.GetMousePosition(ref x, ref y);
            // Unprojecting the mouse point at depth 0 and depth 1 gives the near and far ends of
            // the pick ray tested against each shape.
            MVector nearPlane = MEditor.UnProject(new MVector(x, y, 0.0f));
            MVector farPlane = MEditor.UnProject(new MVector(x, y, 1.0f));

            if (m_CurrentSelected != null)
            {
                MHelpers.IdentityMatrix.Copy(objectTransform);
                m_CurrentSelected.m_Location.Copy(objectTransform.m3);
                // In SCALE mode the gizmo's Rotation output is what gets passed to UpdateScalling;
                // in the other modes location and rotation go to UpdateTransform.
                m_Gizmo.OnUpdate(catchMouse, x, y, MEditor.GetEditorCamera(), objectTransform);
                if (m_Gizmo.Mode == MGizmoMode.SCALE)
                {
                    m_CurrentSelected.UpdateScalling(m_Gizmo.Rotation);
                }
                else
                {
                    m_CurrentSelected.UpdateTransform(m_Gizmo.Location, m_Gizmo.Rotation);
                }
                // The shared static gizmo flags stay off while a shape of this actor is selected,
                // and go back on when none is.
                MGizmo.EGizmoUpdatable = false;
                MGizmo.EGizmoRenderable = false;
            }
            else
            {
                MGizmo.EGizmoUpdatable = true;
                MGizmo.EGizmoRenderable = true;
            }

            Shape checkShape = null;
            // Picking stops at the first shape hit in list order, not the nearest one. Any hit
            // also disables editor actor selection.
            foreach (Shape s in m_Shapes)
            {
                if (s.CheckRay(nearPlane, farPlane) == true)
                {
                    MEditor.SelectionEnabled = false;
                    checkShape = s;
                    break;
                }
            }
           
            if (catchMouse == true)
            {
                // A hit shape becomes selected when nothing was selected, or when it is a
                // different shape and the gizmo isn't being dragged. Neither happens while the
                // shared gizmo has focus.
                if ((m_CurrentSelected == null && checkShape != null) || 
                    (checkShape != null &&
                    checkShape != m_CurrentSelected && m_Gizmo.HasFocus == false))
                {
                    if (MGizmo.EGizmoHasFocus == false)
                    {
                        MEditor.GeneralPropertyGrid.SelectedObject = checkShape;
                        MEditor.GeneralPropertyGrid.Refresh();
                        m_CurrentSelected = checkShape;
                        m_ListControl.SelectedItems.Clear();
                        foreach (ListViewItem item in m_ListControl.Items)
                        {
                            if (item.Tag == checkShape)
                            {
                                item.Selected = true;
                                break;
                            }
                        }
                        MEditor.SelectionEnabled = false;
                    }
                }
                else if (checkShape == null)
                {
                    // A click on empty space clears the shape selection unless the gizmo is in
                    // use. m_CurrentSelected is cleared before the grid is set to the actor, so
                    // the grid handler doesn't force the shape back.
                    if ((m_CurrentSelected == null) ||
                        (m_CurrentSelected != null && m_Gizmo.HasFocus == false))
                    {
                        m_CurrentSelected = null;
                        MEditor.SelectionEnabled = true;
                        MEditor.GeneralPropertyGrid.SelectedObject = this;
                        MEditor.GeneralPropertyGrid.Refresh();  
                        m_ListControl.SelectedItems.Clear();
                    }
                }

            }

            if (m_CurrentSelected != null)
            {
               MEditor.TextInputEnabled = false;
            }

            // Mass and centre of mass are recomputed each selected tick with the same weighted
            // average as ReCreateActor, so gizmo and text-box edits to shapes reach the body's
            // mass settings.
            if (myRigidBody != null)
            {
                MVector massVec = new MVector();
                MMatrix oneofourmatrices = new MMatrix();

                Rotation.Copy(oneofourmatrices);
                Location.Copy(oneofourmatrices.m3);

                int totalMassFactor = 0;

                MMatrix negativematrix = oneofourmatrices.Inverse();
                Mass = 0.0f;
                foreach (Shape s in m_Shapes)
                {
                    Mass += s.ShapeMass;
                }

                foreach (Shape shape in m_Shapes)
                {
                    MMatrix compareMat = negativematrix;
                    massVec += (compareMat * shape.Transformation.m3) * (shape.ShapeMass / Mass);
                    totalMassFactor++;
                }

                myRigidBody.UpdateMassFromShapes(0.0f, Mass);
                myRigidBody.CMassOffsetLocalPosition = massVec;
            }
        }
        else
        {
            // The first tick after deselection hands back the toolbar, m_CurrentActor, editor
            // selection and the gizmo flags, and drops the shape selection.
            if (m_WasSelected)
            {
                ActorUnSelected();
                m_WasSelected = false;
                Selectable = true;
                MGizmo.EGizmoUpdatable = true;
                MGizmo.EGizmoRenderable = true;
                MEditor.SelectionEnabled = true;
                m_CurrentSelected = null;
            }
        }

        foreach (Shape s in m_Shapes)
        {
            s.Update();
        }
    }

    public override void OnRender(MCamera camera)
    {
    }


    /// <summary>
    /// Shape outlines are drawn only in the editor when editor graphics are on and the actor isn't
    /// hidden. The selected shape is drawn green and the rest red.
    /// </summary>
    public override void PostRender(MCamera camera)
    {
        if (MHelpers.IsGameApp() || MEditor.DrawEditorGraphics == false || IsHidden)
        {
            return;
        }

        MCanvas.InitLine3D();
        foreach (Shape shape in m_Shapes)
        {
            if (shape == m_CurrentSelected)
            {
                shape.Render(ActorsSelector.greenColor);
            }
            else
            {
                shape.Render(ActorsSelector.redColor);
            }
        }
        MCanvas.EndLine3D();

        // The gizmo is drawn only for a selected shape of a selected actor.
        if (m_CurrentSelected != null && IsSelected == true)
        {
            m_Gizmo.OnRender();
        }
    }

    /// <summary>
    /// Leaving the world (world is null) frees the physics body. In the editor it also puts the
    /// shared editor state back and hides the toolbar.
    /// </summary>
    protected override void SetWorld(MWorld world)
    {
        if (world == null)
        {
            if (myRigidBody != null)
            {
                MNxPhysics.DestroyNxActor(myRigidBody);
                myRigidBody = null;
            }

            if (MHelpers.IsGameApp() == false)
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
    /// Same release of the body and shared editor state as SetWorld(null), without the selection
    /// and text-input flags.
    /// </summary>
    protected override void DisposeResources()
    {
        if (myRigidBody != null)
        {
            MNxPhysics.DestroyNxActor(myRigidBody);
            myRigidBody = null;
        }

        if ( MHelpers.IsGameApp() == false)
        {
            MGizmo.EGizmoUpdatable = true;
            MGizmo.EGizmoRenderable = true;
            m_ToolBar.Visible = false;
        }

        base.DisposeResources();
    }

    [System.ComponentModel.Browsable(false)]
    public string ShapesData
    {
        get
        {
            // Shapes write their current data, so the string reflects any edits made since it was
            // last set.
            StringBuilder builder = new StringBuilder();
            foreach (Shape shape in m_Shapes)
            {
                shape.Serialize(this, builder);
                builder.AppendLine("|");
            }
            return builder.ToString();
        }
        set
        {
            // Setting the property replaces every shape and rebuilds the actor once at the end.
            m_LocalSpaceShapesData = value;
            m_Shapes.Clear();
            string[] shapeParts = value.Split('|');
            foreach (string str in shapeParts)
            {
                // A " \n" pair is cut to "\n" before newlines become spaces, so a line ending in a
                // space doesn't yield an empty token.
                string[] strParts = str.Trim().Replace(" \n", "\n").Replace('\n', ' ').Split(' ');

                // Parts with fewer than three tokens, such as the empty text after the last '|',
                // are skipped.
                if (strParts.Length < 3)
                {
                    continue;
                }

                Shape newShape = null;

                if (strParts[1] == "BoxShape")
                {
                    newShape = new BoxShape(this);
                }
                else if (strParts[1] == "SphereShape")
                {
                    newShape = new SphereShape(this);
                }
                else if (strParts[1] == "CapsuleShape")
                {
                    newShape = new CapsuleShape(this);
                }   

                // Unknown type names are dropped without notice; the remaining shapes still load.
                if (newShape != null)
                {
                    newShape.DeSerialize(this, strParts);
                    m_Shapes.Add(newShape);
                }
            }

            ReCreateActor();
        }
    }

    /// <summary>
    /// While a shape is selected, any other object placed in the property grid is replaced with
    /// that shape. fromSelect stops the handler from acting on the change it makes itself.
    /// </summary>
    private static void GeneralPropertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
    {
        if (m_CurrentActor != null && m_CurrentActor.m_CurrentSelected != null && fromSelect == false)
        {
            fromSelect = true;
            MEditor.GeneralPropertyGrid.SelectedObject = m_CurrentActor.m_CurrentSelected;
            fromSelect = false;
        }
    }

    /// <summary>
    /// Picking a row in the list selects that row's shape, the same way a ray-pick click does in
    /// Tick.
    /// </summary>
    private static void m_ListControl_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        if (m_CurrentActor != null && m_ListControl.SelectedItems.Count > 0)
        {
            Shape s = m_ListControl.SelectedItems[0].Tag as Shape;
            if (s != null)
            {
                m_CurrentActor.m_CurrentSelected = s;
                MEditor.GeneralPropertyGrid.SelectedObject = s;
                MEditor.GeneralPropertyGrid.Refresh();
                MEditor.SelectionEnabled = false;
            }
        }
    }

    /// <summary>
    /// Enter commits the value the same way leaving the box does; the null event argument is not
    /// read.
    /// </summary>
    private static void TextBoxs_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            TextBoxs_Leave(sender, null);
        }
    }

    /// <summary>
    /// Keeps the text boxes in step with gizmo drags while the mouse moves over the view.
    /// </summary>
    private static void RenderPanel_MouseMove(object sender, MouseEventArgs e)
    {
        if (m_CurrentActor != null && m_CurrentActor.m_CurrentSelected != null)
        {
            UpdateTextBoxes();
        }
    }


    /// <summary>
    /// In SCALE mode a sphere copies the edited value into all three boxes, giving an even scale. A
    /// capsule copies an X or Z edit into both X and Z, while Y stays separate. Then all three
    /// boxes are applied.
    /// </summary>
    private static void TextBoxs_Leave(object sender, EventArgs e)
    {
        if (m_CurrentActor != null && m_CurrentActor.m_CurrentSelected != null && m_CurrentActor.m_Gizmo.Mode == MGizmoMode.SCALE)
        {
            Shape s = m_CurrentActor.m_CurrentSelected;
            ToolStripTextBox TextBox = (ToolStripTextBox)sender;

            if (s is SphereShape)
            {
                MEditor.XTextBox.Text = MEditor.YTextBox.Text = MEditor.ZTextBox.Text = TextBox.Text;
            }
            else if (s is CapsuleShape)
            {
                if (TextBox != MEditor.YTextBox)
                {
                    MEditor.XTextBox.Text = MEditor.ZTextBox.Text = TextBox.Text;
                }
            }
        }
        UpdateTransform();
    }

    /// <summary>
    /// Degree/radian factors; the text boxes show angles in degrees while shape rotations use
    /// radians.
    /// </summary>
    static float radToDeg = 57.2957765f;
    static float degToRad = 0.0174532924f;

    /// <summary>
    /// Parses the three boxes by gizmo mode. In ROTATE mode, 90 typed in a box becomes 90 ×
    /// 0.0174532924 ≈ 1.5708 radians.
    /// </summary>
    private static void UpdateTransform()
    {
        try
        {
            if (m_CurrentActor != null && m_CurrentActor.m_CurrentSelected != null)
            {
                Shape s = m_CurrentActor.m_CurrentSelected;
                if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.MOVE)
                {
                    // A value that can't be parsed throws at that box, so fields before it keep
                    // their new values and the rest are left as they were.
                    s.m_Location.x = Convert.ToSingle(MEditor.XTextBox.Text);
                    s.m_Location.y = Convert.ToSingle(MEditor.YTextBox.Text);
                    s.m_Location.z = Convert.ToSingle(MEditor.ZTextBox.Text);
                }
                else if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.ROTATE)
                {
                    s.m_Rotation.SetRotationsFast( Convert.ToSingle(MEditor.XTextBox.Text) * degToRad, Convert.ToSingle(MEditor.YTextBox.Text) * degToRad, Convert.ToSingle(MEditor.ZTextBox.Text) * degToRad);
                }
                else
                {
                    MVector scale = new MVector();
                    scale.x = Convert.ToSingle(MEditor.XTextBox.Text);
                    scale.y = Convert.ToSingle(MEditor.YTextBox.Text);
                    scale.z = Convert.ToSingle(MEditor.ZTextBox.Text);
                    s.UpdateScalling(scale);
                }
            }
        }
        catch (Exception e)
        {
            MHelpers.Printf("Invalid Value: " + e.Message);
        }
    }
    private static void TextBoxs_Enter(object sender, EventArgs e)
    {
        UpdateTextBoxes();
    }

    /// <summary>
    /// Fills the three boxes from the selected shape by gizmo mode: location, rotation in degrees,
    /// or scale. This is the inverse of UpdateTransform.
    /// </summary>
    private static void UpdateTextBoxes()
    {
        if (m_CurrentActor != null && m_CurrentActor.m_CurrentSelected != null)
        {
            Shape s = m_CurrentActor.m_CurrentSelected;
            if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.MOVE)
            {
                MEditor.XTextBox.Text = s.m_Location.x.ToString();
                MEditor.YTextBox.Text = s.m_Location.y.ToString();
                MEditor.ZTextBox.Text = s.m_Location.z.ToString();
            }
            else if (m_CurrentActor.m_Gizmo.Mode == MGizmoMode.ROTATE)
            {
                float x = 0, y = 0, z = 0;
                s.m_Rotation.GetRotationsFast( ref x, ref y, ref z);
                x *= radToDeg;
                y *= radToDeg;
                z *= radToDeg;
                MEditor.XTextBox.Text = x.ToString();
                MEditor.YTextBox.Text = y.ToString();
                MEditor.ZTextBox.Text = z.ToString();
            }
            else
            {
                MVector scale = new MVector(s.Scale);
                MEditor.XTextBox.Text = scale.x.ToString();
                MEditor.YTextBox.Text = scale.y.ToString();
                MEditor.ZTextBox.Text = scale.z.ToString();
            }
        }
    }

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
    /// The shape is created with whatever m_CurrentActor holds, and added only when an actor is
    /// being edited. AddShape rebuilds the whole actor.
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
    /// Only one actor owns the shared toolbar at a time; the last one selected takes over.
    /// </summary>
    private static void ActorSelected(NetMultiShapeActor actor)
    {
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
    /// Runs once per type, in the editor only. It builds the shape toolbar and subscribes the
    /// static handlers to the shared editor controls, so they act on whichever actor m_CurrentActor
    /// holds.
    /// </summary>
    static NetMultiShapeActor()
    {
        if (MHelpers.IsGameApp() == false)
        {
            m_ToolBar = new ToolStrip();

            m_ToolBar.Dock = DockStyle.None;
            m_ToolBar.Location = new System.Drawing.Point(363, 22);
            m_ToolBar.TabIndex = 9;

            ToolStripLabel tslb = new ToolStripLabel("Shapes:");
            m_ToolBar.Items.Add(tslb);

            ToolStripButton BoxButton = new ToolStripButton("Box");
            BoxButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            BoxButton.Click += new EventHandler(m_BoxButton_Click);
            m_ToolBar.Items.Add(BoxButton);

            ToolStripButton SphereButton = new ToolStripButton("Sphere");
            SphereButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            SphereButton.Click += new EventHandler(m_SphereButton_Click);
            m_ToolBar.Items.Add(SphereButton);

            ToolStripButton CapsuleButton = new ToolStripButton("Capsule");
            CapsuleButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            CapsuleButton.Click += new EventHandler(m_CapsuleButton_Click);
            m_ToolBar.Items.Add(CapsuleButton);

            ToolStripSeparator sep = new ToolStripSeparator();
            m_ToolBar.Items.Add(sep);

            ToolStripButton CloneButton = new ToolStripButton("Clone");
            CloneButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            CloneButton.Click += new EventHandler(m_Clone_Click);
            m_ToolBar.Items.Add(CloneButton);

            sep = new ToolStripSeparator();
            m_ToolBar.Items.Add(sep);

            ToolStripButton DeleteButton = new ToolStripButton("Remove");
            DeleteButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            DeleteButton.Click += new EventHandler(m_Remove_Click);
            m_ToolBar.Items.Add(DeleteButton);

            MEditor.XTextBox.Enter += new EventHandler(TextBoxs_Enter);
            MEditor.YTextBox.Enter += new EventHandler(TextBoxs_Enter);
            MEditor.ZTextBox.Enter += new EventHandler(TextBoxs_Enter);

            MEditor.XTextBox.KeyUp += new KeyEventHandler(TextBoxs_KeyUp);
            MEditor.YTextBox.KeyUp += new KeyEventHandler(TextBoxs_KeyUp);
            MEditor.ZTextBox.KeyUp += new KeyEventHandler(TextBoxs_KeyUp);

            MEditor.XTextBox.Leave += new EventHandler(TextBoxs_Leave);
            MEditor.YTextBox.Leave += new EventHandler(TextBoxs_Leave);
            MEditor.ZTextBox.Leave += new EventHandler(TextBoxs_Leave);

            MEditor.RenderPanel.MouseMove += new MouseEventHandler(RenderPanel_MouseMove);
           

            // The toolbar starts hidden; Tick shows it through ActorSelected when an actor of this
            // type is selected.
            MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_ToolBar);
            m_ToolBar.Visible = false;

            m_ListControl.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(m_ListControl_ItemSelectionChanged);
            MEditor.GeneralPropertyGrid.SelectedObjectsChanged += new EventHandler(GeneralPropertyGrid_SelectedObjectsChanged);
        }
    }

    /// <summary>
    /// On the server, effects are skipped for the first 20 seconds after a world load and are
    /// rate-limited to one per 0.075 s. The effect itself then plays on whichever side calls this.
    /// </summary>
    protected override void PlayImpactSound(float momentum)
    {
        if (MyWorld.IsServer)
        {
            if (myRigidBody == null || (MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20.0f))
            {
                return;
            }
            if (MHelpers.Seconds - Server_LastImpactSoundTime < .075f)
            {
                return;
            }

            Server_LastImpactSoundTime = MHelpers.Seconds;
            // The scaled strength is momentum / 225 × 23. For momentum 100 that is about 10.22,
            // which is over 10, so the momentum itself is sent; lighter hits send only the plain
            // touched message.
            if (momentum / 225.0f * 23.0f > 10.0f)
            {
                WriteMessageType(MSGID_NETRIGIDBODY_TOUCHED_MOMENTUM);
                WriteFloat(momentum);
            }
            else
            {
                WriteMessageType(MSGID_NETRIGIDBODY_TOUCHED);
            }
        }

        // The last-but-two argument is a random value between 0.27 and 0.77, so repeated impacts
        // vary.
        MaterialHelper.Instance.DoImpactFX(MyWorld, m_ImpactSoundType, null, Location - impactLocOffset, MHelpers.VectorUp,
                                                momentum / 225.0f * 23.0f, 0.27f + (float)MHelpers.random.NextDouble() * .5f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
    }

    /// <summary>
    /// Same gating as the overload above, but it always sends the plain touched message and uses a
    /// fixed strength of 9.
    /// </summary>
    protected override void PlayImpactSound()
    {
        if (MyWorld.IsServer)
        {
            if (myRigidBody == null || (MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20.0f))
            {
                return;
            }
            if (MHelpers.Seconds - Server_LastImpactSoundTime < .075f)
            {
                return;
            }

            Server_LastImpactSoundTime = MHelpers.Seconds;
                WriteMessageType(MSGID_NETRIGIDBODY_TOUCHED);
        }

        MaterialHelper.Instance.DoImpactFX(MyWorld, m_ImpactSoundType, null, Location - impactLocOffset, MHelpers.VectorUp,
                                                9.0f, 0.27f + (float)MHelpers.random.NextDouble() * .5f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
    }
    #region Callbacks
    // Gets called after a successfull collision
    public virtual void rigidBody_OnCollision(int pairIndex, MNxActor other, MVector normalForce)  
    {                                                                               
        // The other body's UserObject is either an NxBody, whose parent actor is used, or an actor
        // itself; otherwise hit stays null.
        MActor hit = null;
        if (other != null && other.UserObject != null)
        {
            if (other.UserObject is NxBody)
            {
                hit = ((NxBody)other.UserObject).MyParent;
            }
            else if (other.UserObject is MActor)
            {
                hit = (MActor)other.UserObject;
            }
        }

        // The contact force vector is passed on as the normal, so its length measures how hard the
        // hit was. Point and distance are left at zero.
        MCollisionInfo info = new MCollisionInfo();
        info.actualDistance = 0.0;
        info.normal = new MVector(normalForce);
        info.touched = hit;
        info.point = new MVector(MHelpers.NullVector); 

        RigidBodyContact(info);
    }

    
    /// <summary>
    /// Only the server reacts. Force over 70 plays an impact effect. Force over 310 against a
    /// Destroyable also deals damage.
    /// </summary>
    public override void RigidBodyContact(MCollisionInfo info)
    {
        if (MyWorld == null)
        {
            return;
        }

        if (MyWorld.IsServer == true)
        {
            if (info.normal.Length() > 70.0f)
            {             
                PlayImpactSound(info.normal.Length());
            }

            // Damage is speed × Mass × 0.75, cut to an int; at speed 10 and mass 20 that is 150.
            if (myRigidBody != null && info.normal.Length() > 310.0f && info.touched != null && info.touched is Destroyable)
            {
                ((Destroyable)info.touched).Server_TakeDamage(DamageType.HIT_BY_VEHICLE, (int)(myRigidBody.LinearVelocity.Length() * Mass * .75f), null, info.point, myRigidBody.LinearVelocity, 230.0f);
            }
        }
    }

    /// <summary>
    /// On the server, damage of any type other than HIT_BY_VEHICLE, with a point and momentum
    /// given, pushes a non-kinematic body as an impulse at the impact point. Health is not changed
    /// here.
    /// </summary>
    public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
    {
        if (MyWorld.IsServer == false)
        {
            return;
        }
        if (damageType != DamageType.HIT_BY_VEHICLE && momentumImpact != null && impactPoint != null)
        {
            if (myRigidBody != null && myRigidBody.ReadBodyFlag(MNxBodyFlag.KINEMATIC) == false)
            {
                myRigidBody.AddForceAtPos(momentumImpact, impactPoint, MNxForceMode.IMPULSE);
            }

        }
    }
    #endregion

    /// <summary>
    /// The impulse is applied at Location plus the shared NetRigidBody.impulseOffset. Kinematic
    /// bodies and a missing body are skipped.
    /// </summary>
    public override void AddImpulse(MVector impulse)
    {
        if (myRigidBody != null && myRigidBody.ReadBodyFlag(MNxBodyFlag.KINEMATIC) == false)
        {
            myRigidBody.AddForceAtPos(impulse, Location + NetRigidBody.impulseOffset, MNxForceMode.IMPULSE);
        }
    }
}
