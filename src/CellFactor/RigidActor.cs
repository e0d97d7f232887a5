/*
 * Attaches physics rigid bodies and joints to the frames of a model and lets the editor create,
 * place and save them. The Data setter parses serialized text into pending bodies and joints.
 * CreateFramesList, which Tick calls while no model exists, loads the model, wraps each frame in a
 * FrameItem and links the pending bodies to frames by name. Each Tick handles editor picking and
 * gizmo moves and ticks the joints. OnRender copies body poses into frames and hit-tests the
 * mouse, and PostRender draws the frame boxes. StartPhysicsControl and StopPhysicsControl switch
 * the bodies between simulated and kinematic, and the static editor controls act on the actor that
 * WhenSelected stored in m_CurrentActor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections;
using ScriptingSystem;
using System.Collections.Generic;

namespace CellFactor
{
    /// <summary>
    /// An actor whose model frames can each carry one FrameRigidBody and which owns a list of
    /// joints between those bodies or other actors. The static half is editor UI shared by all
    /// instances. The instance half keeps the frames, bodies, joints and physics state of one
    /// actor.
    /// </summary>
    [Browsable(true)]
    public class RigidActor : MActor
    {
        #region Editor Static Properties
        /// <summary>
        /// Toolbar holding the shape, joint, remove and freeze buttons. It is created only outside
        /// the game app, and WhenSelected and WhenUnSelect show and hide it.
        /// </summary>
        public static ToolStrip m_ToolBar = null;
        /// <summary>
        /// Shape buttons: each replaces the rigid body of the selected frame with a fresh body of
        /// that kind.
        /// </summary>
        public static ToolStripButton m_BoxButton = null;
        public static ToolStripButton m_CapsuleButton = null;
        public static ToolStripButton m_RevButton = null;
        public static ToolStripButton m_SphericalButton = null;
        public static ToolStripButton m_FixedButton = null;
        public static ToolStripButton m_D6Button = null;
        public static ToolStripButton m_CopyJointButton = null;
        public static ToolStripButton m_SphereButton = null;
        public static ToolStripButton m_KinematicBoxButton = null;
        /// <summary>
        /// Toggle for copy mode. Its handler flips Checked by hand because CheckOnClick is not set.
        /// </summary>
        public static ToolStripButton m_CopyButton = null;
        /// <summary>
        /// Drop-down that groups the joint creation buttons and the Copy Joint button.
        /// </summary>
        public static ToolStripDropDownButton m_JointsMenu = null;

        /// <summary>
        /// Written only by ShowEditor. The click handlers read m_CurrentActor instead.
        /// </summary>
        public static RigidActor m_CurrentSelected = null;

        /// <summary>
        /// Found by walking two parents up from the general property grid, so it depends on that
        /// editor layout. The Frames and Joints tabs are added to it.
        /// </summary>
        public static TabControl m_TabControl = null;
        public static ListView m_ListControl = null;
        public static TabPage m_TabPage = null;
        public static TabPage m_TabPage1 = null;
        /// <summary>
        /// Tree of the current actor's model frames. Each node's Tag holds the matching FrameItem,
        /// or null when no FrameItem has that frame name.
        /// </summary>
        public static TreeView m_FramesTree = null;
        /// <summary>
        /// The actor whose editor UI is live. WhenSelected sets it and WhenUnSelect clears it, and
        /// every static handler checks it for null before doing anything.
        /// </summary>
        public static RigidActor m_CurrentActor = null;

        /// <summary>
        /// Trackbar from 0 to 500 that scales the frame boxes. A value of 100 means a half-size of
        /// 0.1 on each axis.
        /// </summary>
        public static TrackBar m_BoxSize = null;
        /// <summary>
        /// When checked, PostRender orients the gizmo of a selected frame by its physics actor's
        /// orientation instead of world axes.
        /// </summary>
        public static ToolStripButton m_LocalSpace = null;

        /// <summary>
        /// Floating window that mirrors the general property grid. The Properties button shows and
        /// hides it.
        /// </summary>
        public static Form m_PropsForm = null;
        public static PropertyGrid m_PropertyGrid = null;
        public static ToolStripButton m_Props = null;

        /// <summary>
        /// Re-entry guard. Setting GeneralPropertyGrid.SelectedObject inside its own
        /// SelectedObjectsChanged handler raises the event again, and while this is true the nested
        /// call skips the redirect.
        /// </summary>
        static bool fromSelect = false;

        /// <summary>
        /// Static, so copy mode is shared by all actors. While it is true, the next frame the user
        /// picks in the tree or viewport gives its body to the selected frame, and the flag is
        /// cleared after that one attempt.
        /// </summary>
        static bool m_CopyFrameRigidBody = false;

        /// <summary>
        /// Half-size box of 0.1 used to hit-test joints. OnRender scales it by FramesSize / 90, so
        /// a FramesSize of 180 gives 0.2.
        /// </summary>
        static MVector tinyBoxMin = new MVector(-0.1f, -0.1f, -0.1f);
        static MVector tinyBoxMax = new MVector(0.1f, 0.1f, 0.1f);

        /// <summary>
        /// Frame hit-test and draw box. It stays at plus or minus 1 until the trackbar value
        /// changes, and m_BoxSize_ValueChanged then sets it to 0.1 × Value / 100.
        /// </summary>
        static MVector tboxMin = new MVector(-1.0f, -1.0f, -1.0f);
        static MVector tboxMax = new MVector(1.0f, 1.0f, 1.0f);


        /// <summary>
        /// Builds the properties window and its grid once. Later calls do nothing because the form
        /// reference is kept.
        /// </summary>
        public static void CreatePropForm()
        {
            if (m_PropsForm == null)
            {
                m_PropsForm = new Form();
                m_PropsForm.Text = "Properties Form";
                // Walks six parents up from the render panel to reach the editor's main window. If
                // that control is not a Form, the cast gives null and the window has no owner.
                Control parent = MEditor.RenderPanel.Parent.Parent.Parent.Parent.Parent.Parent;

                m_PropsForm.Owner = parent as Form;
                m_PropsForm.Width = 100;
                m_PropsForm.Height = 140;
                m_PropsForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                // Closing is intercepted so the window can be reopened with the Properties button
                // instead of being disposed.
                m_PropsForm.FormClosing += new FormClosingEventHandler(m_PropsForm_FormClosing);

                m_PropertyGrid = new PropertyGrid();
                m_PropertyGrid.Dock = DockStyle.Fill;

                m_PropsForm.Controls.Add(m_PropertyGrid);
            }
        }

        /// <summary>
        /// A user close is cancelled and turned into a hide, and the Properties button is unchecked
        /// so its state matches. Other close reasons, such as application exit, go through
        /// unchanged.
        /// </summary>
        static void m_PropsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                m_PropsForm.Hide();
                m_Props.Checked = false;
            }
        }


        #endregion


        #region Editor UI Init
        /// <summary>
        /// Inits the tool bars when running inside the Editor
        /// </summary>
        static RigidActor()
        {
            // The UI is built only in the editor. In the game app every static control stays null,
            // so code that also runs in game, such as PopulateList and the FramesSize setter,
            // checks IsGameApp before touching them.
            if (!MHelpers.IsGameApp())
            {
                // Placed by absolute coordinates. It is added to the toolbar container's content
                // panel further down, after the other controls exist.
                m_ToolBar = new ToolStrip();
                m_ToolBar.Dock = DockStyle.None;
                m_ToolBar.Location = new System.Drawing.Point(363, 22);
                m_ToolBar.TabIndex = 9;

                ToolStripLabel label = new ToolStripLabel("Shapes:");
                m_ToolBar.Items.Add(label);


                // Each shape button gets a handler that destroys any body on the selected frame
                // and creates the new shape there.
                m_BoxButton = new ToolStripButton("Box");
                m_BoxButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_BoxButton.Click += new EventHandler(m_BoxButton_Click);
                m_ToolBar.Items.Add(m_BoxButton);

                m_SphereButton = new ToolStripButton("Sphere");
                m_SphereButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_SphereButton.Click += new EventHandler(m_SphereButton_Click);
                m_ToolBar.Items.Add(m_SphereButton);

                m_CapsuleButton = new ToolStripButton("Capsule");
                m_CapsuleButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_CapsuleButton.Click += new EventHandler(m_CapsuleButton_Click);
                m_ToolBar.Items.Add(m_CapsuleButton);

                m_KinematicBoxButton = new ToolStripButton("Kinematic");
                m_KinematicBoxButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_KinematicBoxButton.Click += new EventHandler(m_KinematicBoxButton_Click);
                m_ToolBar.Items.Add(m_KinematicBoxButton);

                // Added to the main toolbar, not the joints menu. Its handler keeps
                // m_CopyFrameRigidBody equal to its Checked state.
                m_CopyButton = new ToolStripButton("Copy");
                m_CopyButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_CopyButton.Click += new EventHandler(m_CopyButton_Click);
                m_ToolBar.Items.Add(m_CopyButton);

                ToolStripSeparator sep = new ToolStripSeparator();
                m_ToolBar.Items.Add(sep);

                m_JointsMenu = new ToolStripDropDownButton("Joints");
                m_ToolBar.Items.Add(m_JointsMenu);

                // The joint buttons share one pattern: create the joint for m_CurrentActor, name
                // it, place it at local (0,1,0) and select it.
                m_RevButton = new ToolStripButton("Revolute");
                m_RevButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_RevButton.Click += new EventHandler(m_RevButton_Click);
                m_JointsMenu.DropDownItems.Add(m_RevButton);

                m_SphericalButton = new ToolStripButton("Spherical");
                m_SphericalButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_SphericalButton.Click += new EventHandler(m_SphericalButton_Click);
                m_JointsMenu.DropDownItems.Add(m_SphericalButton);

                m_FixedButton = new ToolStripButton("Fixed");
                m_FixedButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_FixedButton.Click += new EventHandler(m_FixedButton_Click);
                m_JointsMenu.DropDownItems.Add(m_FixedButton);

                m_D6Button = new ToolStripButton("6DOF Joint");
                m_D6Button.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_D6Button.Click += new EventHandler(m_D6Button_Click);
                m_JointsMenu.DropDownItems.Add(m_D6Button);

                // Duplicates the selected joint's type and settings through JointsEditor.Clone.
                m_CopyJointButton = new ToolStripButton("Copy Joint");
                m_CopyJointButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_CopyJointButton.Click += new EventHandler(m_CopyJointButton_Click);
                m_JointsMenu.DropDownItems.Add(m_CopyJointButton);

                // Sits on the main toolbar. It moves the selected joint to the midpoint of its two
                // attached bodies.
                ToolStripButton m_JointMid = new ToolStripButton("Position Joint");
                m_JointMid.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_JointMid.Click += new EventHandler(m_JointMid_Click);
                m_ToolBar.Items.Add(m_JointMid);


                ToolStripSeparator sep2 = new ToolStripSeparator();
                m_ToolBar.Items.Add(sep2);

                // Deletes the selected frame's body or the selected joint, depending on what
                // m_SelectedObject holds.
                ToolStripButton removeButton = new ToolStripButton("Remove");
                removeButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                removeButton.Click += new EventHandler(m_RemoveButton_Click);
                m_ToolBar.Items.Add(removeButton);


                ToolStripSeparator sep3 = new ToolStripSeparator();
                m_ToolBar.Items.Add(sep3);


                // Makes the current physics poses of bodies and joints their new rest poses
                // relative to the actor.
                ToolStripButton freezeButton = new ToolStripButton("Freeze");
                freezeButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                freezeButton.Click += new EventHandler(m_Freeze_Click);
                m_ToolBar.Items.Add(freezeButton);



                // CheckOnClick lets the button keep its own toggled state. Only PostRender reads
                // it.
                m_LocalSpace = new ToolStripButton("Local Space");
                m_LocalSpace.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_LocalSpace.CheckOnClick = true;
                m_ToolBar.Items.Add(m_LocalSpace);
                #region Trackbars

                // Value is set before the ValueChanged handler is attached, so no event fires here
                // and tboxMin and tboxMax keep their start values.
                m_BoxSize = new TrackBar();
                m_BoxSize.Maximum = 500;
                m_BoxSize.Value = 100;
                m_BoxSize.ValueChanged += new EventHandler(m_BoxSize_ValueChanged);
                m_BoxSize.Visible = false;
                // Sized and coloured to blend with the toolbar row it sits beside.
                m_BoxSize.Height = m_ToolBar.Height - 14;
                m_BoxSize.BackColor = MEditor.ToolBarsContainer.ContentPanel.BackColor;
                m_BoxSize.Width = 70;
                // The trackbar's Left is set later, once the toolbar has been added and its width
                // is known.
                MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_BoxSize);
                m_BoxSize.Top = m_ToolBar.Top;
                #endregion

                // The tab pages are appended after the tabs already in the editor's tab control.
                // Page 0 stays the general one, and WhenUnSelect switches back to it.
                m_TabControl = MEditor.GeneralPropertyGrid.Parent.Parent as TabControl;
                m_TabPage = new TabPage("Frames");
                m_TabControl.TabPages.Add(m_TabPage);

                m_TabPage1 = new TabPage("Joints");
                m_TabControl.TabPages.Add(m_TabPage1);


                // Clicks on tree nodes go to m_FramesTree_NodeMouseClick. HideSelection false
                // keeps the selected frame highlighted when focus moves to the viewport.
                m_FramesTree = new TreeView();
                m_FramesTree.Dock = DockStyle.Fill;
                m_FramesTree.NodeMouseClick += new TreeNodeMouseClickEventHandler(m_FramesTree_NodeMouseClick);
                m_FramesTree.HideSelection = false;
                m_TabPage.Controls.Add(m_FramesTree);
                m_TabPage.Hide();


                // Three columns per joint: its name and what each side is attached to.
                // PopulateList rebuilds the rows.
                m_ListControl = new ListView();
                m_ListControl.Dock = DockStyle.Fill;
                m_ListControl.HideSelection = false;
                m_ListControl.Columns.Add("Joint");
                m_ListControl.Columns.Add("Actor 1");
                m_ListControl.Columns.Add("Actor 2");
                m_ListControl.View = View.Details;
                m_ListControl.FullRowSelect = true;
                m_ListControl.GridLines = true;
                m_ListControl.SelectedIndexChanged += new EventHandler(m_ListControl_SelectedIndexChanged);
                m_TabPage1.Controls.Add(m_ListControl);
                m_TabPage1.Hide();


                // Lets the shared grid show a frame's linked body instead of the FrameItem itself,
                // and keeps the properties window in step.
                MEditor.GeneralPropertyGrid.SelectedObjectsChanged += new EventHandler(GeneralPropertyGrid_SelectedObjectsChanged);

                MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_ToolBar);

                // Puts the trackbar 3 pixels to the right of the toolbar's right edge.
                m_BoxSize.Left = m_ToolBar.Left + m_ToolBar.Width + 3;

                // Stays hidden until an actor is selected.
                m_ToolBar.Visible = false;


                CreatePropForm();
                // Takes the sixth control of the content panel as a ToolStrip and appends the
                // Properties button to it. The cast gives null if that control is some other type.
                ToolStrip rTB = MEditor.ToolBarsContainer.ContentPanel.Controls[5] as ToolStrip;
                m_Props = new ToolStripButton("Properties");
                m_Props.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_Props.CheckOnClick = true;
                m_Props.Click += new EventHandler(m_Props_Click);
                rTB.Items.Add(m_Props);

            }
        }


        /// <summary>
        /// Same flow as the other joint buttons. The name is computed before the joint joins
        /// m_Joints so it is not counted against itself. The previously selected joint loses its
        /// highlight, and setting the grid's SelectedObject raises
        /// GeneralPropertyGrid_SelectedObjectsChanged.
        /// </summary>
        static void m_D6Button_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
            {
                D6Joint joint = new D6Joint(m_CurrentActor.MyWorld, m_CurrentActor);
                joint.Name = GetName(joint);
                joint.Location = new MVector(0.0f, 1.0f, 0.0f);
                m_CurrentActor.m_Joints.Add(joint);
                m_CurrentActor.PopulateList();
                if (m_CurrentActor.m_SelectedObject is JointsEditor)
                    (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                m_CurrentActor.m_SelectedObject = joint;
                (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = true;
                // Turns off the editor's own actor picking so clicks in the viewport go to this
                // actor's frames and joints.
                MEditor.SelectionEnabled = false;
                MEditor.GeneralPropertyGrid.SelectedObject = joint;
            }
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked when Click runs, so Checked is the new state.
        /// </summary>
        static void m_Props_Click(object sender, EventArgs e)
        {

            if (m_Props.Checked)
                m_PropsForm.Show();
            else
                m_PropsForm.Hide();


        }

        /// <summary>
        /// Both corners scale the 0.1 base box by Value / 100. For example, Value 250 gives tboxMax
        /// (0.25,0.25,0.25) and tboxMin (-0.25,-0.25,-0.25).
        /// </summary>
        static void m_BoxSize_ValueChanged(object sender, EventArgs e)
        {
            tboxMax = (new MVector(0.1f, 0.1f, 0.1f)) * ((float)m_BoxSize.Value / 100.0f);
            tboxMin = (new MVector(0.1f, 0.1f, 0.1f)) * (-((float)m_BoxSize.Value / 100.0f));

            // The FramesSize setter only accepts 0 to 499, so a trackbar value of 500 still
            // resizes the boxes but leaves FramesSize unchanged. Writing back the same value does
            // not raise ValueChanged again.
            if (m_CurrentActor != null)
                m_CurrentActor.FramesSize = m_BoxSize.Value;

        }

        /// <summary>
        /// When the actor has a selection, the grid is redirected: a FrameItem is replaced by its
        /// linked body, and any other object is shown as is. A FrameItem without a body leaves the
        /// grid as it is.
        /// </summary>
        static void GeneralPropertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
                if (m_CurrentActor.m_SelectedObject != null)
                    if (!fromSelect)
                    {
                        // Setting SelectedObject below re-enters this handler, and the flag makes
                        // that nested call skip to the mirroring step.
                        fromSelect = true;
                        if (m_CurrentActor.m_SelectedObject is FrameItem)
                        {
                            if ((m_CurrentActor.m_SelectedObject as FrameItem).m_LinkedRBody != null)
                                MEditor.GeneralPropertyGrid.SelectedObject = (m_CurrentActor.m_SelectedObject as FrameItem).m_LinkedRBody;
                        }
                        else
                            MEditor.GeneralPropertyGrid.SelectedObject = m_CurrentActor.m_SelectedObject;

                        fromSelect = false;

                    }

            // Runs whether or not an actor is current, so the properties window always mirrors the
            // general grid.
            m_PropertyGrid.SelectedObject = MEditor.GeneralPropertyGrid.SelectedObject;
            m_PropertyGrid.Refresh();
        }

        /// <summary>
        /// Re-bases the rest pose on the current simulated pose, so a later reset or restart starts
        /// from where the bodies now are.
        /// </summary>
        static void m_Freeze_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
            {
                // The matrix named identity receives the actor's rotation and location. After the
                // inverse below it maps world space into actor space.
                MMatrix identity = new MMatrix();
                m_CurrentActor.Rotation.Copy(identity);
                m_CurrentActor.Location.Copy(identity.m3);
                identity = identity.Inverse();
                FrameRigidBody body;
                // Only bodies that have a physics actor are updated. Frames without one keep their
                // stored pose.
                foreach (FrameItem frame in m_CurrentActor.m_Frames)
                {
                    if (frame.m_LinkedRBody != null)
                        if (frame.m_LinkedRBody.m_NxActor != null)
                        {
                            body = frame.m_LinkedRBody;
                            // Stores the body's world position and orientation as actor-relative
                            // values in m_OriginalLocation and m_OriginalRotation.
                            body.m_OriginalLocation = identity * body.m_NxActor.Position;
                            body.m_OriginalRotation = body.m_NxActor.Orientation * identity;
                        }
                }


                // Joints get the same re-basing from their live physics joint. The rotation is
                // rebuilt from the global axis with LookTowards, so only the axis direction is
                // kept.
                foreach (JointsEditor joint in m_CurrentActor.m_Joints)
                {
                    if (joint.m_Joint != null)
                    {
                        joint.m_OriginalLocation = identity * joint.m_Joint.GlobalAnchor;
                        joint.m_OriginalRotation = MMatrix.LookTowards(joint.m_Joint.GlobalAxis) * (identity.GetRotationMatrix());
                    }
                }
            }

        }

        /// <summary>
        /// Centres the selected joint between its two attachments. Each side uses the attached
        /// body's shape position, or otherwise the other actor's physics position.
        /// </summary>
        static void m_JointMid_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_CurrentActor != null)
                {
                    if (m_CurrentActor.m_SelectedObject is JointsEditor)
                    {
                        JointsEditor joint = m_CurrentActor.m_SelectedObject as JointsEditor;

                        MVector fPos = null;
                        if (joint.m_RBody1 != null && joint.m_RBody1.m_NxShape != null)
                            fPos = joint.m_RBody1.m_NxShape.GlobalPosition;
                        else if (joint.m_Actor1 != null && joint.m_Actor1.GetNxActor() != null)
                            fPos = joint.m_Actor1.GetNxActor().Position;

                        MVector sPos = null;
                        if (joint.m_RBody2 != null && joint.m_RBody2.m_NxShape != null)
                            sPos = joint.m_RBody2.m_NxShape.GlobalPosition;
                        else if (joint.m_Actor2 != null && joint.m_Actor2.GetNxActor() != null)
                            sPos = joint.m_Actor2.GetNxActor().Position;

                        // Nothing moves unless both sides resolve to a position.
                        if (fPos != null && sPos != null)
                        {
                            // Worked example: fPos (0,2,0) and sPos (2,2,0) give the world
                            // midpoint (1,2,0).
                            joint.Location = (fPos + sPos) / 2.0f;

                            // fTrans is the owning actor's world transform. Multiplying a
                            // translation-only matrix by its inverse turns the world midpoint into
                            // the actor-local location that joints store. For an unrotated actor
                            // at (1,0,0), the midpoint (1,2,0) becomes (0,2,0).
                            MMatrix fTrans = new MMatrix();
                            joint.m_RigidActor.Rotation.Copy(fTrans);
                            joint.m_RigidActor.Location.Copy(fTrans.m3);

                            MMatrix jTrans = new MMatrix();
                            joint.Location.Copy(jTrans.m3);
                            jTrans *= fTrans.Inverse();
                            joint.Location = jTrans.m3;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Row tags are set by PopulateList to the JointsEditor of each row. Selecting a row makes
        /// that joint the selection and the highlighted joint, and the static
        /// JointsEditor.s_CurrentJoint points at it too.
        /// </summary>
        static void m_ListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
                if (m_ListControl.SelectedItems.Count > 0)
                {
                    if (m_CurrentActor.m_SelectedObject is JointsEditor)
                        (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                    m_CurrentActor.m_SelectedObject = m_ListControl.SelectedItems[0].Tag;
                    JointsEditor.s_CurrentJoint = m_CurrentActor.m_SelectedObject as JointsEditor;

                    (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = true;
                    MEditor.SelectionEnabled = false;
                    MEditor.GeneralPropertyGrid.SelectedObject = m_CurrentActor.m_SelectedObject;
                }
        }

        /// <summary>
        /// Passes the new GUIDs on to every joint
        /// </summary>
        /// <param name="newGuids"></param>
        public override void GUIDS_Update(ArrayList newGuids)
        {
            // Each joint gets the same list and updates whatever identifiers it holds.
            foreach (JointsEditor joint in m_Joints)
                joint.GUIDS_Update(newGuids);
        }

        /// <summary>
        /// Replaces the rigid body of the destination frame with a copy of the given rigid body
        /// </summary>
        /// <param name="destFrame"></param>
        /// <param name="rigidBody"></param>
        protected void CopyFrameRigidBody(FrameItem destFrame, FrameRigidBody rigidBody)
        {
            // A null source does nothing, and the destination keeps its current body.
            if (rigidBody == null)
                return;

            // The old body is destroyed first, so a frame never holds two bodies.
            if (destFrame.m_LinkedRBody != null)
                destFrame.m_LinkedRBody.Destroy();

            FrameRigidBody copy = null;
            // Only shape sizes are carried across: box and kinematic dimensions, sphere radius,
            // capsule radius and height. Other settings start from the new body's defaults.
            if (rigidBody is BoxRigidBody)
            {
                copy = new BoxRigidBody(this, destFrame.m_Frame);
                (copy as BoxRigidBody).m_Dim.Set((rigidBody as BoxRigidBody).m_Box.Dimensions);
            }
            else if (rigidBody is SphereRigidBody)
            {
                copy = new SphereRigidBody(this, destFrame.m_Frame);
                (copy as SphereRigidBody).radius = (rigidBody as SphereRigidBody).m_Sphere.Radius;
            }
            else if (rigidBody is CapsuleRigidBody)
            {
                copy = new CapsuleRigidBody(this, destFrame.m_Frame);
                (copy as CapsuleRigidBody).radius = (rigidBody as CapsuleRigidBody).m_Capsule.Radius;
                (copy as CapsuleRigidBody).height = (rigidBody as CapsuleRigidBody).m_Capsule.Height;
            }
            else if (rigidBody is KinematicRigidBody)
            {
                copy = new KinematicRigidBody(this, destFrame.m_Frame);
                (copy as KinematicRigidBody).m_Dim.Set((rigidBody as KinematicRigidBody).m_Box.Dimensions);
            }

            if (copy == null)
                return;

            // Copy writes the source into its argument, so the new body takes the source's shape
            // offset and shape rotation within its frame.
            rigidBody.m_ShapeLocation.Copy(copy.m_ShapeLocation);
            rigidBody.m_ShapeRotation.Copy(copy.m_ShapeRotation);
            // AddRigidBody computes the rest pose from m_CurrentActor's selected frame. Both
            // callers pass that selected frame as destFrame. The pose argument is not read by that
            // overload.
            AddRigidBody(copy, rigidBody.m_NxShape.GlobalPose);
            destFrame.m_LinkedRBody = copy;
            // Rebuilds the joint list and tree so the "(Linked)" marker and joint attachments
            // match the new body.
            RefreshJoints();
        }

        /// <summary>
        /// Acts on whatever m_SelectedObject holds and then clears it.
        /// </summary>
        static void m_RemoveButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null && m_CurrentActor.m_SelectedObject != null)
            {
                if (m_CurrentActor.m_SelectedObject is FrameItem)
                {
                    FrameItem frame = m_CurrentActor.m_SelectedObject as FrameItem;
                    // Removing the body leaves the frame itself, which can take a new shape later.
                    if (frame.m_LinkedRBody != null)
                    {
                        frame.m_LinkedRBody.Destroy();
                        frame.m_LinkedRBody = null;
                    }
                    // Joints that pointed at the removed body lose that side and are recreated
                    // without it.
                    m_CurrentActor.RefreshJoints();
                }
                else if (m_CurrentActor.m_SelectedObject is JointsEditor)
                {
                    // The joint is detached from the world before it is destroyed and dropped from
                    // m_Joints.
                    JointsEditor joint = m_CurrentActor.m_SelectedObject as JointsEditor;
                    joint.SetActorWorld((MWorld)null);
                    joint.Destroy();
                    // Lets the actor selector drop any pick state held for this joint.
                    ActorsSelector.JointUnSelected();
                    m_CurrentActor.m_Joints.Remove(joint);
                    m_CurrentActor.PopulateList();
                    m_CurrentActor.RefreshJoints();
                }
                m_CurrentActor.m_SelectedObject = null;
            }
        }

        /// <summary>
        /// Toggles copy mode. The next frame picked gives its body to the currently selected frame.
        /// </summary>
        static void m_CopyButton_Click(object sender, EventArgs e)
        {
            m_CopyButton.Checked = !m_CopyButton.Checked;
            m_CopyFrameRigidBody = m_CopyButton.Checked;
        }

        /// <summary>
        /// Replaces the selected frame's body with a default sphere. AddRigidBody builds the
        /// physics object and stores its pose relative to the actor.
        /// </summary>
        static void m_SphereButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null && m_CurrentActor.m_SelectedObject is FrameItem)
            {
                FrameItem frame = m_CurrentActor.m_SelectedObject as FrameItem;
                if (frame.m_LinkedRBody != null)
                    frame.m_LinkedRBody.Destroy();

                SphereRigidBody body = new SphereRigidBody(m_CurrentActor, frame.m_Frame);
                AddRigidBody(body);
                frame.m_LinkedRBody = body;
                m_CurrentActor.RefreshJoints();
            }
        }

        /// <summary>
        /// Same as the sphere button, with a default capsule.
        /// </summary>
        static void m_CapsuleButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null && m_CurrentActor.m_SelectedObject is FrameItem)
            {
                FrameItem frame = m_CurrentActor.m_SelectedObject as FrameItem;
                if (frame.m_LinkedRBody != null)
                    frame.m_LinkedRBody.Destroy();

                CapsuleRigidBody body = new CapsuleRigidBody(m_CurrentActor, frame.m_Frame);
                AddRigidBody(body);
                frame.m_LinkedRBody = body;
                m_CurrentActor.RefreshJoints();
            }
        }

        /// <summary>
        /// Builds a unique name for a new joint out of its type name and a running number
        /// </summary>
        /// <param name="joint"></param>
        /// <returns></returns>
        static string GetName(JointsEditor joint)
        {
            // Looks only at existing names of the form Type_Number for the same runtime type and
            // returns one past the highest number. With RevoluteJoint_0, RevoluteJoint_3 and
            // FixedJoint_1 present, a new revolute joint is named RevoluteJoint_4. With none
            // present it gets _0.
            int highest = -1;
            string typeName = joint.GetType().Name;
            string[] parts;
            int number;
            foreach (JointsEditor existing in m_CurrentActor.m_Joints)
            {
                // Names without exactly one underscore are ignored. A two-part name whose second
                // part is not a number makes Convert.ToInt32 throw a FormatException.
                parts = existing.Name.Split('_');
                if (parts.Length == 2 && typeName == parts[0])
                {
                    number = Convert.ToInt32(parts[1]);
                    if (number > highest)
                        highest = number;
                }
            }
            highest++;
            return typeName + "_" + highest.ToString();
        }

        /// <summary>
        /// Creates a fixed joint in the same way as the other joint buttons.
        /// </summary>
        static void m_FixedButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
            {
                FixedJoint joint = new FixedJoint(m_CurrentActor.MyWorld, m_CurrentActor);
                joint.Name = GetName(joint);
                joint.Location = new MVector(0.0f, 1.0f, 0.0f);
                m_CurrentActor.m_Joints.Add(joint);
                m_CurrentActor.PopulateList();
                if (m_CurrentActor.m_SelectedObject is JointsEditor)
                    (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                m_CurrentActor.m_SelectedObject = joint;
                (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = true;
                MEditor.SelectionEnabled = false;
                MEditor.GeneralPropertyGrid.SelectedObject = joint;
            }
        }

        /// <summary>
        /// Runs only when a joint is selected. The copy starts as a new joint of the same concrete
        /// type and named like any new joint.
        /// </summary>
        static void m_CopyJointButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null && m_CurrentActor.m_SelectedObject is JointsEditor)
            {
                JointsEditor joint = null;
                if (m_CurrentActor.m_SelectedObject is FixedJoint)
                    joint = new FixedJoint(m_CurrentActor.MyWorld, m_CurrentActor);
                else if (m_CurrentActor.m_SelectedObject is RevoluteJoint)
                    joint = new RevoluteJoint(m_CurrentActor.MyWorld, m_CurrentActor);
                else if (m_CurrentActor.m_SelectedObject is SphericalJoint)
                    joint = new SphericalJoint(m_CurrentActor.MyWorld, m_CurrentActor);
                else if (m_CurrentActor.m_SelectedObject is D6Joint)
                    joint = new D6Joint(m_CurrentActor.MyWorld, m_CurrentActor);

                // Name and default location are set before Clone, so whatever Clone copies onto
                // the new joint is applied on top of them.
                joint.Name = GetName(joint);
                joint.Location = new MVector(0.0f, 1.0f, 0.0f);
                m_CurrentActor.m_Joints.Add(joint);
                m_CurrentActor.PopulateList();
                (m_CurrentActor.m_SelectedObject as JointsEditor).Clone(joint);
                (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                // The copy becomes the selection and the source loses its highlight.
                m_CurrentActor.m_SelectedObject = joint;
                (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = true;
                MEditor.SelectionEnabled = false;
                MEditor.GeneralPropertyGrid.SelectedObject = joint;
            }
        }

        /// <summary>
        /// Creates a spherical joint in the same way as the other joint buttons.
        /// </summary>
        static void m_SphericalButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
            {
                SphericalJoint joint = new SphericalJoint(m_CurrentActor.MyWorld, m_CurrentActor);
                joint.Name = GetName(joint);
                joint.Location = new MVector(0.0f, 1.0f, 0.0f);
                m_CurrentActor.m_Joints.Add(joint);
                m_CurrentActor.PopulateList();
                if (m_CurrentActor.m_SelectedObject is JointsEditor)
                    (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                m_CurrentActor.m_SelectedObject = joint;
                (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = true;
                MEditor.SelectionEnabled = false;
                MEditor.GeneralPropertyGrid.SelectedObject = joint;
            }
        }

        /// <summary>
        /// Creates a revolute joint in the same way as the other joint buttons.
        /// </summary>
        static void m_RevButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null)
            {
                RevoluteJoint joint = new RevoluteJoint(m_CurrentActor.MyWorld, m_CurrentActor);
                joint.Name = GetName(joint);
                joint.Location = new MVector(0.0f, 1.0f, 0.0f);
                m_CurrentActor.m_Joints.Add(joint);
                m_CurrentActor.PopulateList();
                if (m_CurrentActor.m_SelectedObject is JointsEditor)
                    (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                m_CurrentActor.m_SelectedObject = joint;
                (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = true;
                MEditor.SelectionEnabled = false;
                MEditor.GeneralPropertyGrid.SelectedObject = joint;
            }
        }

        /// <summary>
        /// A tree click means one of three things. While a joint is selected and the actor selector
        /// is picking an attachment, it fills slot 1 or 2 with the clicked frame's body. In copy
        /// mode it copies the clicked frame's body onto the selected frame. Otherwise it selects
        /// the clicked frame.
        /// </summary>
        static void m_FramesTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (m_CurrentActor != null)
            {
                if (m_CurrentActor.m_SelectedObject is JointsEditor && ActorsSelector.State != ActorSelectionState.None)
                {
                    FrameItem frame = e.Node.Tag as FrameItem;
                    if (frame != null && frame.m_LinkedRBody != null)
                    {
                        if (ActorsSelector.State == ActorSelectionState.SelectingActor1)
                            ActorsSelector.m_Actor1 = frame.m_LinkedRBody;
                        else
                            ActorsSelector.m_Actor2 = frame.m_LinkedRBody;
                    }
                }
                else
                {
                    // Copy mode applies only when a frame is selected. The flag is cleared before
                    // checking the source, so a click on a frame without a body still ends copy
                    // mode.
                    if (m_CopyFrameRigidBody && m_CurrentActor.m_SelectedObject is FrameItem)
                    {
                        m_CopyFrameRigidBody = false;
                        if ((e.Node.Tag as FrameItem).m_LinkedRBody != null)
                        {
                            m_CopyButton.Checked = false;
                            m_CurrentActor.CopyFrameRigidBody(m_CurrentActor.m_SelectedObject as FrameItem, (e.Node.Tag as FrameItem).m_LinkedRBody);
                        }
                    }
                    else
                    {
                        if (m_CurrentActor.m_SelectedObject is JointsEditor)
                            (m_CurrentActor.m_SelectedObject as JointsEditor).m_Selected = false;

                        // Selecting a frame also turns off editor actor picking so viewport clicks
                        // stay within this actor.
                        m_CurrentActor.m_SelectedObject = e.Node.Tag as FrameItem;
                        MEditor.GeneralPropertyGrid.SelectedObject = m_CurrentActor.m_SelectedObject;
                        MEditor.SelectionEnabled = false;
                    }
                    // Cleared on every path outside attachment picking, so copy mode never
                    // survives a tree click.
                    m_CopyFrameRigidBody = false;
                }
            }
        }

        /// <summary>
        /// Creates the given rigid body on the selected frame and stores its transformation
        /// relative to the current actor
        /// </summary>
        /// <param name="rb"></param>
        static void AddRigidBody(FrameRigidBody rb)
        {
            // The body is rebuilt first. Its rest pose is then the selected frame's world matrix
            // times the inverse actor matrix. For an unrotated actor at (5,0,0) and a frame at
            // (5,2,0), the stored location is (0,2,0).
            rb.ReCreate();
            MMatrix frameTrans = (m_CurrentActor.m_SelectedObject as FrameItem).m_Frame.CombinedTransformationMatrix;
            MMatrix actorTrans = new MMatrix();
            m_CurrentActor.Rotation.Copy(actorTrans);
            m_CurrentActor.Location.Copy(actorTrans.m3);
            MMatrix relative = frameTrans * actorTrans.Inverse();
            rb.m_OriginalRotation = relative.GetRotationMatrix();
            // Copy writes the translation row into m_OriginalLocation.
            relative.m3.Copy(rb.m_OriginalLocation);
            // Refreshes the tree so the frame shows the "(Linked)" suffix.
            m_CurrentActor.PopulateTreeView();
        }

        /// <summary>
        /// Forwards to the single-argument overload. pose is not used.
        /// </summary>
        static void AddRigidBody(FrameRigidBody rb, MMatrix pose)
        {
            AddRigidBody(rb);
        }

        /// <summary>
        /// Replaces the selected frame's body with a default box.
        /// </summary>
        static void m_BoxButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null && m_CurrentActor.m_SelectedObject is FrameItem)
            {
                FrameItem frame = m_CurrentActor.m_SelectedObject as FrameItem;
                if (frame.m_LinkedRBody != null)
                    frame.m_LinkedRBody.Destroy();

                BoxRigidBody body = new BoxRigidBody(m_CurrentActor, frame.m_Frame);
                AddRigidBody(body);
                frame.m_LinkedRBody = body;
                m_CurrentActor.RefreshJoints();
            }
        }

        /// <summary>
        /// Replaces the selected frame's body with a kinematic box.
        /// </summary>
        static void m_KinematicBoxButton_Click(object sender, EventArgs e)
        {
            if (m_CurrentActor != null && m_CurrentActor.m_SelectedObject is FrameItem)
            {
                FrameItem frame = m_CurrentActor.m_SelectedObject as FrameItem;
                if (frame.m_LinkedRBody != null)
                    frame.m_LinkedRBody.Destroy();

                KinematicRigidBody body = new KinematicRigidBody(m_CurrentActor, frame.m_Frame);
                AddRigidBody(body);
                frame.m_LinkedRBody = body;
                m_CurrentActor.RefreshJoints();
            }
        }

        /// <summary>
        /// Disables only the Box button.
        /// </summary>
        static void DisableAll()
        {
            m_BoxButton.Enabled = false;
        }

        /// <summary>
        /// Records the actor in m_CurrentSelected, shows the toolbar and applies DisableAll.
        /// </summary>
        static void ShowEditor(RigidActor actor)
        {
            m_CurrentSelected = actor;
            m_ToolBar.Visible = true;
            DisableAll();
        }

        static void HideEditor()
        {
            m_ToolBar.Visible = false;
        }
        #endregion

        #region Variables
        /// <summary>
        /// The object that is currently under the mouse coursor (which might
        /// not have been selected yet)
        /// </summary>
        public object m_HoverObject = null;

        /// <summary>
        /// Whether this RigidActor takes its model from GetMyModel() instead of loading it
        /// </summary>
        public bool ChangeableActor;

        /// <summary>
        /// The object that is currently selected, can be Either of type FrameItem or JointEditors
        /// </summary>
        object m_SelectedObject = null;

        /// <summary>
        /// list of the model's frames
        /// </summary>
        public List<FrameItem> m_Frames = new List<FrameItem>();

        /// <summary>
        /// list of joints, any joint created is added to this list
        /// </summary>
        List<JointsEditor> m_Joints = new List<JointsEditor>();

        /// <summary>
        /// Rigid bodies read from the data, waiting for their frames to be created
        /// </summary>
        List<FrameRigidBody> m_LoadedItems = new List<FrameRigidBody>();

        /// <summary>
        /// Holder for the frames size, mainly for debugging
        /// </summary>
        int m_FrameSize = 100;

        /// <summary>
        /// The material of this actor
        /// </summary>
        public MNxMaterial MyMaterial = MNxPhysics.GetMaterial((int)MNxPhysics.CreateMaterial(0.67f, 0.22f));

        /// <summary>
        /// The model used instead of loading one from file
        /// </summary>
        public MModel StaticModelToUse;

        /// <summary>
        /// Index into the gore list of the gore to display, -1 for none
        /// </summary>
        public int m_DisplayGoreID = -1;

        /// <summary>
        /// Entries are read as Gore objects, and m_DisplayGoreID indexes this list in OnRender.
        /// </summary>
        public ArrayList m_GoreList = new ArrayList();

        /// <summary>
        /// Per-actor gizmo used to move the selected frame's body or joint. It is set up with the
        /// arc ball off and unit size.
        /// </summary>
        public MGizmo m_Gizmo = new MGizmo();

        /// <summary>
        /// Per-actor gate for viewport picking in Tick. It is turned off after a copy by click, and
        /// turned on again once the mouse is released with a frame selected.
        /// </summary>
        public bool m_SelectionEnabled = true;

        /// <summary>
        /// The actor's world transform, refreshed from Rotation and Location in CreateFramesList
        /// and on each selected editor tick. Joint locations are stored relative to it.
        /// </summary>
        public MMatrix m_BakedTransformation = new MMatrix();


        /// <summary>
        /// Whether this RigidActor's PhysX Simulation is on
        /// </summary>
        bool m_PhysicsControlling = true;

        /// <summary>
        /// whether this RigidActor should use fxscene to create it's collision mesh
        /// </summary>
        bool m_UseFxScene = false;

        /// <summary>
        /// whether this RigidActor doesn't have physics in game app
        /// </summary>
        bool m_NoPhysicsInGameApp = false;

        /// <summary>
        /// whether this RigidActor doesn't have physics in dedicated server
        /// </summary>
        bool m_NoPhysicsInDedicatedServer = false;

        /// <summary>
        /// The collisions group that this actor belongs to.
        /// </summary>
        protected int m_ShapeGroup = 0;

        /// <summary>
        /// Whether the bounding box only depends on bones that contain meshes
        /// </summary>
        protected bool m_BBoxMeshOnly;

        /// <summary>
        /// whether or not this RigidActor's Collision mesh should be created from the collider bone or from the collider bones
        /// </summary>
        bool m_InitCollisionMesh = true;

        /// <summary>
        /// Whether or not this RigidActor is server only
        /// </summary>
        bool m_ServerOnly = true;

        /// <summary>
        /// The distance after which this RigidActor's RigidBodies are turned off and switched back into kneamtic/static bodies
        /// </summary>
        float m_DisableAtDistance = -1.0f;

        /// <summary>
        /// Holds how the collision impulse should be weight in game
        /// </summary>
        float m_GameImpulseCofficient = 1.0f;

        /// <summary>
        /// The name of the model file that was loaded last
        /// </summary>
        string m_LastModelXMLFileName = "";


        /// <summary>
        /// Holds the name of an .xml file to create the RigidActor's frames and RigidBodies from
        /// </summary>
        string m_ModelXMLFileName = "";

        #endregion

        #region Init
        /// <summary>
        /// Creates a Rigid Actor
        /// </summary>
        /// <param name="world"></param>
        public RigidActor(MWorld world)
            : base(world)
        {
            // Starts as a renderable physics actor that ray casts can hit. The lights' inclusion
            // and exclusion lists are honoured by default.
            PhysicsFlags = PHYSICS_FLAGS.PHYSICS_RENDERABLE;
            CollisionFlags = COLLISION_FLAGS.COLLIDES_RAYCAST;

            m_Gizmo.UseArcBall = false;
            m_Gizmo.ObjectSize = 1.0f;
            AllowInclusionExclusionLists = true;
        }

        /// <summary>
        /// Passes through to the base class light flag.
        /// </summary>
        [Description("Whether the lighting on this Actor acknowledges Lights' Inclusion/Exclusion lists.")]
        public bool AllowInclusionExclusionLists
        {
            get
            {
                return AllowLightIncludeExclude;
            }
            set
            {
                AllowLightIncludeExclude = value;
            }
        }

        /// <summary>
        /// Tells the bounding box of the actor to be mesh based or not, mesh based bboxing is ONLY
        /// valid for Hardware skinned models and for skeleton based culling
        /// </summary>
        [Description("Whether this RigidActor's bounding box is only dependent on bones that contain Meshes or whether it's dependent on all Bones (even those without Meshes).")]
        public bool BBoxMeshOnly
        {
            // The setter also updates an already loaded model. CreateFramesList applies the value
            // to models loaded later.
            get
            {
                return m_BBoxMeshOnly;
            }
            set
            {
                m_BBoxMeshOnly = value;
                if (MyModel != null)
                    MyModel.UpdateBBoxMeshOnly = m_BBoxMeshOnly;
            }
        }

        /// <summary>
        /// Controls whether or not the rigid bodies will be updated constantly even if this RigidActor is playing animations
        /// </summary>
        [Description("Whether the Rigid Bodies' transformations are always updated even when this RigidActor is playing animations, particularly useful for kinematic rigid bodies to transform along with animations.")]
        public bool AlwaysUpdateRigidBodies
        {
            // Read in Tick: while physics is off, a true value makes kinematic bodies follow their
            // animated frames.
            get
            {
                return m_AlwaysUpdateRigidBodies;
            }
            set
            {
                m_AlwaysUpdateRigidBodies = value;
            }
        }
        /// <summary>
        /// Clones a rigid actor
        /// </summary>
        /// <param name="dest"></param>
        public override void Clone(MActor dest)
        {
            // Copies settings and the serialized body and joint text into another RigidActor.
            // Other actor types are ignored.
            if (dest is RigidActor)
            {
                RigidActor toCopy = dest as RigidActor;
                toCopy.ModelFileName = ModelFileName;
                // Clearing the last loaded name makes the destination's editor CreateFramesList
                // see a changed file name and load the model.
                toCopy.m_LastModelXMLFileName = "";
                toCopy.ServerOnly = ServerOnly;
                toCopy.AllowInclusionExclusionLists = AllowInclusionExclusionLists;
                toCopy.BBoxMeshOnly = BBoxMeshOnly;
                toCopy.UseFxScene = UseFxScene;
                toCopy.NoPhysicsInDedicatedServer = NoPhysicsInDedicatedServer;
                toCopy.ShapeGroup = ShapeGroup;
                // The destination's Data setter parses the source's bodies and joints into its own
                // pending lists. They are linked to frames when its model is built.
                toCopy.Data = Data;
            }
        }
        #endregion

        #region Editor Events
        /// <summary>
        /// Recursive function to populate the tree view from the model passed
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="parentNode"></param>
        void PopulateChilds(MModelFrame frame, TreeNode parentNode)
        {
            // Walks the model's first-child and sibling links. Siblings are added under the same
            // parent node and children under the new node. The FrameItem is matched by frame name,
            // first match wins, and a linked frame shows "(Linked)". Recursion depth grows with
            // both sibling count and tree depth.
            TreeNode nod = new TreeNode(frame.Name);

            foreach (FrameItem framei in m_Frames)
            {
                if (framei.m_Frame.Name == frame.Name)
                {
                    nod.Tag = framei;
                    framei.m_TNode = nod;
                    if (framei.m_LinkedRBody != null)
                    {
                        nod.Text += " (Linked)";
                    }

                    break;
                }
            }

            // A null parent means a top-level node, which is added to the tree directly and
            // expanded.
            if (parentNode == null)
            {
                m_FramesTree.Nodes.Add(nod);
                nod.Expand();
            }
            else
            {
                parentNode.Nodes.Add(nod);
            }


            if (frame.FrameSibling != null)
                PopulateChilds(frame.FrameSibling, parentNode);
            if (frame.FrameFirstChild != null)
                PopulateChilds(frame.FrameFirstChild, nod);
        }

        /// <summary>
        /// Populates the tree view based on the current model
        /// </summary>
        public void PopulateTreeView()
        {
            // Editor only, since m_FramesTree exists only there. The joint list is rebuilt at the
            // end as well.
            m_FramesTree.Nodes.Clear();
            if (MyModel != null)
                PopulateChilds(MyModel.GetRootFrame(), null);
            m_FramesTree.ExpandAll();

            PopulateList();
        }

        /// <summary>
        /// populates the list in the joints tab
        /// </summary>
        public void PopulateList()
        {
            // The list control does not exist in the game app.
            if (MHelpers.IsGameApp())
                return;

            // Clear on a ListView also removes its columns, so they are added again here.
            m_ListControl.Clear();
            m_ListControl.Columns.Add("Joint");
            m_ListControl.Columns.Add("Actor1");
            m_ListControl.Columns.Add("Actor2");
            m_TabPage1.Text = "Joints";

            ListViewItem item;
            // Each side shows the attached body's frame name, or "(Actor)" plus the other actor's
            // name when the joint links to an actor with a physics actor, or "Not Linked".
            foreach (JointsEditor joint in m_Joints)
            {
                item = new ListViewItem(joint.Name);
                if (joint.m_RBody1 != null && joint.m_RBody1.m_Frame != null)
                    item.SubItems.Add(joint.m_RBody1.m_Frame.Name);
                else if (joint.m_Actor1 != null && joint.m_Actor1.GetNxActor() != null)
                    item.SubItems.Add("(Actor)" + joint.m_Actor1.Name);
                else
                    item.SubItems.Add("Not Linked");

                if (joint.m_RBody2 != null && joint.m_RBody2.m_Frame != null)
                    item.SubItems.Add(joint.m_RBody2.m_Frame.Name);
                else if (joint.m_Actor2 != null && joint.m_Actor2.GetNxActor() != null)
                    item.SubItems.Add("(Actor)" + joint.m_Actor2.Name);
                else
                    item.SubItems.Add("Not Linked");
                // The tag lets a row selection map back to its joint.
                item.Tag = joint;
                m_ListControl.Items.Add(item);
            }
        }

        /// <summary>
        /// function that's being called on save or when a rigid body is to be destroyed
        /// </summary>
        public void RefreshJoints()
        {
            // Finds joints whose body on either side no longer exists among the frames. It clears
            // that side on both the joint and its physics descriptor, then recreates the joint
            // without it.
            bool destroy;
            foreach (JointsEditor joint in m_Joints)
            {
                destroy = false;
                if (joint.m_RBody1 != null)
                {
                    // Lookup is by body ID, so a body that was destroyed and taken off its frame
                    // is no longer found.
                    if (GetRBByID(joint.m_RBody1.m_ID) == null)
                    {
                        joint.m_RBody1 = null;
                        joint.GetNxJointDesc().Actor1 = null;
                        destroy = true;
                    }
                }

                if (joint.m_RBody2 != null)
                {
                    if (GetRBByID(joint.m_RBody2.m_ID) == null)
                    {
                        joint.m_RBody2 = null;
                        joint.GetNxJointDesc().Actor2 = null;
                        destroy = true;
                    }
                }

                if (destroy == true)
                    joint.ReCreateJoint();
            }

            // PopulateTreeView rebuilds the list again as its last step.
            PopulateList();
            PopulateTreeView();
        }
        #endregion

        #region Editor Functions
        /// <summary>
        /// Shows/Hides the toolbar & populates the tree view when this RigidActor is selected/unselected
        /// </summary>
        public void WhenSelected()
        {
            // Builds the model first if it has not been created yet, so the tree has frames to
            // show.
            if (MyModel == null)
                CreateFramesList();


            // Takes over the shared editor UI and hides the toolbars of the actor selector and the
            // multi-shape actor.
            m_CurrentActor = this;
            ActorsSelector.m_ToolBar.Visible = false;
            MultiShapeActor.m_ToolBar.Visible = false;
            m_ToolBar.Visible = true;
            MGizmo.EGizmoRenderable = true;
            MGizmo.EGizmoUpdatable = true;
            // Syncs the trackbar with this actor's FramesSize.
            m_BoxSize.Value = FramesSize;
            m_BoxSize.Visible = true;
            PopulateTreeView();
            PopulateList();
        }

        /// <summary>
        /// Acts only when this actor owns the UI, so unselecting another actor never clears this
        /// one's tree.
        /// </summary>
        public void WhenUnSelect()
        {
            if (m_CurrentActor == this)
            {
                m_ToolBar.Visible = false;
                ActorsSelector.m_ToolBar.Visible = false;

                // Returns the tab control to its first page and re-enables editor actor picking.
                m_TabControl.SelectedIndex = 0;
                m_FramesTree.Nodes.Clear();
                m_ListControl.Items.Clear();
                MEditor.SelectionEnabled = true;
                m_CurrentActor = null;
                m_BoxSize.Visible = false;
            }
        }

        /// <summary>
        /// Loads the model of this actor, *can* be overridden if this RigidActor
        /// doesn't use the frames/rigidbodies system as it's prime functionality
        /// </summary>
        /// <param name="modelFile"></param>
        protected virtual void LoadMyModel(string modelFile)
        {
            /// By assigning the value of "InitCollisionMesh" we determine from which
            /// Bone which has a collider geometry do we want to create the rigid actor
            MyModel.InitCollisionMesh = InitCollisionMesh;
            // InitCollisionMesh is assigned just before this call, so the load uses the current
            // setting.
            MyModel.Load(modelFile, false);
        }

        /// <summary>
        /// Instantiate the model and sets up the data for the RigidActor, this function is
        /// called on the first "Tick()" after this RigidActor has been spawned
        /// </summary>
        public void CreateFramesList()
        {
            // Called before model and physics objects are changed, as the other physics-changing
            // methods in this class also do.
            MNxPhysics.EndNxUpdate();
            // Model source in order: a shared static model, a file in the game app, or a file in
            // the editor. A changeable actor takes its model from GetMyModel instead.
            if (!ChangeableActor)
            {
                // A static model is instanced rather than reloaded from disk.
                if (StaticModelToUse != null)
                {
                    MyModel = new MModel();
                    StaticModelToUse.CreateNewInstance(MyModel);
                }
                else
                {
                    // The game app loads whenever a file name is set. With an empty name MyModel
                    // stays null, and Tick calls this method again on the next tick.
                    if (MHelpers.IsGameApp())
                    {
                        if (m_ModelXMLFileName.Length > 0)
                        {
                            MyModel = new MModel();
                            LoadMyModel(m_ModelXMLFileName);
                            m_LastModelXMLFileName = m_ModelXMLFileName;
                        }
                    }
                    else
                    {
                        // The editor reloads only when the file name changed since the last load.
                        if (m_ModelXMLFileName != m_LastModelXMLFileName)
                        {
                            if (m_ModelXMLFileName.Length > 0)
                            {
                                // findMedia takes its argument by reference, so it gets a local
                                // copy and the field keeps the bare name.
                                string thisModelFileName = m_ModelXMLFileName + "";
                                // Loads only if the file is found in the Models media folder, so a
                                // missing file keeps the previous model.
                                if (MHelpers.findMedia(ref thisModelFileName, "Models"))
                                {
                                    m_LastModelXMLFileName = m_ModelXMLFileName;
                                    MyModel = new MModel();
                                    LoadMyModel(m_ModelXMLFileName);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MyModel = GetMyModel();
            }

            // Captures the actor's current rotation and location as the baked transform that
            // bodies and joints are placed against.
            Rotation.Copy(m_BakedTransformation);
            Location.Copy(m_BakedTransformation.m3);

            if (MyModel != null)
            {
                /// 
                /// Enabling OnlyRootFrameCulling lets the Model parse in a more efficient way
                /// and only search the root frame to find if any of its children are seen
                /// the camera. This also requires that the model has a bbox defined at the
                /// root frame, since this is the bbox that is being used to test if the actor
                /// is being seen or not
                /// 
                MyModel.OnlyRootFrameCulling = true;

                // Frames are rebuilt from scratch for the new model.
                m_Frames.Clear();
                MyModel.UpdateBBoxMeshOnly = BBoxMeshOnly;
                MyModel.SetTransform(Rotation, Location);
                // Returns every frame under the root.
                ArrayList frames = MyModel.GetRootFrame().EnumerateFrames();

                FrameItem fItem;
                foreach (MModelFrame mframe in frames)
                {
                    // TPoseTransform keeps the frame's local transform at load time.
                    // SimulationReset and StartPhysicsControl restore or refresh it.
                    fItem = new FrameItem(mframe);
                    mframe.TransformationMatrix.Copy(fItem.TPoseTransform);

                    m_Frames.Add(fItem);
                    // Pending bodies are matched to frames by name. The first match wins, and that
                    // body is built and placed from the baked transform.
                    foreach (FrameRigidBody rb in m_LoadedItems)
                        if (rb.m_FrameName.Equals(mframe.Name))
                        {
                            fItem.m_LinkedRBody = rb;
                            rb.m_Frame = mframe;
                            rb.ReCreate();
                            rb.Update(m_BakedTransformation);
                            break;
                        }
                }
                // Bodies whose frame name is not in the model are dropped here.
                m_LoadedItems.Clear();
            }
        }

        /// <summary>
        /// Joints are being created from the RigidBodies, each RigidBody has a unique ID
        /// for identifying, since this ID is the index of when that RigidBody was created
        /// false (-1) means that the RigidBody has been removed
        /// </summary>
        /// <param name="id">The ID of the RigidBody</param>
        /// <returns> A RigidBody class</returns>
        public FrameRigidBody GetRBByID(int id)
        {
            // Linear search over frames. It returns the first body with the ID, or null once the
            // body has been removed from its frame.
            foreach (FrameItem item in m_Frames)
                if (item.m_LinkedRBody!=null)
                    if (item.m_LinkedRBody.m_ID == id)
                        return item.m_LinkedRBody;
            return null;
        }

        /// <summary>
        /// returns the RigidBody with the name defined in the RigidBody class.
        /// </summary>
        /// <param name="name">A frame name found in the model</param>
        /// <returns>A RigidBody class</returns>
        public FrameRigidBody GetRBByID(string name)
        {
            // Same search, keyed on the frame name the body was saved with.
            foreach (FrameItem item in m_Frames)
                if (item.m_LinkedRBody != null)
                    if (item.m_LinkedRBody.m_FrameName == name)
                        return item.m_LinkedRBody;
            return null;
        }
        #endregion



        #region Frame and RigidBody Management
        /// <summary>
        /// Handles the events that occur when a RigidActor is being ticked
        /// </summary>
        public override void Tick()
        {
            // Until a model exists, each tick tries to build it and then ticks only the joints
            // still waiting for their first tick, so those joints start after their bodies exist.
            base.Tick();
            if (MyModel == null)
            {

                CreateFramesList();

                for (int i = 0; i < m_Joints.Count; i++)
                    if (m_Joints[i].m_FirstTick)
                        m_Joints[i].Tick();
                return;
            }
            /// Update the transformation of this actor based on the PhysicsControlling flag
            /// cause we don't wanna update the actor's location if the it's not currently being
            /// Physics controlled, since it'll mess up the frame's transformation
            if (m_PhysicsControlling)
                MyModel.Pause();
            // With physics in control the model's animation is paused so body poses drive the
            // frames. When simulation is stopped or physics is off, an unparented actor lets the
            // model follow the actor transform. Otherwise automatic updates are off and OnRender
            // writes frame matrices from the bodies.
            if (MNxPhysics.SimulationStopped || !m_PhysicsControlling)
            {
                if (Parent == null)
                    AutoUpdateModelTransformation = true;
            }
            else
                base.AutoUpdateModelTransformation = false;


            // Editor-only selection and gizmo handling. The kinematic follow-up and the joint
            // ticks after it run in every mode.
            if (!MHelpers.IsGameApp())
            {
                #region Editor Code
                /// Everything that gets done after this code except for the joints'
                /// update function has to to with Editor enabled functions
                if (IsSelected && MyModel != null)
                {
                    // Reloads the model if the file name was edited while the actor is selected.
                    if (!ChangeableActor)
                        if (m_ModelXMLFileName != m_LastModelXMLFileName)
                            if (m_ModelXMLFileName.Length > 0)
                                CreateFramesList();
                    // Claims the shared UI the first tick this actor is selected.
                    if (m_CurrentActor != this)
                        WhenSelected();


                    int cursX = 0;
                    int cursY = 0;
                    bool LeftDown = false;
                    // A click counts only while the mouse is inside the render area and the
                    // GUIClick input is down.
                    if (MEditor.MouseInBounds && MInput.ControlDown(m_MouseDownHandle.EngineHandleID))
                        LeftDown = true;
                    MHelpers.GetMousePosition(ref cursX, ref cursY);

                    // Refreshed every selected tick, so moving the actor in the editor also moves
                    // joint world positions.
                    Rotation.Copy(m_BakedTransformation);
                    Location.Copy(m_BakedTransformation.m3);

                    ///
                    /// if the gizmo doesn't have focus and we can select, then check if
                    /// there's a new selected object
                    /// 
                    if (!MGizmo.EGizmoHasFocus && !m_Gizmo.HasFocus)
                        if (m_SelectionEnabled)
                        {

                            // A click on a hovered frame or joint that is not already selected
                            // either finishes copy mode or changes the selection.
                            if (LeftDown && m_HoverObject != null)
                            {
                                if (m_SelectedObject != m_HoverObject)
                                {
                                    if (m_CopyFrameRigidBody)
                                    {
                                        // Copy mode ends without copying if nothing is selected or
                                        // the selection is a joint, since only a frame can receive
                                        // a body.
                                        if (m_SelectedObject == null)
                                        {
                                            m_CopyFrameRigidBody = false;
                                            m_CopyButton.Checked = false;
                                        }
                                        else if (!(m_SelectedObject is FrameItem))
                                        {
                                            m_CopyFrameRigidBody = false;
                                            m_CopyButton.Checked = false;
                                        }

                                        // The hovered frame must have a body to copy from. Picking
                                        // is disabled until the mouse is released, so the same
                                        // press does not also select the source frame.
                                        if (m_CopyFrameRigidBody && m_HoverObject is FrameItem)
                                            if ((m_HoverObject as FrameItem).m_LinkedRBody != null)
                                            {
                                                m_SelectionEnabled = false;

                                                m_CopyFrameRigidBody = false;
                                                m_CopyButton.Checked = false;
                                                CopyFrameRigidBody(m_SelectedObject as FrameItem, (m_HoverObject as FrameItem).m_LinkedRBody);
                                            }
                                    }
                                    else
                                    {
                                        // Plain selection: editor actor picking is turned off and
                                        // any previously selected joint loses its highlight.
                                        MEditor.SelectionEnabled = false;
                                        if (m_SelectedObject is JointsEditor)
                                            (m_SelectedObject as JointsEditor).m_Selected = false;
                                        m_SelectedObject = m_HoverObject;
                                        // A picked frame is also selected in the tree. If it has a
                                        // body, that body's physics transform is saved into
                                        // cRigidBodyTrans as the gizmo target while simulation
                                        // runs.
                                        if (m_SelectedObject is FrameItem && (m_SelectedObject as FrameItem).m_TNode != null)
                                        {
                                            m_FramesTree.SelectedNode = (m_SelectedObject as FrameItem).m_TNode;

                                            if ((m_SelectedObject as FrameItem).m_LinkedRBody != null)
                                            {
                                                (m_SelectedObject as FrameItem).m_LinkedRBody.m_NxActor.Transformation.Copy(cRigidBodyTrans);
                                                MEditor.GeneralPropertyGrid.SelectedObject = (m_SelectedObject as FrameItem).m_LinkedRBody;
                                            }
                                        }
                                        else if (m_SelectedObject is JointsEditor)
                                        {
                                            (m_SelectedObject as JointsEditor).m_Selected = true;
                                            // A picked joint is shown in the grid, and its row
                                            // becomes the only selected row in the joint list.
                                            MEditor.GeneralPropertyGrid.SelectedObject = m_SelectedObject;

                                            foreach (ListViewItem item in m_ListControl.Items)
                                                if (item.Tag == m_SelectedObject)
                                                {
                                                    foreach (ListViewItem selectedItem in m_ListControl.SelectedItems)
                                                        selectedItem.Selected = false;
                                                    item.Selected = true;
                                                    break;
                                                }
                                        }

                                    }

                                }
                            }
                            else if (LeftDown && m_HoverObject == null && !m_CopyFrameRigidBody)
                            {
                                // A click on empty space, outside copy mode, drops the selection
                                // and gives picking back to the editor.
                                if (m_SelectedObject is JointsEditor)
                                    (m_SelectedObject as JointsEditor).m_Selected = false;

                                MEditor.SelectionEnabled = true;
                                m_SelectionEnabled = true;
                                m_SelectedObject = null;
                            }

                        }


                    // Ends the pause set after a copy once the mouse is up and a frame is
                    // selected.
                    if (!LeftDown && m_SelectionEnabled == false && m_SelectedObject is FrameItem)
                        m_SelectionEnabled = true;
                    ///
                    /// Update The Gizmo
                    /// 
                    m_Gizmo.Mode = MGizmo.CurrentMode;
                    MGizmo.EGizmoRenderable = true;
                    MGizmo.EGizmoUpdatable = true;
                    if (m_SelectedObject != null)
                    {
                        if (m_SelectedObject is FrameItem)
                        {
                            if ((m_SelectedObject as FrameItem).m_LinkedRBody != null)
                            {
                                // While simulation is stopped the gizmo works on the shape's
                                // global transform. Translate mode gets the full transform. Other
                                // modes get an identity rotation placed at the shape's position,
                                // so their handles are aligned with world axes.
                                if (MNxPhysics.SimulationStopped)
                                {
                                    if (m_Gizmo.Mode == MGizmoMode.TRANSLATE)
                                        m_Gizmo.OnUpdate(LeftDown, cursX, cursY, MEditor.GetEditorCamera(),
                                            (m_SelectedObject as FrameItem).m_LinkedRBody.ShapeGlobalTransform);
                                    else
                                    {
                                        MHelpers.IdentityMatrix.Copy(m_TempRot);
                                        (m_SelectedObject as FrameItem).m_LinkedRBody.ShapeGlobalTransform.m3.Copy(m_TempRot.m3);
                                        m_Gizmo.OnUpdate(LeftDown, cursX, cursY, MEditor.GetEditorCamera(), m_TempRot);
                                    }
                                }
                                else
                                {
                                    // While simulation runs, the gizmo works on the transform
                                    // saved when the frame was picked, and only if the body has a
                                    // physics actor.
                                    if ((m_SelectedObject as FrameItem).m_LinkedRBody.m_NxActor != null)
                                    {
                                        if (m_Gizmo.Mode == MGizmoMode.TRANSLATE)
                                            m_Gizmo.OnUpdate(LeftDown, cursX, cursY, MEditor.GetEditorCamera(),
                                                cRigidBodyTrans);
                                        else
                                        {
                                            MHelpers.IdentityMatrix.Copy(m_TempRot);
                                            cRigidBodyTrans.m3.Copy(m_TempRot.m3);
                                            m_Gizmo.OnUpdate(LeftDown, cursX, cursY, MEditor.GetEditorCamera(), m_TempRot);
                                        }
                                    }
                                }

                                (m_SelectedObject as FrameItem).m_LinkedRBody.UpdateFromGizmo();
                            }
                        }
                        else if (m_SelectedObject is JointsEditor)
                        {

                            // Joints store actor-local locations, so the gizmo works in world
                            // space and the result is converted back.
                            JointsEditor joint = m_SelectedObject as JointsEditor;
                            if (m_Gizmo.Mode == MGizmoMode.TRANSLATE)
                            {
                                // Worked example: baked translation (10,0,0) and joint location
                                // (0,1,0) put the gizmo at (10,1,0). Dragging it to (10,3,0) gives
                                // back (0,3,0).
                                MHelpers.IdentityMatrix.Copy(m_JointTrans);
                                joint.Location.Copy(m_JointTrans.m3);

                                /// The Joint's local responsible of moving the local actor
                                m_Gizmo.OnUpdate(LeftDown, cursX, cursY, MEditor.GetEditorCamera(),
                                    m_JointTrans * m_BakedTransformation);
                                joint.Location = m_BakedTransformation.Inverse() * m_Gizmo.Location;

                            }
                            else
                            {
                                // For rotation the gizmo is placed at the joint's world position
                                // with world axes, and its rotation is composed onto the joint's
                                // own.
                                MHelpers.IdentityMatrix.Copy(m_TempRot);
                                m_TempRot.m3 = m_BakedTransformation * joint.Location;
                                m_Gizmo.OnUpdate(LeftDown, cursX, cursY, MEditor.GetEditorCamera(), m_TempRot);
                                joint.Rotation = joint.Rotation * m_Gizmo.Rotation;
                            }


                        }

                        // Keeps the editor's global gizmo from acting on the actor while one of
                        // its parts is selected.
                        MGizmo.EGizmoRenderable = false;
                        MGizmo.EGizmoUpdatable = false;
                    }
                }
                else
                    if (m_CurrentActor == this)
                        WhenUnSelect();
                #endregion
            }

            // With animation in charge, kinematic bodies are moved to their animated frames when
            // AlwaysUpdateRigidBodies is set. Other body types are left alone.
            if (!m_PhysicsControlling)
                if (m_AlwaysUpdateRigidBodies)
                    foreach (FrameItem frame in m_Frames)
                        if (frame.m_LinkedRBody != null)
                            if (frame.m_LinkedRBody.m_NxActor != null)
                                if (frame.m_LinkedRBody is KinematicRigidBody)
                                    frame.m_LinkedRBody.m_NxActor.MoveTransformation(frame.m_Frame.CombinedTransformationMatrix);

            // Joints tick whenever physics is in control and always in the editor. Otherwise they
            // tick once, on the first pass, and then stop while physics stays off.
            if (m_PhysicsControlling || !HasJointTicked || MHelpers.EditorMode)
            {
                HasJointTicked = true;

                for (int i = 0; i < m_Joints.Count; i++)
                    m_Joints[i].Tick();
            }

        }

        /// <summary>
        /// Set after the first joint tick, which the physics-off path in Tick relies on.
        /// </summary>
        bool HasJointTicked = false;

        /// <summary>
        /// Just renders the model if it's been defined
        /// </summary>
        /// <param name="camera"></param>
        public override void OnRender(MCamera camera)
        {
            // Frame sync from bodies runs while physics controls the actor or has only been paused
            // by distance. After a manual StopPhysicsControl, animation drives the frames instead.
            if (m_PhysicsControlling || bPhysicsDisabledByDistance)
            {
                if (MyModel != null)
                {
                    /* Try Updating each rigid body with the updated information on the attached 
                     * model if exists, and not being changeable 
                     */
                    if (MHelpers.IsGameApp() && prevTransformation != null)
                    {
                        // Game app only: prevTransformation comes from the previous render. It
                        // places the actor, the model root and every frame without a body, with
                        // full rotation when UpdateBBoxMeshOnly is set and position only
                        // otherwise.
                        Location = prevTransformation.m3;
                        if (MyModel.UpdateBBoxMeshOnly)
                            MyModel.RootTransform = prevTransformation;
                        else
                            MyModel.RootTransform.m3 = prevTransformation.m3;
                        if (MyModel.UpdateBBoxMeshOnly)
                            foreach (FrameItem frame in m_Frames)
                            {
                                if (frame.m_LinkedRBody == null)
                                    frame.m_Frame.CombinedTransformationMatrix = prevTransformation;
                            }
                        else
                            foreach (FrameItem frame in m_Frames)
                            {
                                if (frame.m_LinkedRBody == null)
                                    frame.m_Frame.CombinedTransformationMatrix.m3 = prevTransformation.m3;
                            }
                    }
                    // The first frame with a body, in m_Frames order, supplies prevTransformation
                    // for the next render.
                    bool found = false;
                    foreach (FrameItem frame in m_Frames)
                    {
                        if (frame.m_LinkedRBody != null)
                        {
                            // Writes the body's physics pose into its frame.
                            frame.m_LinkedRBody.UpdateFrame();
                            // When a gore entry is shown, the body on the frame it hides is taken
                            // out of simulation once. g.PhysicsDisabled stops this from repeating.
                            if (m_DisplayGoreID != -1)
                                if (frame.m_LinkedRBody.m_NxActor != null)
                                {
                                    Gore g = m_GoreList[m_DisplayGoreID] as Gore;
                                    if (!g.PhysicsDisabled && g.FrameToHide.Name == frame.m_Frame.Name)
                                    {
                                        frame.m_LinkedRBody.m_NxActor.RaiseActorFlag(MNxActorFlag.DISABLE_SIMULATION);
                                        g.PhysicsDisabled = true;
                                    }
                                }
                            if (!found)
                            {
                                // The rotation part and position of that first body's frame are
                                // kept as one matrix.
                                prevTransformation = frame.m_LinkedRBody.m_Frame.CombinedTransformationMatrix.GetRotationMatrix();
                                prevTransformation.m3 = frame.m_LinkedRBody.m_Frame.CombinedTransformationMatrix.m3;

                                found = true;
                            }
                        }
                    }

                    // The hidden frame takes the hiding frame's matrix, and the replacement model
                    // is drawn at the attach frame's pose.
                    if (m_DisplayGoreID != -1)
                    {
                        Gore gore = m_GoreList[m_DisplayGoreID] as Gore;
                        gore.FrameToHide.CombinedTransformationMatrix = gore.HidingFrame.CombinedTransformationMatrix;

                        MMatrix newRot = gore.AttachFrame.CombinedTransformationMatrix.GetRotationMatrix();
                        gore.ReplacmentModel.SetTransform(newRot, gore.AttachFrame.CombinedTransformationMatrix.m3);

                        gore.ReplacmentModel.Draw(MyWorld);

                    }
                    ///
                    // Easier finding bbox
                    //
                    MyModel.UpdateWorldBBox();



                    #region Editor Properties
                    /// 
                    /// This only has to do with rendering widgets on frames when the model is
                    /// selected in the editor
                    /// 
                    if (MHelpers.IsGameApp())
                        return;
                    // The game app has already returned before this point, so the rest of this
                    // block is editor-only hover detection for the selected actor. In the game
                    // app, any pass that runs the sync block above also ends before the distance
                    // check further down.
                    if (IsSelected)
                    {
                        int CursX = 0;
                        int CursY = 0;
                        MHelpers.GetMousePosition(ref CursX, ref CursY);
                        // Unprojects the cursor at depths 0 and 1, and the two points are passed
                        // to CheckBox as the pick ray.
                        MVector origin = MEditor.UnProject(new MVector(CursX, CursY, 0.0f));
                        MVector dir = MEditor.UnProject(new MVector(CursX, CursY, 1.0f));
                        Rotation.Copy(m_BakedTransformation);
                        Location.Copy(m_BakedTransformation.m3);

                        // Hover is recomputed from nothing every render.
                        m_HoverObject = null;

                        #region m_Frames
                        int i;
                        MModelFrame frame;
                        MVector min;
                        MVector max;
                        MVector top;
                        MVector bottom;
                        // Every frame is tested, so when boxes overlap the last frame in the list
                        // wins.
                        for (i = 0; i < m_Frames.Count; i++)
                        {
                            frame = m_Frames[i].m_Frame;
                            min = tboxMin;
                            max = tboxMax;
                            // Only the two corners are transformed by the frame's matrix, and the
                            // test uses the box between the transformed corners.
                            top = frame.CombinedTransformationMatrix * max;
                            bottom = frame.CombinedTransformationMatrix * min;

                            if (MEditor.CheckBox(bottom, top, origin, dir))
                                m_HoverObject = m_Frames[i];

                            // While simulation is stopped, bodies are placed again from the baked
                            // transform so they follow edits to the actor.
                            if (m_Frames[i].m_LinkedRBody!=null)
                                if(MNxPhysics.SimulationStopped)
                                    m_Frames[i].m_LinkedRBody.Update(m_BakedTransformation);
                        }
                        #endregion

                        // Joints are tested only when no other frame is hovered, so a frame under
                        // the cursor takes priority unless it is already selected.
                        if (m_HoverObject == null || m_HoverObject == m_SelectedObject)
                        {
                            #region Joints
                            // FramesSize 90 gives the base half-size 0.1, and 180 gives 0.2.
                            float scale = FramesSize / 90.0f;
                            MVector jt = tinyBoxMax * scale;
                            MVector jb = tinyBoxMin * scale;

                            for (int jj = 0; jj < m_Joints.Count; jj++)
                            {
                                // Joint locations are actor-local and become world positions
                                // through the baked transform. The first joint hit wins.
                                MVector v = m_BakedTransformation * m_Joints[jj].Location;
                                top = v + jt;
                                bottom = v + jb;

                                if (MEditor.CheckBox(bottom, top, origin, dir))
                                {
                                    m_HoverObject = m_Joints[jj];
                                    break;
                                }
                            }
                            #endregion
                        }
                    }
                    #endregion
                }
            }

            #region LOD by distance
            // A distance of -1 or below turns this off. Distance is measured from the first frame
            // that has a body.
            if (DisableAtDistance > -1.0f)
                if (MHelpers.IsGameApp())
                {
                    MVector myPosition = null;
                    foreach (FrameItem item in m_Frames)
                    {
                        if (item.m_LinkedRBody != null)
                        {
                            myPosition = item.m_Frame.CombinedTransformationMatrix.m3;
                            break;
                        }
                    }
                    if (myPosition != null)
                        if ((myPosition - camera.Location).Length() > DisableAtDistance)
                        {
                            // Example with DisableAtDistance 50: a camera 60 away pauses physics,
                            // and a camera 40 away later resumes it. Resuming happens only if the
                            // pause came from distance.
                            if (m_PhysicsControlling)
                                StopPhysicsControlByDistance();
                        }
                        else
                            if (bPhysicsDisabledByDistance)
                                StartPhysicsControl();
                }
            #endregion
            // Joints draw their own widgets only while the actor is selected.
            if (IsSelected)
            {
                for (int i = 0; i < m_Joints.Count; i++)
                    m_Joints[i].OnRender(camera);
            }
        }

        /// <summary>
        /// True only between StopPhysicsControlByDistance and the next start or manual stop.
        /// OnRender keeps syncing frames while it is set.
        /// </summary>
        bool bPhysicsDisabledByDistance = false;
        /// <summary>
        /// Null until the first render that finds a linked body, so the game-app placement step is
        /// skipped on that first render.
        /// </summary>
        MMatrix prevTransformation = null;

        /// <summary>
        /// Handles any UI posterenders, such as writing the bounding boxes, the
        /// gizmo for rendering the selected object and the joints
        /// </summary>
        /// <param name="camera"></param>
        public override void PostRender(MCamera camera)
        {
            // Editor overlay only. It draws while the actor is selected or hovered by the actor
            // selector during joint attachment picking.
            if (MHelpers.IsGameApp())
                return;
            if (IsSelected || ActorsSelector.m_HoverRActor == this)
            {
                // Every draw until EndLine3D goes through the 3D line canvas, and each frame's box
                // is drawn in that frame's own transform.
                MCanvas.InitLine3D();
                MCanvas.SetTransform(MHelpers.IdentityMatrix);

                if (MyModel != null)
                {
                    for (int i = 0; i < m_Frames.Count; i++)
                    {
                        MModelFrame frame = m_Frames[i].m_Frame;
                        MVector min = tboxMin;
                        MVector max = tboxMax;
                        MCanvas.SetTransform(frame.CombinedTransformationMatrix);
                        // Selected frame: highlighted box plus its body. Other frames: a neutral
                        // box when unlinked, or a linked-colour box plus the body.
                        if (m_SelectedObject == m_Frames[i])
                        {
                            ActorsSelector.DrawBBox(min, max, MHelpers.ColorFromRGBA(0, 150, 255, 75));
                            if (m_Frames[i].m_LinkedRBody != null)
                                m_Frames[i].m_LinkedRBody.Render();
                        }
                        else
                        {
                            if (m_Frames[i].m_LinkedRBody == null)
                                ActorsSelector.DrawBBox(min, max, MHelpers.ColorFromRGBA(170, 170, 170, 75));
                            else
                            {
                                ActorsSelector.DrawBBox(min, max, MHelpers.ColorFromRGBA(150, 0, 0, 100));
                                m_Frames[i].m_LinkedRBody.Render();
                            }
                        }
                    }

                    /// display the frame's name when hovered above
                    if (m_HoverObject != null)
                        if (m_HoverObject is FrameItem)
                            if ((m_HoverObject as FrameItem).m_Frame != null)
                                if (m_HoverObject != m_SelectedObject)
                                {
                                    // Shows the hovered frame's name 0.5 above its origin, unless
                                    // that frame is already selected.
                                    MVector loc = new MVector();
                                    (m_HoverObject as FrameItem).m_Frame.CombinedTransformationMatrix.m3.Copy(loc);
                                    loc.y += 0.5f;
                                    JointsEditor.DrawText((m_HoverObject as FrameItem).m_Frame.Name, loc, ActorsSelector.greenColor);
                                }
                }
                if (m_SelectedObject != null)
                {

                    // World-axis gizmo for joints, and for linked frames while Local Space is off.
                    if ((m_SelectedObject is FrameItem && !m_LocalSpace.Checked && (m_SelectedObject as FrameItem).m_LinkedRBody != null) || m_SelectedObject is JointsEditor)
                    {
                        m_Gizmo.OnRender();
                    }
                    else
                        if (m_SelectedObject != null && m_SelectedObject is FrameItem &&
                            m_LocalSpace.Checked == true && (m_SelectedObject as FrameItem).m_LinkedRBody != null
                            && (m_SelectedObject as FrameItem).m_LinkedRBody.m_NxActor != null)
                        {
                            // Local Space orients the gizmo's rotation axis by the body's physics
                            // orientation, then resets it to identity so later gizmo renders use
                            // world axes. Without a physics actor no gizmo is drawn in this mode.
                            m_Gizmo.RotationAxis = (m_SelectedObject as FrameItem).m_LinkedRBody.m_NxActor.Orientation;
                            m_Gizmo.OnRender();
                            m_Gizmo.RotationAxis = MHelpers.IdentityMatrix;
                        }
                }

                MCanvas.EndLine3D();

                // Joints draw after the line canvas is closed.
                for (int i = 0; i < m_Joints.Count; i++)
                    m_Joints[i].PostRender(camera);
            }
        }

        /// <summary>
        /// Backing field for AlwaysUpdateRigidBodies. It is protected so subclasses can read it.
        /// </summary>
        protected bool m_AlwaysUpdateRigidBodies = false;
        /// <summary>
        /// Resets the actor back to it's origin
        /// </summary>
        public override void SimulationReset()
        {
            // Copy writes the saved T-pose into each frame's local matrix, undoing animation or
            // freeze changes, and then each body resets itself.
            for (int i = 0; i < m_Frames.Count; i++)
            {
                m_Frames[i].TPoseTransform.Copy(m_Frames[i].m_Frame.TransformationMatrix);
                if (m_Frames[i].m_LinkedRBody != null)
                {
                    m_Frames[i].m_LinkedRBody.SimulationReset();
                }
            }

            /*
             * Re-position joints to match it's relative backed transformation
             */
            for (int i = 0; i < m_Joints.Count; i++)
            {
                m_Joints[i].SimulationReset();
            }

            // Only the flag is set. Bodies are not unflagged here, and bPhysicsDisabledByDistance
            // keeps its value.
            m_PhysicsControlling = true;

        }

        /// <summary>
        /// Removes physx and any other allocated items
        /// </summary>
        protected override void DisposeResources()
        {
            // Joints are destroyed before the bodies they connect.
            for (int i = 0; i < m_Joints.Count; i++)
                m_Joints[i].Destroy();

            for (int i = 0; i < m_Frames.Count; i++)
                if (m_Frames[i].m_LinkedRBody != null)
                {
                    // Each body is made kinematic, stopped, stripped of collisions and gravity and
                    // unparented before it is destroyed. An exception ends work on that body only,
                    // and the loop moves on to the next one.
                    try
                    {
                        m_Frames[i].m_LinkedRBody.m_NxActor.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
                        m_Frames[i].m_LinkedRBody.m_NxActor.LinearVelocity = MHelpers.NullVector;
                        m_Frames[i].m_LinkedRBody.m_NxActor.AngularVelocity = MHelpers.NullVector;
                        m_Frames[i].m_LinkedRBody.m_NxActor.SetCollisionsEnabled(false);

                        m_Frames[i].m_LinkedRBody.m_NxActor.RaiseBodyFlag(MNxBodyFlag.DISABLE_GRAVITY);
                        m_Frames[i].m_LinkedRBody.m_NxActor.Parent = null;
                        m_Frames[i].m_LinkedRBody.Destroy();
                    }
                    catch
                    {
                    }
                }
            // Both lists are emptied, so a later Tick sees no frames or joints until a model is
            // built again.
            m_Joints.Clear();
            m_Frames.Clear();
        }

        /// <summary>
        /// Returns the physics actor of the first frame with that name, or null if the frame is
        /// missing or has no body.
        /// </summary>
        public MNxActor GetNxActorOfFrame(string FrameName)
        {
            foreach (FrameItem item in m_Frames)
                if (item.m_Frame.Name == FrameName)
                    if (item.m_LinkedRBody != null)
                        return item.m_LinkedRBody.m_NxActor;
            return null;
        }

        /// <summary>
        /// Hands the rigid bodies back to the physics simulation
        /// </summary>
        public void StartPhysicsControl()
        {
            // Does nothing if physics is already in control, so calling it twice is harmless.
            if (m_PhysicsControlling)
                return;

            MNxPhysics.EndNxUpdate();
            // Remembers how physics was stopped, because a distance pause and a manual stop resume
            // differently.
            bool wasDisabledByDistance = bPhysicsDisabledByDistance;
            bPhysicsDisabledByDistance = false;
            m_PhysicsControlling = true;

            // World-to-actor matrix, used below to put joints back into actor-local space.
            MMatrix inverse = new MMatrix();
            Rotation.Copy(inverse);
            Location.Copy(inverse.m3);
            inverse = inverse.Inverse();

            // Pausing animation lets body poses drive the frames again.
            if (MyModel != null)
                MyModel.Pause();

            // After a distance pause the bodies are still where they were left, so only their
            // flags are cleared. Kinematic bodies stay kinematic.
            if (wasDisabledByDistance)
            {
                foreach (FrameItem frame in m_Frames)
                    if (frame.m_LinkedRBody != null)
                        if (frame.m_LinkedRBody.m_NxActor != null)
                        {
                            if (!(frame.m_LinkedRBody is KinematicRigidBody))
                                frame.m_LinkedRBody.m_NxActor.ClearBodyFlag(MNxBodyFlag.KINEMATIC);
                            frame.m_LinkedRBody.m_NxActor.ClearActorFlag(MNxActorFlag.DISABLE_SIMULATION);
                        }
            }
            else
            {
                // After a manual stop, animation has moved the frames. Each body is moved to its
                // frame's animated world pose with zero velocity, and the current local poses
                // become the new T-pose for SimulationReset.
                MMatrix frameTrans;
                foreach (FrameItem frame in m_Frames)
                {
                    frame.TPoseTransform.Copy(frame.m_Frame.TransformationMatrix);
                    if (frame.m_LinkedRBody != null)
                        if (frame.m_LinkedRBody.m_NxActor != null)
                        {
                            frameTrans = frame.m_Frame.CombinedTransformationMatrix;
                            if (!(frame.m_LinkedRBody is KinematicRigidBody))
                                frame.m_LinkedRBody.m_NxActor.ClearBodyFlag(MNxBodyFlag.KINEMATIC);
                            frame.m_LinkedRBody.m_NxActor.ClearActorFlag(MNxActorFlag.DISABLE_SIMULATION);
                            frame.m_LinkedRBody.m_NxActor.Transformation = frameTrans;
                            frame.m_LinkedRBody.m_NxActor.LinearVelocity = MHelpers.NullVector;
                            frame.m_LinkedRBody.m_NxActor.AngularVelocity = MHelpers.NullVector;
                        }
                }

                // Joints attached to a body on side 1 are placed again from their stored relative
                // transform, that body's frame and the inverse actor matrix. The result gives
                // their actor-local rotation and location.
                MMatrix jointTrans;
                foreach (JointsEditor joint in m_Joints)
                {
                    if (joint.m_RBody1 != null)
                    {
                        jointTrans = joint.m_RelativeTrans * (joint.m_RBody1.m_Frame.CombinedTransformationMatrix * inverse);
                        joint.Rotation = jointTrans.GetRotationMatrix();
                        jointTrans.m3.Copy(joint.Location);
                    }
                }
            }

            // Renders once with the current camera so frames and bodies are in sync before the
            // next tick.
            OnRender(MCameraHandler.GetCamera());
        }

        /// <summary>
        /// Turns the rigid bodies kinematic and lets the model's animations drive them
        /// </summary>
        public void StopPhysicsControl()
        {
            // A manual stop: bodies become kinematic and leave the simulation, and unpausing the
            // model lets animation drive the frames. There is no early return, and any distance
            // pause flag is cleared.
            MNxPhysics.EndNxUpdate();
            bPhysicsDisabledByDistance = false;
            m_PhysicsControlling = false;

            foreach (FrameItem frame in m_Frames)
                if (frame.m_LinkedRBody != null)
                    if (frame.m_LinkedRBody.m_NxActor != null)
                    {
                        frame.m_LinkedRBody.m_NxActor.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
                        frame.m_LinkedRBody.m_NxActor.RaiseActorFlag(MNxActorFlag.DISABLE_SIMULATION);
                    }

            if (MyModel != null)
                MyModel.Unpause();
        }

        /// <summary>
        /// Stops the physics because the actor is too far away from the camera
        /// </summary>
        protected void StopPhysicsControlByDistance()
        {
            // Pauses physics when the camera is far away. The flag it sets lets OnRender keep
            // syncing and later call StartPhysicsControl.
            if (!m_PhysicsControlling)
                return;

            MNxPhysics.EndNxUpdate();
            bPhysicsDisabledByDistance = true;
            m_PhysicsControlling = false;

            foreach (FrameItem frame in m_Frames)
                if (frame.m_LinkedRBody != null)
                    if (frame.m_LinkedRBody.m_NxActor != null)
                    {
                        frame.m_LinkedRBody.m_NxActor.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
                        frame.m_LinkedRBody.m_NxActor.RaiseActorFlag(MNxActorFlag.DISABLE_SIMULATION);
                    }

            if (MyModel != null)
                MyModel.Unpause();
        }
        #endregion


        #region Callbacks

        /// <summary>
        /// Handles setting the world of this class, since Joints depend on world and can contain
        /// pointers to physics actor/scenes
        /// </summary>
        /// <param name="world"></param>
        protected override void SetWorld(MWorld world)
        {
            // Leaving the world in the editor releases the shared UI first.
            if (!MHelpers.IsGameApp())
                if (world == null)
                    WhenUnSelect();

            // Joints get the new world before the base class switches, since they may hold physics
            // scene objects.
            foreach (JointsEditor joint in m_Joints)
            {
                joint.MyWorld = world;
            }

            base.SetWorld(world);
        }
        #endregion

        #region External Access (to get/set variables from the editor in game)

        /// <summary>
        /// The setter is ignored unless the physics system uses FxScene.
        /// </summary>
        public bool UseFxScene
        {
            get { return m_UseFxScene; }
            set
            {
                if (MNxPhysics.IsUsingFxScene)
                {
                    m_UseFxScene = value;
                }
            }
        }

        public bool NoPhysicsInGameApp
        {
            get { return m_NoPhysicsInGameApp; }
            set { m_NoPhysicsInGameApp = value; }
        }
        public bool NoPhysicsInDedicatedServer
        {
            get { return m_NoPhysicsInDedicatedServer; }
            set { m_NoPhysicsInDedicatedServer = value; }
        }

       

        /// <summary>
        /// A value to change the Frames' Box Size for debugging purposes
        /// </summary>
        public int FramesSize
        {
            // Accepted range is 0 to 499, and other values are ignored. In the editor the trackbar
            // is synced, and its change handler writes the same value back once without looping.
            get
            {
                return m_FrameSize;
            }
            set
            {
                if (value >= 0 && value < 500)
                {
                    m_FrameSize = value;
                    if (!MHelpers.IsGameApp())
                        m_BoxSize.Value = value;
                }
            }
        }
        public int ShapeGroup
        {
            get
            {
                return m_ShapeGroup;
            }
            set
            {
                m_ShapeGroup = value;
            }
        }

        /// <summary>
        /// Each material setter calls EndNxUpdate before changing the material shared by this
        /// actor's bodies.
        /// </summary>
        public float MatStaticFriction
        {
            get
            {
                return MyMaterial.StaticFriction;
            }
            set
            {
                MNxPhysics.EndNxUpdate();
                MyMaterial.StaticFriction = value;
            }
        }
        public float MatDynamicFriction
        {
            get
            {
                return MyMaterial.DynamicFriction;
            }
            set
            {
                MNxPhysics.EndNxUpdate();
                MyMaterial.DynamicFriction = value;
            }
        }
        public float MatRestitution
        {
            get
            {
                return MyMaterial.Restitution;
            }
            set
            {
                MNxPhysics.EndNxUpdate();
                MyMaterial.Restitution = value;
            }
        }

        /// <summary>
        /// A Function of controling Physics for this PhysicsActor
        /// </summary>
        public bool IsPhysicsControlled
        {
            // Setting true calls StartPhysicsControl, which does nothing if physics already
            // controls the actor. Setting false always calls StopPhysicsControl.
            get
            {
                return m_PhysicsControlling;
            }
            set
            {
                if (value)
                    StartPhysicsControl();
                else
                    StopPhysicsControl();
            }
        }


        /// <summary>
        /// Whether or not this RigidActor's Collision mesh should be created from the collider bone or from the collider bones
        /// </summary>
        public bool InitCollisionMesh
        {
            get { return m_InitCollisionMesh; }
            set { m_InitCollisionMesh = value; }
        }


        /// <summary>
        /// Whether or not this RigidActor is server only
        /// </summary>
        public bool ServerOnly
        {
            get { return m_ServerOnly; }
            set { m_ServerOnly = value; }
        }

        /// <summary>
        /// The distance after which this RigidBody becomes kinematic and has physics turned off (for better performance)
        /// </summary>
        [Description("The distance beyond which Physics are disabled. Use -1 for no disabling by distance.")]
        public float DisableAtDistance
        {
            // -1 turns off disabling by distance, since OnRender only checks when the value is
            // above -1.
            get { return m_DisableAtDistance; }
            set { m_DisableAtDistance = value; }
        }

        /// <summary>
        /// the cofficient used for impulse in game
        /// </summary>
        public float GameImpulseCofficient
        {
            get
            {
                return m_GameImpulseCofficient;
            }
            set
            {
                m_GameImpulseCofficient = value;
            }
        }

        /// <summary>
        /// The name of a model file (.xml) to create this RigidActor's frames and RigidBodies from
        /// </summary>
        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        public string ModelFileName
        {
            // Holds only a bare file name. CreateFramesList compares it with the last loaded name.
            get
            {
                return m_ModelXMLFileName;
            }

            // Keeps the text after the last backslash: "a\b.xml" becomes "b.xml". A name without a
            // backslash gives LastIndexOf -1, and Substring(0) keeps it whole.
            set
            {
                value = value.Substring(value.LastIndexOf(@"\") + 1);
                m_ModelXMLFileName = value;
            }

        }

        /// <summary>
        /// Raw text last given to the Data setter. The getter returns it while the actor has no
        /// world.
        /// </summary>
        [Browsable(false)]
        string lastOutput = "";


        /// <summary>
        /// A callback whenever the Rigidbodies and joints are to be serialized.
        /// </summary>
        public string Data
        {
            // Output is each linked body's record in frame order and then each joint's record,
            // every record followed by "|" and a newline.
            get
            {
                // With no world and saved text, the text is returned unchanged instead of being
                // rebuilt.
                if (MyWorld == null && lastOutput.Length > 0)
                    return lastOutput;


                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                foreach (FrameItem item in m_Frames)
                {
                    if (item.m_LinkedRBody != null)
                    {
                        item.m_LinkedRBody.Serialize(sb);
                        sb.AppendLine("|");
                    }
                }

                foreach (JointsEditor item in m_Joints)
                {
                    item.Serialize(sb);
                    sb.AppendLine("|");
                }

                return sb.ToString();
            }

            set
            {
                // Kept even when parsing is skipped below, so a detached actor still returns the
                // same Data.
                lastOutput = value;

                // A dedicated server or game app with physics turned off for this actor stores the
                // text but builds no bodies or joints.
                if (MHelpers.IsDedicated() && NoPhysicsInDedicatedServer)
                    return;
                if (!MHelpers.IsGameApp() || !NoPhysicsInGameApp)
                {

                    // Pending bodies and existing joints are replaced by the parsed ones.
                    m_LoadedItems.Clear();
                    m_Joints.Clear();
                    // Records are split on "|". The newline after each "|" stays at the start of
                    // the next record, and the Trim on the type name removes it.
                    string[] items = value.Split('|');

                    string[] eles;
                    string type;
                    FrameRigidBody rb;
                    JointsEditor joint;

                    foreach (string item in items)
                    {
                        if (item != null)
                            if (item != "")
                            {
                                eles = item.Split(';');
                                // A record needs a type and at least one more field. The final
                                // newline-only piece has no ";" and is skipped here.
                                if (eles.Length > 1)
                                {
                                    type = eles[0].Trim();
                                    rb = null;
                                    joint = null;

                                    // Unknown type names produce neither a body nor a joint, and
                                    // the record is ignored.
                                    if (type.Equals("BoxRigidBody"))
                                        rb = new BoxRigidBody(this, null);
                                    else if (type.Equals("CapsuleRigidBody"))
                                        rb = new CapsuleRigidBody(this, null);
                                    else if (type.Equals("SphereRigidBody"))
                                        rb = new SphereRigidBody(this, null);
                                    else if (type.Equals("KinematicRigidBody"))
                                        rb = new KinematicRigidBody(this, null);

                                    else if (type.Equals("RevoluteJoint"))
                                        joint = new RevoluteJoint(MyWorld, this);
                                    else if (type.Equals("FixedJoint"))
                                        joint = new FixedJoint(MyWorld, this);
                                    else if (type.Equals("SphericalJoint"))
                                        joint = new SphericalJoint(MyWorld, this);
                                    else if (type.Equals("D6Joint"))
                                        joint = new D6Joint(MyWorld, this);

                                    if (rb != null)
                                    {
                                        rb.DeSerialize(eles);
                                        // Field 1 is the frame name. CreateFramesList uses it to
                                        // link the body when the model's frames are built.
                                        rb.m_FrameName = eles[1].Trim();
                                        m_LoadedItems.Add(rb);
                                    }
                                    else if (joint != null)
                                    {
                                        // Joints are added directly to m_Joints. Bodies wait in
                                        // m_LoadedItems until frames exist.
                                        joint.DeSerialize(eles);
                                        m_Joints.Add(joint);
                                    }
                                }
                            }
                    }
                }
            }
        }

        #endregion

        #region Mouse Input
        /// <summary>
        /// Input control queried in Tick to detect a left click in the viewport.
        /// </summary>
        GameInputHandle m_MouseDownHandle = new GameInputHandle("GUIClick");

        #endregion



        #region Uneddited code

        /// <summary>
        /// Scratch matrices reused by Tick to build gizmo transforms, so no new matrix is allocated
        /// each tick.
        /// </summary>
        MMatrix m_TempRot = new MMatrix();
        MMatrix m_JointTrans = new MMatrix();


        /// <summary>
        /// World transform of the picked frame's body, saved at pick time. It is the gizmo target
        /// while simulation runs.
        /// </summary>
        public MMatrix cRigidBodyTrans = new MMatrix();
        /// <summary>
        /// Applies an impulse to a frame in this RigidActor
        /// </summary>
        /// <param name="frame">The Frame</param>
        /// <param name="impulse">The Impulse to apply</param>
        /// <param name="impulsePosition">Where and the way the Impulse is applied</param>
        public void ApplyImpulseToFrame(MModelFrame frame, MVector impulse, MVector impulsePosition)
        {
            // Only the first frame with a matching name is considered, even if it has no body.
            // Kinematic bodies and frames without a physics actor receive nothing.
            foreach (FrameItem frameItem in m_Frames)
                if (frameItem.m_Frame.Name == frame.Name)
                {
                    if (frameItem.m_LinkedRBody != null)
                        if (frameItem.m_LinkedRBody.m_NxActor != null)
                            if (!frameItem.m_LinkedRBody.m_NxActor.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                                frameItem.m_LinkedRBody.m_NxActor.AddForceAtPos(impulse, impulsePosition, MNxForceMode.IMPULSE);
                    break;
                }
        }

        /// <summary>
        /// Same as the frame overload, matched by name.
        /// </summary>
        public void ApplyImpulseToFrame(string frameName, MVector impulse, MVector impulsePosition)
        {
            foreach (FrameItem frameItem in m_Frames)
                if (frameItem.m_Frame.Name == frameName)
                {
                    if (frameItem.m_LinkedRBody != null)
                        if (frameItem.m_LinkedRBody.m_NxActor != null)
                            if (!frameItem.m_LinkedRBody.m_NxActor.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                                frameItem.m_LinkedRBody.m_NxActor.AddForceAtPos(impulse, impulsePosition, MNxForceMode.IMPULSE);
                    break;
                }
        }

        /// <summary>
        /// Chooses the body whose physics position is nearest to impulsePosition, and on ties the
        /// first one in frame order. If that body is kinematic nothing is applied, with no fallback
        /// to the next nearest.
        /// </summary>
        public void ApplyImpulseToClosestFrame(MVector impulse, MVector impulsePosition)
        {
            MNxActor closest = null;
            float closestDistance = float.MaxValue;
            float thisDis;
            foreach (FrameItem item in m_Frames)
                if (item.m_LinkedRBody != null)
                    if (item.m_LinkedRBody.m_NxActor != null)
                    {
                        thisDis = (impulsePosition - item.m_LinkedRBody.m_NxActor.Position).Length();
                        if (thisDis < closestDistance)
                        {
                            closest = item.m_LinkedRBody.m_NxActor;
                            closestDistance = thisDis;
                        }
                    }

            if (closest != null)
                if (!closest.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                    closest.AddForceAtPos(impulse, impulsePosition, MNxForceMode.IMPULSE);
        }

        /// <summary>
        /// Pushes the nearest body straight away from impulsePosition with magnitude impulse,
        /// applied at the body's centre. Example: impulse 5 at (0,0,0) and a body at (0,2,0) give
        /// (0,5,0) at (0,2,0).
        /// </summary>
        public void ApplyImpulseToClosestFrame(float impulse, MVector impulsePosition)
        {
            MNxActor closest = null;
            float closestDistance = float.MaxValue;
            float thisDis;
            foreach (FrameItem item in m_Frames)
                if (item.m_LinkedRBody != null)
                    if (item.m_LinkedRBody.m_NxActor != null)
                    {
                        thisDis = (impulsePosition - item.m_LinkedRBody.m_NxActor.Position).Length();
                        if (thisDis < closestDistance)
                        {
                            closest = item.m_LinkedRBody.m_NxActor;
                            closestDistance = thisDis;
                        }
                    }

            if (closest != null)
                if (!closest.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                    closest.AddForceAtPos(impulse * ((closest.Position - impulsePosition)).Normalized(), closest.Position, MNxForceMode.IMPULSE);
        }

        /// <summary>
        /// The summed mass of all rigid bodies of this RigidActor
        /// </summary>
        public float TotalMass
        {
            // Sums the masses of bodies that have a physics actor. The result is 0 when there are
            // none.
            get
            {
                float mass = 0.0f;
                foreach (FrameItem item in m_Frames)
                    if (item.m_LinkedRBody != null)
                        if (item.m_LinkedRBody.m_NxActor != null)
                            mass += item.m_LinkedRBody.m_NxActor.Mass;

                return mass;
            }
        }

        /// <summary>
        /// shoots a copy of the given RigidActor (slow) for long lifetimes
        /// </summary>
        /// <param name="world"></param>
        /// <param name="staticRigidActor"></param>
        /// <param name="shootDir"></param>
        public static void ShootRigidActor(MWorld world, RigidActor staticRigidActor, MVector centerPos,
            MVector shootDirBase, float shootDirRandom,
            float shootSpeedBase, float shootSpeedRandom,
            float rotateSpeedBase, float rotateSpeedRandom,
            float lifeTime)
        {
            // A null template does nothing.
            if (staticRigidActor == null)
                return;

            // The clone lives in the given world. It shares the template's model through
            // StaticModelToUse, so CreateFramesList instances that model instead of loading a
            // file.
            RigidActor rigidActor = (RigidActor)staticRigidActor.Clone(world);

            if (rigidActor != null)
            {
                rigidActor.LifeTime = lifeTime;
                rigidActor.StaticModelToUse = staticRigidActor.MyModel;
                rigidActor.Location = centerPos;
                // Built right away, without waiting for the first Tick, so the bodies exist before
                // impulses are applied.
                rigidActor.CreateFramesList();

                MVector randVect = new MVector();
                float power;
                MVector shootDir;
                float rotPower;
                foreach (FrameItem item in rigidActor.m_Frames)
                    if (item.m_LinkedRBody != null)
                        if (item.m_LinkedRBody.m_Actor != null)
                        {
                            // Power lies between shootSpeedBase and shootSpeedBase +
                            // shootSpeedRandom. With base 10 and random 5 it is between 10 and 15.
                            power = shootSpeedBase + shootSpeedRandom * (float)MHelpers.random.NextDouble();
                            // Each axis offset lies between -shootDirRandom and +shootDirRandom.
                            // With shootDirRandom 0, a base direction of (0,1,0) stays (0,1,0)
                            // after normalizing.
                            randVect.Set(
                                   shootDirRandom * (2.0f*(float)MHelpers.random.NextDouble() - 1.0f),
                                   shootDirRandom * (2.0f*(float)MHelpers.random.NextDouble() - 1.0f),
                                   shootDirRandom * (2.0f*(float)MHelpers.random.NextDouble() - 1.0f)
                                );
                            shootDir = (shootDirBase + randVect).Normalized();
                            item.m_LinkedRBody.m_NxActor.AddForce(
                               shootDir * power,
                               MNxForceMode.IMPULSE);

                            // Spin is applied around the same axis as the push, with a strength
                            // drawn the same way as the push power.
                            rotPower = rotateSpeedBase + rotateSpeedRandom * (float)MHelpers.random.NextDouble();
                            item.m_LinkedRBody.m_NxActor.AddTorque(shootDir * rotPower, MNxForceMode.IMPULSE);
                        }
            }
        }
        #endregion
    }
}
