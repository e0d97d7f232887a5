/*
 * Provides the editor and runtime base for physics joints that link two bodies. The bodies are
 * either whole world actors or frame rigid bodies belonging to one RigidActor. The class keeps the
 * bodies, a list of limit planes and a saved editor pose, and it rebuilds the physics joint from a
 * description that subclasses supply whenever any of these change. Properties are saved and loaded
 * by reflection as "Name:type:value;" lines, and actor references are stored as GUID parts that
 * are turned back into actors on the first tick. Each tick either pins the joint to its saved pose
 * while the simulation is stopped or follows the live joint anchor. In the editor it also drives
 * body picking through the shared ActorsSelector, limit-plane picking and gizmo dragging, and the
 * static s_CurrentJoint routes the toolbar's Add and Remove buttons to the selected joint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using ScriptingSystem;
using CellFactor;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Abstract base that is hidden from property grids. Subclasses supply the joint description
/// through GetNxJointDesc and extra flags through GetJointFlags. They can also override
/// SetLimitPoint, UserCheck and UserUpdateGizmo to handle their own selections.
/// </summary>
[Browsable(false)]
abstract class JointsEditor : MActor
{
    // Optimization - 'Precache' non instance data for this class, say for models etc
    public static string ClassName = "JointsEditor";
    /// <summary>
    /// Shared by all instances. It is refreshed through MPrecacher.Precache both in the static
    /// Precache method and in every Setup call.
    /// </summary>
    private static bool HasCached = false;
    /// <summary>
    /// Loaded once in the static constructor. Outside the game app, Setup gives each instance its
    /// own MyModel created from it, and OnRender draws that model as the joint marker.
    /// </summary>
    private static MModel StaticModel;
    /// <summary>
    /// Polled in Tick while the joint is selected. A held control only counts as a click when the
    /// mouse is inside the editor viewport.
    /// </summary>
    private GameInputHandle m_MouseDownHandle = new GameInputHandle("GUIClick");
	/// <summary>
	/// Setup returns before creating this in the game app, so it stays null there and is only used
	/// on editor-only paths.
	/// </summary>
	protected MGizmo m_Gizmo;
    /// <summary>
    /// Holds null, a LimitPlane picked by clicking near its point, or whatever a subclass's
    /// UserCheck selects. A LimitPlane selection sends gizmo input to that plane instead of
    /// UserUpdateGizmo.
    /// </summary>
    protected object m_CurrentSelected;
    /// <summary>
    /// The saved pose is captured on the first tick and on SimulationReset. It is restored every
    /// tick while the simulation is stopped in the editor, so play-in-editor runs do not
    /// permanently move the joint.
    /// </summary>
    public MVector m_OriginalLocation = new MVector();
    public MMatrix m_OriginalRotation = new MMatrix();
    /// <summary>
    /// Resolved from the Actor1 GUID parts on the first tick, or set by picking. In rigid-actor
    /// mode it is set by picking only when the picked body belongs to an actor other than
    /// m_RigidActor.
    /// </summary>
    public MActor m_Actor1;
    public MActor m_Actor2;
    /// <summary>
    /// In rigid-actor mode the first tick looks up the body with GetRBByID only when the ID is
    /// neither -1 nor -2.
    /// </summary>
    public int m_Frame1ID = -1;					//-1 = None, -2 = Custom
    public int m_Frame2ID = -1;
    public MNxJoint m_Joint;
    /// <summary>
    /// Joint matrix expressed in body 1's frame. It is computed by CalculateRelativeTrans and is
    /// left unchanged when body 1 has no frame.
    /// </summary>
    public MMatrix m_RelativeTrans = new MMatrix();
    /// <summary>
    /// Remembers whether the joint was selected last tick. Tick uses it to run the select and
    /// unselect work once per change instead of every frame.
    /// </summary>
    private bool m_WasSelected = false;
    /// <summary>
    /// True when the joint belongs to a RigidActor. Location and Rotation are then in that actor's
    /// local space while the simulation is stopped, and the two bodies are FrameRigidBody parts
    /// rather than whole actors.
    /// </summary>
    public bool m_RAJoint = false;
    public RigidActor m_RigidActor;
    public FrameRigidBody m_RBody1;
    public FrameRigidBody m_RBody2;
    /// <summary>
    /// Each plane keeps Point and Normal relative to the joint, plus tPoint and tNormal in world
    /// space. The world values are refreshed from the joint's world matrix by UpdateFromActor.
    /// </summary>
    protected List<LimitPlane> m_LimitPlanes = new List<LimitPlane>();
    /// <summary>
    /// Tick and PostRender treat this the same as IsSelected.
    /// </summary>
    public bool m_Selected = false;
    protected int m_CurrentLimtiPlane = -1;
    /// <summary>
    /// GUID resolution, frame-body lookup, placing the limit planes and the first joint build all
    /// wait for the first tick. By then deserialization and world setup have already run.
    /// </summary>
    public bool m_FirstTick = true;
    /// <summary>
    /// The joint the toolbar buttons act on. Tick sets it when a joint becomes selected and clears
    /// it when that same joint is unselected.
    /// </summary>
    public static JointsEditor s_CurrentJoint = null;

    /// <summary>
    /// Runs once per process, before first use. Outside the game app it appends the limit-plane
    /// controls to the shared selector toolbar, so they exist once no matter how many joints are
    /// created.
    /// </summary>
    static JointsEditor()
    {
        StaticModel = MPrecacher.PrecacheModel(ClassName, "Sphere.xml", false);

        if (!MHelpers.IsGameApp())
        {
            ToolStripSeparator separator = new ToolStripSeparator();
            ActorsSelector.m_ToolBar.Items.Add(separator);

            ToolStripLabel limitPlanesLabel = new ToolStripLabel(" Limit Planes:");
            ActorsSelector.m_ToolBar.Items.Add(limitPlanesLabel);

            ToolStripButton addButton = new ToolStripButton("Add");
            addButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            addButton.Click += new EventHandler(addLimitPlane_Click);
            ActorsSelector.m_ToolBar.Items.Add(addButton);

            ToolStripButton removeButton = new ToolStripButton("Remove");
            removeButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            removeButton.Click += new EventHandler(removeLimitPlane_Click);
            ActorsSelector.m_ToolBar.Items.Add(removeButton);
        }
    }

    /// <summary>
    /// Does nothing when no joint is current; otherwise removes that joint's selected limit plane.
    /// </summary>
    private static void removeLimitPlane_Click(object sender, EventArgs e)
    {
        if (s_CurrentJoint != null)
        {
            s_CurrentJoint.RemoveLimitPlane();
        }
    }

    /// <summary>
    /// Calls SetLimitPoint with the joint's location first. It then adds a plane facing down
    /// (0,-1,0) through a point 3 units above the joint origin; AddLimitPlane adds the joint's
    /// location to place it in the world.
    /// </summary>
    private static void addLimitPlane_Click(object sender, EventArgs e)
    {
        if (s_CurrentJoint != null)
        {
            s_CurrentJoint.SetLimitPoint(s_CurrentJoint.Location);
            s_CurrentJoint.AddLimitPlane(new MVector(0.0f, -1.0f, 0.0f), new MVector(0.0f, 3.0f, 0.0f));
        }
    }

    public static void Precache()
    {
        // Passes the current flag in and stores the result, so a later call can see whether
        // caching already happened.
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    /// <summary>
    /// Writes the type name, then Frame1ID and Frame2ID, then Location and Rotation, then one line
    /// for each public property that can be read and written and is not marked UnSerializable.
    /// DeSerialize depends on this order, because entries 1 and 2 are read as the frame IDs. For
    /// example, CollisionEnabled set to false writes "CollisionEnabled:bool:False;".
    /// </summary>
    public virtual void Serialize(StringBuilder output)
    {
        output.AppendLine(GetType().Name + ";");
        output.AppendLine(m_Frame1ID.ToString() + ";");
        output.AppendLine(m_Frame2ID.ToString() + ";");
        PropertyInfo[] properties = GetType().GetProperties();
        output.AppendLine("Location:vector:" + Helpers.WriteVector(Location) + ";");
        output.AppendLine("Rotation:matrix:" + Helpers.WriteMatrix(Rotation) + ";");
        for (int i = 0; i < properties.Length; i++)
        {
            // A property marked UnSerializable is skipped even if it can be read and written; the
            // fourth GUID parts are marked this way.
            UnSerializableAttribute attribute = (UnSerializableAttribute)Attribute.GetCustomAttribute(properties[i], typeof(UnSerializableAttribute));

            bool doWrite = true;
            if (attribute != null)
            {
                doWrite = false;
            }
            // Can't be read-only, but CAN be write-only
            if (properties[i].CanRead && properties[i].CanWrite)
            {
                if (doWrite)
                {
                    if (typeof(bool) == properties[i].PropertyType)
                    {
                        output.AppendLine(properties[i].Name + ":bool:" + properties[i].GetValue(this, null).ToString() + ";");
                    }
                    else if (typeof(int) == properties[i].PropertyType)
                    {
                        output.AppendLine(properties[i].Name + ":int:" + properties[i].GetValue(this, null).ToString() + ";");
                    }
                    else if (typeof(float) == properties[i].PropertyType)
                    {
                        output.AppendLine(properties[i].Name + ":float:" + properties[i].GetValue(this, null).ToString() + ";");
                    }
                    else if (typeof(string) == properties[i].PropertyType)
                    {
                        output.AppendLine(properties[i].Name + ":string:" + properties[i].GetValue(this, null).ToString() + ";");
                    }
                    else if (typeof(MVector) == properties[i].PropertyType)
                    {
                        output.AppendLine(properties[i].Name + ":vector:" + Helpers.WriteVector((MVector)properties[i].GetValue(this, null)) + ";");
                    }
                    else if (typeof(MMatrix) == properties[i].PropertyType)
                    {
                        output.AppendLine(properties[i].Name + ":matrix:" + Helpers.WriteMatrix((MMatrix)properties[i].GetValue(this, null)) + ";");
                    }
                    else
                    {
                        // Any other type is written with the int tag when its value unboxes to
                        // int. Otherwise the cast throws and the property is left out without an
                        // error.
                        try
                        {
                            output.AppendLine(properties[i].Name + ":int:" + ((int)properties[i].GetValue(this, null)).ToString() + ";");
                        }
                        catch
                        { }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Remaps stored actor references after GUIDs are reassigned. A pair matches when the first
    /// three parts of its old GUID equal the stored parts, and then all four parts are replaced.
    /// Both actors are checked against every pair, so both can be remapped in the same call.
    /// </summary>
    public override void GUIDS_Update(ArrayList newGuids)
    {
        foreach (MGUIDPair pair in newGuids)
        {
            if (pair.Old.Data1 == Actor1GuidData1 && pair.Old.Data2 == Actor1GuidData2 && pair.Old.Data3 == Actor1GuidData3)
            {
                Actor1GuidData1 = pair.New.Data1;
                Actor1GuidData2 = pair.New.Data2;
                Actor1GuidData3 = pair.New.Data3;
                Actor1GuidData4 = pair.New.Data4;
            }
            if (pair.Old.Data1 == Actor2GuidData1 && pair.Old.Data2 == Actor2GuidData2 && pair.Old.Data3 == Actor2GuidData3)
            {
                Actor2GuidData1 = pair.New.Data1;
                Actor2GuidData2 = pair.New.Data2;
                Actor2GuidData3 = pair.New.Data3;
                Actor2GuidData4 = pair.New.Data4;
            }
        }

    }

    /// <summary>
    /// props is one record in the Serialize layout, and entry 0, the type name, is not read here.
    /// Entries that do not split into exactly three ':' parts, or that name no public property, are
    /// skipped. The Location and Rotation lines go through the same property lookup as every other
    /// entry.
    /// </summary>
    public virtual void DeSerialize(string[] props)
    {
        m_Frame1ID = Convert.ToInt32(props[1]);
        m_Frame2ID = Convert.ToInt32(props[2]);

        // 0 = class type, 1 = frame1id, 2 = frame2id. Two passes, so a value that a setter checks
        // against a later one (a high limit below the default low of 0) is set once that one is.
        for (int pass = 0; pass < 2; pass++)
        for (int i = 3; i < props.Length; i++)
        {
            string prop = props[i];

            // A value that contains ':' splits into more than three parts and is dropped.
            string[] splitProps = prop.Split(':');

            if (splitProps.Length == 3)
            {
                PropertyInfo pInfo = GetType().GetProperty(splitProps[0].Trim());
                if (pInfo != null)
                {
                    // Set it
                    switch (splitProps[1].Trim())
                    {
                        case "bool":
                            pInfo.SetValue(this, Convert.ToBoolean(splitProps[2]), null);
                            break;
                        // A parse or set failure for an int is swallowed, so the property keeps
                        // its current value. Failures for the other types are not caught here and
                        // reach the caller.
                        case "int":
                            try
                            {
                                pInfo.SetValue(this, Convert.ToInt32(splitProps[2]), null);
                            }
                            catch
                            { }
                            break;
                        case "float":
                            pInfo.SetValue(this, Convert.ToSingle(splitProps[2]), null);
                            break;
                        case "string":
                            // Only strings are trimmed here; values of the other types go to their
                            // parsers untrimmed.
                            pInfo.SetValue(this, splitProps[2].Trim(), null);
                            break;
                        case "vector":
                            pInfo.SetValue(this, Helpers.ReadVector(splitProps[2]), null);
                            break;
                        case "matrix":
                            pInfo.SetValue(this, Helpers.ReadMatrix(splitProps[2]), null);
                            break;
                    }

                }

            }
        }
    }

    /// <summary>
    /// The first three GUID parts of actor 1 are saved as ints. The fourth part is UnSerializable,
    /// so loading does not restore it, and only SetActor1GUID or GUIDS_Update fill it in.
    /// </summary>
    private int m_Actor1GuidData1 = 0;
    [Browsable(false)]
    public int Actor1GuidData1
    {
        get
        {
            return m_Actor1GuidData1;
        }
        set
        {
            m_Actor1GuidData1 = value;
        }
    }
    private int m_Actor1GuidData2 = 0;
    [Browsable(false)]
    public int Actor1GuidData2
    {
        get
        {
            return m_Actor1GuidData2;
        }
        set
        {
            m_Actor1GuidData2 = value;
        }
    }
    private int m_Actor1GuidData3 = 0;
    [Browsable(false)]
    public int Actor1GuidData3
    {
        get
        {
            return m_Actor1GuidData3;
        }
        set
        {
            m_Actor1GuidData3 = value;
        }
    }
    private string m_Actor1GuidData4 = "";
    [UnSerializable()]
    [Browsable(false)]
    public string Actor1GuidData4
    {
        get
        {
            return m_Actor1GuidData4;
        }
        set
        {
            m_Actor1GuidData4 = value;
        }
    }
    /// <summary>
    /// Zeros in the first three parts mean "no actor". IsActor1GUIDZero checks only those three and
    /// ignores the fourth.
    /// </summary>
    protected void ZeroActor1GUID()
    {
        m_Actor1GuidData1 = 0;
        m_Actor1GuidData2 = 0;
        m_Actor1GuidData3 = 0;
        m_Actor1GuidData4 = "";
    }
    protected bool IsActor1GUIDZero()
    {
        if (m_Actor1GuidData1 == 0 && m_Actor1GuidData2 == 0 && m_Actor1GuidData3 == 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// A null actor clears the reference; otherwise all four GUID parts are copied from the actor.
    /// </summary>
    public void SetActor1GUID(MActor actor)
    {
        if (actor == null)
        {
            ZeroActor1GUID();
            return;
        }
        m_Actor1GuidData1 = actor.GuidData1;
        m_Actor1GuidData2 = actor.GuidData2;
        m_Actor1GuidData3 = actor.GuidData3;
        m_Actor1GuidData4 = actor.GuidData4;
    }

    /// <summary>
    /// Actor 2 uses the same four-part GUID scheme as actor 1.
    /// </summary>
    private int m_Actor2GuidData1 = 0;
    [Browsable(false)]
    public int Actor2GuidData1
    {
        get
        {
            return m_Actor2GuidData1;
        }
        set
        {
            m_Actor2GuidData1 = value;
        }
    }
    private int m_Actor2GuidData2 = 0;
    [Browsable(false)]
    public int Actor2GuidData2
    {
        get
        {
            return m_Actor2GuidData2;
        }
        set
        {
            m_Actor2GuidData2 = value;
        }
    }
    private int m_Actor2GuidData3 = 0;
    [Browsable(false)]
    public int Actor2GuidData3
    {
        get
        {
            return m_Actor2GuidData3;
        }
        set
        {
            m_Actor2GuidData3 = value;
        }
    }
    private string m_Actor2GuidData4 = "";
    [UnSerializable()]
    [Browsable(false)]
    public string Actor2GuidData4
    {
        get
        {
            return m_Actor2GuidData4;
        }
        set
        {
            m_Actor2GuidData4 = value;
        }
    }
    /// <summary>
    /// Zeros in the first three parts mean "no actor"; IsActor2GUIDZero checks only those three.
    /// </summary>
    protected void ZeroActor2GUID()
    {
        m_Actor2GuidData1 = 0;
        m_Actor2GuidData2 = 0;
        m_Actor2GuidData3 = 0;
        m_Actor2GuidData4 = "";
    }
    protected bool IsActor2GUIDZero()
    {
        if (m_Actor2GuidData1 == 0 && m_Actor2GuidData2 == 0 && m_Actor2GuidData3 == 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// A null actor clears the reference; otherwise all four GUID parts are copied from the actor.
    /// </summary>
    public void SetActor2GUID(MActor actor)
    {
        if (actor == null)
        {
            ZeroActor2GUID();
            return;
        }
        m_Actor2GuidData1 = actor.GuidData1;
        m_Actor2GuidData2 = actor.GuidData2;
        m_Actor2GuidData3 = actor.GuidData3;
        m_Actor2GuidData4 = actor.GuidData4;
    }

    /// <summary>
    /// Defaults to true. In the game, the GUIDs are then resolved and the joint is built only on a
    /// server world; rigid-actor joints and editor runs skip this check.
    /// </summary>
    private bool m_ServerOnly = true;
    public bool ServerOnly
    {
        get
        {
            return m_ServerOnly;
        }
        set
        {
            m_ServerOnly = value;
        }
    }

    /// <summary>
    /// Written as one line per plane, holding the point and the normal separated by a space.
    /// Because this property can be read and written and is not UnSerializable, Serialize writes it
    /// as a string property.
    /// </summary>
    [Browsable(false)]
    public string LimitPlanesData
    {
        get
        {
            // An empty plane list gives an empty string.
            string limitPlanes = "";
            foreach (LimitPlane plane in m_LimitPlanes)
            {
                // Helpers writes and reads numbers with the invariant culture, so the ','
                // separator never appears inside a number.
                limitPlanes += Helpers.WriteVector(plane.Point) + " " + Helpers.WriteVector(plane.Normal) + "\n";
            }

            return limitPlanes;
        }
        // Replaces every plane. A line without two space-separated parts, or whose vectors lack
        // three comma parts, is skipped, which drops the empty piece after the final newline. Note
        // that the LimitPlane constructor takes the normal first. World positions are not computed
        // here, and the physics joint is not touched either.
        set
        {
            m_LimitPlanes.Clear();

            string[] planes = value.Split(new char[] { '\n' });

            foreach(string plane in planes)
            {
                string[] planeComps = plane.Split(new char[] { ' ' });
                if (planeComps.Length >= 2)
                {
                    string[] pointComps = planeComps[0].Split(new char[] { ',' });
                    string[] normComps = planeComps[1].Split(new char[] { ',' });

                    if (pointComps.Length == 3 && normComps.Length == 3)
                    {
                        MVector point = Helpers.ReadVector(planeComps[0]);
                        MVector norm = Helpers.ReadVector(planeComps[1]);

                        m_LimitPlanes.Add(new LimitPlane(norm,point));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rigid-actor mode: the joint is tied to frames of the given actor. After Setup it clears the
    /// actor world through the base call but keeps MyWorld, so Tick still has a world to resolve
    /// GUIDs against.
    /// </summary>
    public JointsEditor(MWorld world,RigidActor actor)
        : base(world)
    {
        m_RAJoint = true;
        m_RigidActor = actor;
		Setup();

        // Ammend, so it dont wont it physics etc, till its attached
        base.SetActorWorld(null);
        MyWorld = world;
    }

    /// <summary>
    /// Standalone mode: the joint links two world actors.
    /// </summary>
    public JointsEditor(MWorld world)
        : base(world)
    {
        Setup();
    }

    /// <summary>
    /// The base joint has no flags of its own; ReCreateJoint adds the collision flag on top when
    /// CollisionEnabled is set.
    /// </summary>
    protected virtual uint GetJointFlags()
    {
        return 0;
    }

    /// <summary>
    /// Read only by ReCreateJoint, so a change takes effect at the next rebuild.
    /// </summary>
    [Description("Enable collision between the joint actors")]
    public bool CollisionEnabled
    {
        get
        {
            return m_CollisionEnabled;
        }
        set
        {
            m_CollisionEnabled = value;
        }
    }
    private bool m_CollisionEnabled = false;

    /// <summary>
    /// Work shared by both constructors. The marker actor itself never collides or simulates, and
    /// it gets an 8-unit cube box from -4 to 4. In the game app it is hidden and returns before the
    /// model and gizmo are created, so those stay null there.
    /// </summary>
    private void Setup()
    {
        m_CurrentSelected = null;

        CollisionFlags = COLLISION_FLAGS.CF_None;
        PhysicsFlags = PHYSICS_FLAGS.PF_Disable;
        SetCollisionBox(new MVector(-4.0f, -4.0f, -4.0f), new MVector(4.0f, 4.0f, 4.0f));

        // Optimization - 'Precache' non instance data for this class, say for models etc
        HasCached = MPrecacher.Precache(ClassName, HasCached);

        GhostObject = true;

        if (MHelpers.IsGameApp())
        {
            IsHidden = true;
            return;
        }

        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);

        m_Gizmo = new MGizmo();
        m_Gizmo.Mode = MGizmoMode.Gizmo_Translate;
        m_Gizmo.UseArcBall = false;
    }

    /// <summary>
    /// Hook called by the Add button before a plane is added; the base version does nothing.
    /// </summary>
    public virtual void SetLimitPoint(MVector point)
    {
    }

    /// <summary>
    /// Purges the physics limit planes and re-adds them from each plane's world tNormal and tPoint,
    /// so those values must be current before this is called. Does nothing when there is no joint.
    /// </summary>
    public void ReCreateLimitPlanes()
    {
        MNxJoint joint = GetNxJoint();
        if (joint != null)
        {
            joint.PurgeLimitPlanes();

            foreach (LimitPlane lp in m_LimitPlanes)
            {
                joint.AddLimitPlane(lp.tNormal, lp.tPoint);
            }
        }
    }

	/// <summary>
	/// pointInPlane is relative to the joint. The physics joint gets it offset by Location, and in
	/// rigid-actor mode also by the rigid actor's location only. For example, with the joint at
	/// (0,5,0), the actor at (10,0,0) and a point of (0,3,0), the world point is (10,8,0). The
	/// plane is stored only if the joint accepts it; with no joint nothing happens and no message
	/// is shown.
	/// </summary>
	public void AddLimitPlane(MVector normal,MVector pointInPlane)
	{
		MNxJoint joint = GetNxJoint();

		if(m_RAJoint)
		{
			if(joint != null)
			{
				if(joint.AddLimitPlane(normal,pointInPlane + Location + m_RigidActor.Location))
				{
					m_LimitPlanes.Add(new LimitPlane(normal,pointInPlane));
				}
				else
				{
					MessageBox.Show("Can't Add Limit Plane");
				}
			}
		}
		else
		{
			if(joint != null)
			{
				if(joint.AddLimitPlane(normal,pointInPlane + Location))
				{
					m_LimitPlanes.Add(new LimitPlane(normal,pointInPlane));
				}
				else
				{
					MessageBox.Show("Can't Add Limit Plane");
				}
			}
		}
	}

    /// <summary>
    /// Acts only when a limit plane is selected: the plane leaves the list and the selection, and
    /// the physics planes are rebuilt. Any exception is swallowed.
    /// </summary>
    public void RemoveLimitPlane()
    {
        try
        {
            if (m_CurrentSelected is LimitPlane)
            {
                m_LimitPlanes.Remove((LimitPlane)m_CurrentSelected);

                m_CurrentSelected = null;
                ReCreateLimitPlanes();
            }
        }
        catch
        { }
    }

    /// <summary>
    /// Equality that accounts for null. Two nulls are equal and one null is not; otherwise the
    /// bodies must share a frame ID and an owning actor, compared by GUID. Tick uses this to notice
    /// when the selector has picked a different body.
    /// </summary>
    public bool CompareRBIds(FrameRigidBody rb1,FrameRigidBody  rb2)
    {
        if (rb1 != null && rb2 == null)
            return false;

        if (rb2 != null && rb1 == null)
            return false;

        if (rb2 == null && rb1 == null)
            return true;

        if (rb1.m_ID == rb2.m_ID &&
            MActor.CompareActorGUIDS(rb1.m_Actor, rb2.m_Actor))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses m_RigidActor without a null check; Tick calls this only when it is set. It brings body
    /// 1's combined matrix into the rigid actor's space, inverts it, and multiplies the joint's
    /// local matrix by it to get the joint relative to body 1.
    /// </summary>
    public void CalculateRelativeTrans()
    {
        if (m_RBody1 != null && m_RBody1.m_Frame != null)
        {
            MMatrix raRot = new MMatrix();
            m_RigidActor.Rotation.Copy(raRot);
            m_RigidActor.Location.Copy(raRot.m3);
            raRot = raRot.Inverse();

            MMatrix bone1Mat = (m_RBody1.m_Frame.CombinedTransformationMatrix * raRot).Inverse();
            MMatrix jointMat = new MMatrix();
            Rotation.Copy(jointMat);
            Location.Copy(jointMat.m3);

            m_RelativeTrans = jointMat * bone1Mat;
        }
    }
    
    /// <summary>
    /// Skipped when there is no world, unless in rigid-actor mode. In the game, with ServerOnly
    /// set, it runs only on the server. The first pass builds the joint, each pass then syncs the
    /// joint with the physics, and in the editor it handles selection, picking and the gizmo.
    /// </summary>
    public override void Tick()
    {
        base.Tick();
        if (MyWorld == null && m_RAJoint == false)
            return;
		if (m_ServerOnly == false || MyWorld.IsServer || m_RAJoint || !MHelpers.IsGameApp())
        {
            if (m_FirstTick)
            {
                // Only GUIDs that are not zero are resolved; a zero GUID leaves the current
                // reference as it is.
                if (!IsActor1GUIDZero())
                    m_Actor1 = GetActorWithGUID(MyWorld, Actor1GuidData1, Actor1GuidData2, Actor1GuidData3,Actor1GuidData4);
                
                if (!IsActor2GUIDZero())
                    m_Actor2 = GetActorWithGUID(MyWorld, Actor2GuidData1, Actor2GuidData2, Actor2GuidData3,Actor2GuidData4);

                if (m_RAJoint && m_RigidActor != null)
                {
                    // -1 (none) and -2 (custom) have no frame body to look up. The body comes from
                    // m_Actor1 when it was resolved, or from the owning rigid actor otherwise. If
                    // m_Actor1 is not a RigidActor, the cast gives null and body 1 stays unset.
                    if (m_Frame1ID != -1 && m_Frame1ID != -2)
                    {
                        RigidActor actor = m_RigidActor;
                        if (m_Actor1 != null)
                            actor = m_Actor1 as RigidActor;

                        if(actor != null)
                        m_RBody1 = actor.GetRBByID(m_Frame1ID);
                    }
                    if (m_Frame2ID != -1 && m_Frame2ID != -2)
                    {
                        RigidActor actor = m_RigidActor;
                        if (m_Actor2 != null)
                            actor = m_Actor2 as RigidActor;

                        if(actor != null)
                        m_RBody2 = actor.GetRBByID(m_Frame2ID);
                    }

                    CalculateRelativeTrans();

                }

                // The joint's world matrix. In rigid-actor mode it is the local joint matrix times
                // the actor's matrix, and it is used to place each limit plane in world space.
                MMatrix matrix = new MMatrix();
                Rotation.Copy(matrix);
                Location.Copy(matrix.m3);

                if (m_RAJoint)
                {
                    MMatrix raMat = new MMatrix();
                    m_RigidActor.Rotation.Copy(raMat);
                    m_RigidActor.Location.Copy(raMat.m3);

                    matrix *= raMat;
                }

                foreach (LimitPlane lp in m_LimitPlanes)
                {
                    lp.UpdateFromActor(matrix);
                }

                // Takes the snapshot after the planes are placed and before the first build, so
                // later restores return to the loaded pose.
                Location.Copy(m_OriginalLocation);
                Rotation.Copy(m_OriginalRotation);

                // FillDesc must run before ReCreateJoint so the description already holds the
                // bodies, anchor and axis.
                FillDesc();
                ReCreateJoint();

                m_FirstTick = false;
            }

            // In the editor with the simulation stopped, this restores the saved pose, pushes the
            // anchor and axis, and rebuilds every tick. Otherwise Location and Rotation follow the
            // physics joint, so while the simulation runs they are world values even in
            // rigid-actor mode.
            MNxJoint joint = GetNxJoint();
            if (joint != null)
            {
                try
                {
                    // Persists the original editor location - useful for when playing while in editor
                    if (!MHelpers.IsGameApp() && MNxPhysics.SimulationStopped == true)
                    {
                        Location.Copy(m_OriginalLocation);
                        Rotation.Copy(m_OriginalRotation);

                        if (m_RAJoint)
                        {
                            MMatrix raMat = new MMatrix();
                            m_RigidActor.Rotation.Copy(raMat);
                            m_RigidActor.Location.Copy(raMat.m3);

                            // The axis is the joint's up direction, turned by the rotation part of
                            // the actor's matrix only.
                            GetNxJointDesc().GlobalAnchor = raMat * Location;
                            GetNxJointDesc().GlobalAxis = raMat.TransformVector3Matrix3(Rotation.GetUp().Normalized());
                        }
                        else
                        {
                            GetNxJointDesc().GlobalAnchor = Location;
                            GetNxJointDesc().GlobalAxis = Rotation.GetUp().Normalized();
                        }

                        ReCreateJoint();
                    }
                    else
                    {
                        Location = joint.GlobalAnchor;
                        Rotation = MMatrix.LookToUp(joint.GlobalAxis);
                    }
                }
                catch
                {
                    // If syncing throws, the joint is rebuilt from scratch. If that also throws,
                    // the joint, selection, both actors and their GUIDs are all dropped, so the
                    // joint does not reconnect on its own.
                    try
                    {
                        FillDesc();
                        ReCreateJoint();
                    }
                    catch
                    {
                        m_CurrentSelected = null;
                        m_Joint = null;
                        m_Actor1 = null;
                        m_Actor2 = null;
                        ZeroActor1GUID();
                        ZeroActor2GUID();
                    }
                }
            }
            // Put this here, cause joints can also be created from within the game
            
            if (!MHelpers.IsGameApp())
            {
                if (IsSelected || m_Selected) // if our joint is selected, when EnableSelection = false we have to ensure we still have the gizmo selected (plus editor not selected)
                {
                    // On the first tick of a selection, this hands the bodies or actors to the
                    // shared ActorsSelector, makes this joint the toolbar target and rebuilds the
                    // joint.
                    if (!m_WasSelected)
                    {
                        if (m_RAJoint)
                        {
                            ActorsSelector.m_Actor1 = m_RBody1;
                            ActorsSelector.m_Actor2 = m_RBody2;

                            ActorsSelector.m_RAJoint = true;
                            ActorsSelector.m_RActor = m_RigidActor;
                        }
                        else
                        {
                            ActorsSelector.m_Actor1 = m_Actor1;
                            ActorsSelector.m_Actor2 = m_Actor2;

                            ActorsSelector.m_RAJoint = false;
                            ActorsSelector.m_RActor = null;
                        }

                        ActorsSelector.JointSelected();
                        s_CurrentJoint = this;
                        
                        m_WasSelected = true;
                        ReCreateJoint();
                    }
                    m_Gizmo.Mode = MGizmo.CurrentMode;

                    // mouseDown is true only with the cursor inside the viewport and the click
                    // control held, but the mouse position is read either way.
                    int x = 0, y = 0;
                    bool mouseDown = false;
                    if (MEditor.MouseInBounds)
                    {
                        if (MInput.ControlDown(m_MouseDownHandle.EngineHandleID))
                        {
                            mouseDown = true;
                        }
                    }

                    MHelpers.GetMousePosition(ref x, ref y);

                    // Rebuilt every tick because Location can change, either through physics or
                    // through the gizmo.
                    MMatrix matrix = new MMatrix();
                    Rotation.Copy(matrix);
                    Location.Copy(matrix.m3);

                    if (m_RAJoint)
                    {
                        MMatrix raMat = new MMatrix();
                        m_RigidActor.Rotation.Copy(raMat);
                        m_RigidActor.Location.Copy(raMat.m3);

                        matrix *= raMat;
                    }
                    // While the selector is picking, the plane selection is dropped and clicks go
                    // to the selector. A changed body or actor then updates the frame IDs, GUIDs
                    // and description. Actor1Changed and Actor2Changed set the selector state back
                    // to None, which ends the pick.
                    if (ActorsSelector.State != ActorSelectionState.None)
                    {
                        m_CurrentSelected = null;

                        if (m_RAJoint)
                        {
                            ActorsSelector.Tick(MyWorld, m_RigidActor, mouseDown, x, y);

                            if (CompareRBIds(m_RBody1, ActorsSelector.m_Actor1 as FrameRigidBody) == false)
                            {
                                m_RBody1 = ActorsSelector.m_Actor1 as FrameRigidBody;

                                if (ActorsSelector.m_Actor1 != null)
                                {
                                    m_Frame1ID = m_RBody1.m_ID;
                                    // A body on another actor stores that actor's GUID. A body on
                                    // our own rigid actor zeroes the GUID, so on reload the frame
                                    // ID is looked up on m_RigidActor.
                                    if (m_RBody1.m_Actor != m_RigidActor)
                                    {
                                        SetActor1GUID(((FrameRigidBody)ActorsSelector.m_Actor1).m_Actor);
                                        m_Actor1 = ((FrameRigidBody)ActorsSelector.m_Actor1).m_Actor;
                                    }
                                    else
                                        ZeroActor1GUID();

                                    Actor1Changed();

                                    m_RigidActor.PopulateList();
                                }
                                else
                                {
                                    // A cleared pick sets the frame back to -1, meaning none, and
                                    // forgets the actor GUID.
                                    m_Frame1ID = -1;
                                    ZeroActor1GUID();
                                }
                            }
                            if (CompareRBIds(m_RBody2, ActorsSelector.m_Actor2 as FrameRigidBody) == false)
                            {
                                m_RBody2 = ActorsSelector.m_Actor2 as FrameRigidBody;

                                if (ActorsSelector.m_Actor2 != null)
                                {
                                    m_Frame2ID = m_RBody2.m_ID;
                                    if (m_RBody2.m_Actor != m_RigidActor)
                                    {
                                        SetActor2GUID(((FrameRigidBody)ActorsSelector.m_Actor2).m_Actor);
                                        m_Actor2 = ((FrameRigidBody)ActorsSelector.m_Actor2).m_Actor;
                                    }
                                    else
                                        ZeroActor2GUID();
                                    Actor2Changed();

                                    m_RigidActor.PopulateList();
                                }
                                else
                                {
                                    m_Frame2ID = -1;
                                    ZeroActor2GUID();
                                }
                                
                            }

                        }
                        else
                        {
                            // In standalone mode, actors are compared by GUID so picking the same
                            // actor again does not trigger a rebuild.
                            ActorsSelector.Tick(MyWorld, null, mouseDown, x, y);
                            if(MActor.CompareActorGUIDS(m_Actor1,ActorsSelector.m_Actor1 as MActor) == false)
                            {
                                m_Actor1 = ActorsSelector.m_Actor1 as MActor;
                                SetActor1GUID(m_Actor1);
                                Actor1Changed();
                            }
                            if(MActor.CompareActorGUIDS(m_Actor2,ActorsSelector.m_Actor2 as MActor) == false)
                            {
                                m_Actor2 = ActorsSelector.m_Actor2 as MActor;
                                SetActor2GUID(m_Actor2);
                                Actor2Changed();
                            }
                        }
                    }
                    else
                    {
                        // Unprojecting the mouse at depth 0 and at depth 1 gives the near and far
                        // ends of the pick ray.
                        MVector start = MEditor.UnProject(new MVector((float)x, (float)y, 0.0f));
                        MVector end = MEditor.UnProject(new MVector((float)x, (float)y, 1.0f));
                        MVector addVec = new MVector(1.0f, 1.0f, 1.0f);
                        
                        LimitPlane pickedPlane = null;

                        // Every plane except the selected one is tested against a 2-unit cube
                        // around its world point, and the first hit in list order wins. The
                        // selected plane keeps the world values set by the gizmo because it is not
                        // refreshed here.
                        foreach (LimitPlane lp in m_LimitPlanes)
                        {
                            if (m_CurrentSelected != lp)
                            {
                                lp.UpdateFromActor(matrix);
                                MVector maxs = lp.tPoint + addVec;
                                MVector mins = lp.tPoint - addVec;
                                if (MEditor.CheckBox(mins, maxs, start, end))
                                {
                                    pickedPlane = lp;
                                    break;
                                }
                            }
                        }

                        // We need to check this in the event of a limit plane being selecting, 
                        // while the actor is selected - so need to check out of the Actor.Selected block
                        if (mouseDown && !MGizmo.EGizmoHasFocus && (m_CurrentSelected == null || (m_CurrentSelected != null && !m_Gizmo.HasFocus)))
                        {
                            // A plane hit selects that plane and turns off the shared editor gizmo
                            // and selection, so dragging moves only the plane. A click elsewhere
                            // while a plane is selected and our gizmo is not focused deselects it
                            // and turns them back on. Any other click goes to the subclass's
                            // UserCheck.
                            if (pickedPlane != null)
                            {
                                m_CurrentSelected = pickedPlane;

                                MGizmo.EGizmoRenderable = false;
                                MGizmo.EGizmoUpdatable = false;
                                MEditor.SelectionEnabled = false;
                                if (m_RAJoint)
                                    m_RigidActor.m_SelectionEnabled = false;
                            }
                            else if (m_CurrentSelected != null && !m_Gizmo.HasFocus)
                            {
                                m_CurrentSelected = null;

                                MGizmo.EGizmoRenderable = true;
                                MGizmo.EGizmoUpdatable = true;

                                if (m_RAJoint)
                                    m_RigidActor.m_SelectionEnabled = true;
                                else
                                    MEditor.SelectionEnabled = true;
                            }
                            else
                            {
                                UserCheck(start, end);
                            }
                        }
                        // If nothing is selected, ensure gizmo is rendered, and selectionable etc
                        else if (m_CurrentSelected == null)
                        {
                            MGizmo.EGizmoRenderable = true;
                            MGizmo.EGizmoUpdatable = true;
                            if (m_RAJoint)
                                m_RigidActor.m_SelectionEnabled = true;
                            else
                                MEditor.SelectionEnabled = true;
                        }
                    }

                    // A selected plane follows our gizmo. Translating stores the world point and
                    // maps it back through the inverse world matrix; for a joint at (0,5,0) with
                    // no rotation, a gizmo at (0,9,0) gives Point (0,4,0). Rotating applies the
                    // gizmo rotation to a frame that looks along the normal and takes its up
                    // vector. The early return skips UserUpdateGizmo.
                    if (m_CurrentSelected != null)
                    {
                        if (m_CurrentSelected is LimitPlane)
                        {
                            LimitPlane lim = m_CurrentSelected as LimitPlane;

                            MMatrix mat = new MMatrix();
                            mat.m3 = lim.tPoint;

                            if (m_Gizmo.Mode == MGizmoMode.Gizmo_Translate)
                            {
                                m_Gizmo.OnUpdate(mouseDown, x, y, MEditor.GetEditorCamera(), mat);
                                lim.Point = matrix.Inverse() * m_Gizmo.Location;
                                lim.tPoint = m_Gizmo.Location;
                            }
                            else if (m_Gizmo.Mode == MGizmoMode.Gizmo_Rotate)
                            {
                                m_Gizmo.OnUpdate(mouseDown, x, y, MEditor.GetEditorCamera(), mat);

                                MMatrix rotMat = MMatrix.LookToUp(lim.tNormal) * m_Gizmo.Rotation;
                                MVector normal = rotMat.GetUp().Normalized();

                                lim.tNormal = normal;
                                lim.Normal = matrix.Inverse().TransformVector3Matrix3(normal);
                            }

                            ReCreateJoint();
                            return;
                        }
                        else
                        {
							// Selections that are not limit planes are moved by the subclass.
							UserUpdateGizmo(mouseDown, x, y);
                        }
                    }
                }
                else
                {
                    // Take away our reference to the selected joint, when it gets unselected
                    // cause it means the joint has been either totally unselected,
                    // or another actor has been selker
                    if (m_WasSelected)
                    {
                        // The shared selector state is cleared only while this joint is still
                        // current, because another joint may already have claimed it.
                        if (s_CurrentJoint == this)
                        {
                            ActorsSelector.JointUnSelected();
                            s_CurrentJoint = null;
                        }


                        m_WasSelected = false;

                        ReCreateJoint();
                    }
                }
            }
        }
    }

	/// <summary>
	/// Hook for subclasses to move their own selection with the gizmo; the base version does
	/// nothing.
	/// </summary>
	protected virtual void UserUpdateGizmo(bool mouseDown, int x, int y)
	{
    }

    /// <summary>
    /// Draws the marker only in the editor, and only for rigid-actor joints. With the simulation
    /// stopped, the model is scaled by FramesSize/90 (so 45 gives 0.5) and placed at raMat times
    /// Location. While it runs, Location and Rotation are already world values.
    /// </summary>
    public override void OnRender(MCamera camera)
    {
        if (MHelpers.IsGameApp())
            return;
        if (MyModel != null)
        {
            if (MyWorld != null)
            {
                if (m_RAJoint)
                {
                    if (MNxPhysics.SimulationStopped)
                    {
                        MMatrix scaleMat = new MMatrix();
                        float scale = m_RigidActor.FramesSize / 90.0f;

                        scaleMat.m0.x = scale;
                        scaleMat.m1.y = scale;
                        scaleMat.m2.z = scale;

                        MMatrix raMat = new MMatrix();
                        m_RigidActor.Rotation.Copy(raMat);
                        m_RigidActor.Location.Copy(raMat.m3);

                        MyModel.SetTransform(Rotation * m_RigidActor.Rotation * scaleMat, raMat * Location);
                    }
                    else
                    {
                        MyModel.SetTransform(Rotation, Location);
                    }
                    MyModel.Draw(MyWorld);
                }
            }
        }
    }

    /// <summary>
    /// Puts body 1's physics actor into the description: the frame body's actor in rigid-actor
    /// mode, or the whole actor's otherwise, with null clearing it. It then rebuilds the joint and
    /// ends picking.
    /// </summary>
    public virtual void Actor1Changed()
    {
        if (m_RAJoint)
        {
            if (m_RBody1 != null)
            {
                GetNxJointDesc().Actor1 = m_RBody1.m_NxActor;
            }
            else
            {
                GetNxJointDesc().Actor1 = null;
            }
        }
        else
        {
            if (m_Actor1 != null)
            {
                GetNxJointDesc().Actor1 = m_Actor1.GetNxActor();
            }
            else
            {
                GetNxJointDesc().Actor1 = null;
            }
        }

        ReCreateJoint();
        
        ActorsSelector.State = ActorSelectionState.None;
    }

    /// <summary>
    /// Same steps as Actor1Changed, applied to body 2 and the description's second actor.
    /// </summary>
    public virtual void Actor2Changed()
    {
        if (m_RAJoint)
        {
            if (m_RBody2 != null)
            {
                GetNxJointDesc().Actor2 = m_RBody2.m_NxActor;
            }
            else
            {
                GetNxJointDesc().Actor2 = null;
            }
        }
        else
        {
            if (m_Actor2 != null)
            {
                GetNxJointDesc().Actor2 = m_Actor2.GetNxActor();
            }
            else
            {
                GetNxJointDesc().Actor2 = null;
            }
        }
        

        ReCreateJoint();

        ActorsSelector.State = ActorSelectionState.None;
    }

    // Fills the joint description with the required actor references - called during creation
    protected void FillDesc()
    {
        // Unlike Actor1Changed, this writes only sources that are not null, so an actor already in
        // the description stays when none is found. In rigid-actor mode a frame body is preferred
        // over a whole actor.
        if (m_RAJoint)
        {
            if (m_RBody1 != null && m_RBody1.m_NxActor != null)
            {
                GetNxJointDesc().Actor1 = m_RBody1.m_NxActor;
            }
            else if (m_Actor1 != null && m_Actor1.GetNxActor() != null)
            {
                GetNxJointDesc().Actor1 = m_Actor1.GetNxActor();
            }
            if (m_RBody2 != null && m_RBody2.m_NxActor != null)
            {
                GetNxJointDesc().Actor2 = m_RBody2.m_NxActor;
            }
            else if (m_Actor2 != null && m_Actor2.GetNxActor() != null)
            {
                GetNxJointDesc().Actor2 = m_Actor2.GetNxActor();
            }
            MMatrix matrix = new MMatrix();
            m_RigidActor.Rotation.Copy(matrix);
            m_RigidActor.Location.Copy(matrix.m3);

            // The anchor is the local Location passed through the actor's full matrix; the axis is
            // the up vector turned by the actor's rotation only.
            GetNxJointDesc().GlobalAnchor = matrix * Location;
            GetNxJointDesc().GlobalAxis = m_RigidActor.Rotation.TransformVector3Matrix3(Rotation.GetUp().Normalized());
        }
        else
        {
            if (m_Actor1 != null)
            {
                GetNxJointDesc().Actor1 = m_Actor1.GetNxActor();
            }
            if (m_Actor2 != null)
            {
                GetNxJointDesc().Actor2 = m_Actor2.GetNxActor();
            }

            GetNxJointDesc().GlobalAnchor = Location;
            GetNxJointDesc().GlobalAxis = Rotation.GetUp().Normalized();
        }
    }

    public override void SimulationReset()
    {
        // Used when changing simulation reset - since we change original location
        m_OriginalLocation.Copy(Location);
        // The current pose becomes the new snapshot that Tick restores while the simulation is
        // stopped.
        m_OriginalRotation.Copy(Rotation);

        ReCreateJoint();
    }

    /// <summary>
    /// Subclasses may return their own joint here; the base returns the m_Joint that ReCreateJoint
    /// sets.
    /// </summary>
    protected virtual MNxJoint GetNxJoint()
    {
        return m_Joint;
    }
    public virtual void SetFlags(UInt32 flags)
    {
        GetNxJointDesc().Flags = flags;
    }
    /// <summary>
    /// GetNxJointDesc must return a description here, because SetFlags uses it before the try
    /// block. The order is: set the flags, destroy the old joint in the scene that matches
    /// UseFxScene, create a new one if the description is valid, then re-add the limit planes. A
    /// failure while creating drops the selection, both actors and their GUIDs.
    /// </summary>
    public virtual void ReCreateJoint()
    {
        UInt32 flags = GetJointFlags();

        if (CollisionEnabled)
            flags |= (UInt32)NX_JOINT_FLAGS.NX_JF_COLLISION_ENABLED;

        SetFlags(flags);

        try
        {
            // Destroy the joint if is already exists - since we are re-creating it
            try
            {
                // Errors while destroying are swallowed so that creation still runs.
                if (m_Joint != null)
                {
                    if (m_RigidActor != null && m_RigidActor.UseFxScene)
                        MNxPhysics.DestroyNxJointFx(m_Joint);
                    else
                        MNxPhysics.DestroyNxJoint(m_Joint);
                }
            }
            catch { }
            m_Joint = null;

            // An invalid description, such as one with a missing actor, leaves m_Joint null.
            if (GetNxJointDesc().Valid)
            {
                if (m_RigidActor != null && m_RigidActor.UseFxScene)
                    m_Joint = MNxPhysics.CreateNxJointFx(GetNxJointDesc());
                else
                    m_Joint = MNxPhysics.CreateNxJoint(GetNxJointDesc());

                ReCreateLimitPlanes();
            }
        }
        catch
        {
            m_CurrentSelected = null;
            m_Actor1 = null;
            m_Actor2 = null;
            ZeroActor1GUID();
            ZeroActor2GUID();

            m_Joint = null;
        }
    }

    /// <summary>
    /// Called on a click that hits no limit plane while no plane is selected; start and end are the
    /// pick ray.
    /// </summary>
    protected virtual void UserCheck(MVector start, MVector end)
    {
        // for user implementation override
    }

    /// <summary>
    /// The base returns null; subclasses return their joint description.
    /// </summary>
    public virtual MNxJointDesc GetNxJointDesc()
    {
        return null;
    }

    /// <summary>
    /// Tests the ray against the actor's world bounding box, or against a 2-unit cube around its
    /// location when it has no model. A null actor returns false.
    /// </summary>
    protected bool CheckActor(MActor actor, MVector start, MVector end)
    {
        if (actor == null)
            return false;

        MModel mod = actor.MyModel;
        MVector max = actor.Location + new MVector(1.0f, 1.0f, 1.0f);
        MVector min = actor.Location + new MVector(-1.0f, -1.0f, -1.0f);
        if (mod != null)
        {
            min = mod.GetWorldBBoxMin();
            max = mod.GetWorldBBoxMax();
        }

        return MEditor.CheckBox(min, max, start, end);
    }

    /// <summary>
    /// Runs only in editor mode with editor graphics on, and needs a world unless in rigid-actor
    /// mode. When selected, it draws lines from the joint to body 1 in green and to body 2, the
    /// limit planes, and the gizmo if something is picked; the type label is drawn after that.
    /// </summary>
    public override void PostRender(MCamera camera)
    {
        if (MHelpers.EditorMode == false || MyWorld == null && m_RAJoint == false || MEditor.DrawEditorGraphics == false)
            return;

        if (IsSelected || m_Selected)
        {

            MCanvas.InitLine3D();

            ActorsSelector.OnPostRender(MyWorld, camera);

            if (m_RAJoint)
            {
                MMatrix raMat = new MMatrix();
                m_RigidActor.Rotation.Copy(raMat);
                m_RigidActor.Location.Copy(raMat.m3);

                // With the simulation stopped, the joint's world position is raMat times Location.
                // While it runs, Location is already in world space, and the bodies' baked
                // transforms give their positions.
                if (MNxPhysics.SimulationStopped)
                {
                    if (m_RBody1 != null && m_RBody1.m_NxShape != null)
                    {
                        MCanvas.Line3D(raMat * Location, m_RBody1.m_NxShape.GlobalPosition, ActorsSelector.greenColor);
                    }
                    else if (m_Actor1 != null && m_Actor1.GetNxActor() != null)
                    {
                        MCanvas.Line3D(raMat * Location, m_Actor1.GetNxActor().Position, ActorsSelector.greenColor);
                    }

                    if (m_RBody2 != null && m_RBody2.m_NxShape != null)
                    {
                        MCanvas.Line3D(raMat * Location, m_RBody2.m_NxShape.GlobalPosition, ActorsSelector.redColor);
                    }
                    else if (m_Actor2 != null && m_Actor2.GetNxActor() != null)
                    {
                        MCanvas.Line3D(raMat * Location, m_Actor2.GetNxActor().Position, ActorsSelector.greenColor);
                    }
                }
                else
                {
                    if (m_RBody1 != null)
                    {
                        MCanvas.Line3D(Location, m_RBody1.m_BakedTransform.m3, ActorsSelector.greenColor);
                    }

                    if (m_RBody2 != null)
                    {
                        MCanvas.Line3D(Location, m_RBody2.m_BakedTransform.m3, ActorsSelector.redColor);
                    }
                }
            }
            else
            {
                if (m_Actor1 != null)
                {
                    MCanvas.Line3D(Location, m_Actor1.Location, ActorsSelector.greenColor);
                }
                if (m_Actor2 != null)
                {
                    MCanvas.Line3D(Location, m_Actor2.Location, ActorsSelector.redColor);
                }
            }

            MNxJoint joint = GetNxJoint();
            if (joint != null)
            {
                if (MNxPhysics.SimulationStopped)
                {
                    // Each plane is drawn as a square with corners at ±1 in the plane's local XY,
                    // turned to face its normal and moved to its world point, plus a line along
                    // the normal.
                    MVector[] pts = new MVector[4];
                    MMatrix rMat = new MMatrix();

                    for (int i = 0; i < pts.Length; i++)
                        pts[i] = new MVector();

                    foreach (LimitPlane plane in m_LimitPlanes)
                    {
                        // The corners are reset for each plane because the loop below overwrites
                        // them in place.
                        pts[0].Set(-1.0f, 1.0f, 0.0f);
                        pts[1].Set(1.0f, 1.0f, 0.0f);
                        pts[2].Set(1.0f, -1.0f, 0.0f);
                        pts[3].Set(-1.0f, -1.0f, 0.0f);

                        rMat.FromNormal(plane.tNormal);

                        MCanvas.Line3D(plane.tPoint, plane.tPoint + plane.tNormal, ActorsSelector.redColor);

                        for (int i = 0; i < pts.Length; i++)
                            pts[i] = rMat.TransformVector3Matrix3(pts[i]) + plane.tPoint;

                        // The selected plane is drawn in green and the others in yellow.
                        uint color = ActorsSelector.yellowColor;
                        if (m_CurrentSelected == plane)
                        {
                            color = ActorsSelector.greenColor;
                        }
                        MCanvas.Line3D(pts[0], pts[1], color);
                        MCanvas.Line3D(pts[1], pts[2], color);
                        MCanvas.Line3D(pts[2], pts[3], color);
                        MCanvas.Line3D(pts[3], pts[0], color);
                    }
                }
            }

            MCanvas.EndLine3D();

            if (m_CurrentSelected != null)
            {
                m_Gizmo.OnRender();
            }
        }

		{
			// A standalone joint always gets its label; a rigid-actor joint gets one only when its
			// owning actor is selected or missing.
			if (!m_RAJoint || m_RigidActor == null || m_RigidActor.IsSelected)
			{
                MVector pos = new MVector();
				if (m_RAJoint)
				{
					// Don't use CombinedTransformationMatrix as its only updated within ticks
					// and we want the actual location of the dummy joint when not in the sim, in the same frame
                    if (MNxPhysics.SimulationStopped)
					    pos = m_RigidActor.Location + m_RigidActor.Rotation * Location;
                    else
                        Location.Copy(pos);
				}
				else
					Location.Copy(pos);
				DrawText(GetType().Name,pos,ActorsSelector.greenColor);
			}
		}
        
    }

    /// <summary>
    /// Draws only when the projected depth is strictly between 0 and 1, so points outside the depth
    /// range get no text.
    /// </summary>
    public static void DrawText(string text, MVector location, uint color)
    {
        MVector project = MEditor.Project(location);

        if (project.z < 1.0f && project.z > 0.0f)
        {
            MCanvas.TextCenteredf(MCanvas.SmallFont,
                          color,
                          (int)project.x,
                          (int)project.y,
                          text);
        }
    }

    /// <summary>
    /// A null world destroys the joint and, in the editor, clears the selector. A non-null world
    /// rebuilds the joint. The base call runs last in both cases.
    /// </summary>
    protected override void SetWorld(MWorld world)
    {
        if (world == null)
        {
            // Destroy and set null - world is null, we dont need one:)
            if (m_Joint != null)
            {
                if (m_RigidActor != null && m_RigidActor.UseFxScene)
                    MNxPhysics.DestroyNxJointFx(m_Joint);
                else
                    MNxPhysics.DestroyNxJoint(m_Joint);

                m_Joint = null;

            }
            if(!MHelpers.IsGameApp())
                ActorsSelector.JointUnSelected();
        }
        else
        {
            ReCreateJoint();
        }
        // NOTE - normally, the actors world is set during the next Tick
        base.SetWorld(world);
    }
    /// <summary>
    /// Public entry point to the protected DisposeResources.
    /// </summary>
    public void CallDisposeResources()
    {
        DisposeResources();
    }
    /// <summary>
    /// Destroys the joint in the scene that matches UseFxScene before the base cleanup runs.
    /// </summary>
    protected override void DisposeResources()
    {
        if (m_Joint != null)
        {
            if (m_RigidActor != null && m_RigidActor.UseFxScene)
                MNxPhysics.DestroyNxJointFx(m_Joint);
            else
                MNxPhysics.DestroyNxJoint(m_Joint);
            m_Joint = null;
        }

        base.DisposeResources();
    }
}
