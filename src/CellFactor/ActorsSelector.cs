/*
 * Lets the editor pick the two ends of a joint by pointing at actors, or at rigid bodies of one
 * rigid actor, in the 3D view. Two toolbar toggles set State. While State is not None, Tick casts
 * a ray through the mouse. On mouse down it stores a hit in m_Actor1 or m_Actor2, and otherwise in
 * m_HoverActor, which OnPostRender outlines in blue. m_RAJoint switches picking to the frames of
 * m_RActor. JointSelected shows the toolbar, and JointUnSelected hides it and gives selection back
 * to the editor, so the two bracket a picking session. All of this state is static and shared.
 */
using System;

using ScriptingSystem;
using System.Windows.Forms;
using System.Drawing;

namespace CellFactor
{
    public class ActorsSelector
    {
        /// <summary>
        /// Built only when not running as the game app, and null otherwise, as are both buttons.
        /// </summary>
        public static ToolStrip m_ToolBar = null;
        static ToolStripButton m_Actor1Button = null;
        static ToolStripButton m_Actor2Button = null;

        /// <summary>
        /// The click handlers write this field directly and set the buttons themselves, so the
        /// setter's button logic does not run for them.
        /// </summary>
        static ActorSelectionState m_State;

        /// <summary>
        /// Setting this mirrors the value onto the two toggle buttons so that at most one is
        /// checked. Any value outside the three known states is stored with the buttons left as
        /// they were. The setter needs both buttons, so it works only where the static constructor
        /// built them outside the game app.
        /// </summary>
        public static ActorSelectionState State
        {
            get
            {
                return m_State;
            }
            set
            {
                switch (value)
                {
                    case ActorSelectionState.None:
                        m_Actor1Button.Checked = m_Actor2Button.Checked = false;
                        break;
                    case ActorSelectionState.SelectingActor1:
                        m_Actor1Button.Checked = true;
                        m_Actor2Button.Checked = false;
                        break;
                    case ActorSelectionState.SelectingActor2:
                        m_Actor1Button.Checked = false;
                        m_Actor2Button.Checked = true;
                        break;
                    default: break;
                }
                m_State = value;
            }
        }

        /// <summary>
        /// Object under the cursor while picking: an MActor, or a FrameRigidBody in rigid-actor
        /// mode. Tick and SelectDiffActor write it, and OnPostRender draws its box.
        /// </summary>
        static object m_HoverActor = null;
        /// <summary>
        /// Picked ends, set by Tick on mouse down. They hold an MActor in world mode and a
        /// FrameRigidBody in rigid-actor mode.
        /// </summary>
        public static object m_Actor1 = null;
        public static object m_Actor2 = null;
        /// <summary>
        /// When true, picking works on the frames of m_RActor instead of on whole world actors, and
        /// selection is switched off and on for m_RActor rather than for the editor.
        /// </summary>
        public static bool m_RAJoint = false;

        /// <summary>
        /// The rigid actor whose joint is being edited. m_HoverRActor is some other rigid actor
        /// under the cursor, and OnPostRender refreshes it every frame.
        /// </summary>
        public static RigidActor m_RActor = null;
        public static RigidActor m_HoverRActor = null;

        /// <summary>
        /// Pick box with a half-extent of 0.1 for frames without a mesh, against 0.7 for frames
        /// with one, given in frame-local space before CheckRigidActor transforms it.
        /// </summary>
        static MVector tinyBoxMin = new MVector(-0.1f, -0.1f, -0.1f);
        static MVector tinyBoxMax = new MVector(0.1f, 0.1f, 0.1f);

        static MVector tboxMin = new MVector(-0.7f, -0.7f, -0.7f);
        static MVector tboxMax = new MVector(0.7f, 0.7f, 0.7f);
        /// <summary>
        /// Packed colours built from red, green, blue and alpha bytes. Only blue is drawn in this
        /// class.
        /// </summary>
        public static UInt32 greyColor = MHelpers.ColorFromRGBA(20, 20, 20, 20);
        public static UInt32 blueColor = MHelpers.ColorFromRGBA(0, 0, 255, 255);
        public static UInt32 redColor = MHelpers.ColorFromRGBA(255, 0, 0, 255);
        public static UInt32 greenColor = MHelpers.ColorFromRGBA(0, 255, 0, 255);
        public static UInt32 yellowColor = MHelpers.ColorFromRGBA(255, 255, 0, 255);

        /// <summary>
        /// Last mouse position passed to Tick, which OnPostRender reuses for its hover test.
        /// </summary>
        private static int mx = 0, my = 0;

        /// <summary>
        /// Builds the toolbar only when not running as the game app, wires the two buttons and adds
        /// the toolbar, hidden, to the editor's toolbar container. JointSelected later shows it and
        /// moves it.
        /// </summary>
        static ActorsSelector()
        {
            if (!MHelpers.IsGameApp())
            {
                m_ToolBar = new ToolStrip();
                m_ToolBar.Dock = DockStyle.None;
                m_ToolBar.Location = new System.Drawing.Point(363, 22);
                m_ToolBar.TabIndex = 9;
                ToolStripLabel label = new ToolStripLabel("Actors Selector");
                m_ToolBar.Items.Add(label);

                m_Actor1Button = new ToolStripButton("Actor 1");
                m_Actor1Button.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_Actor1Button.Click += new EventHandler(actor1Button_Click);
                m_ToolBar.Items.Add(m_Actor1Button);

                m_Actor2Button = new ToolStripButton("Actor 2");
                m_Actor2Button.DisplayStyle = ToolStripItemDisplayStyle.Text;
                m_Actor2Button.Click += new EventHandler(actor2Button_Click);
                m_ToolBar.Items.Add(m_Actor2Button);

                MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_ToolBar);
                m_ToolBar.Visible = false;
            }
        }

        /// <summary>
        /// Toggles picking of the second end. Turning it on unchecks the first button and disables
        /// editor selection, or m_RActor's selection in rigid-actor mode. Turning it off only
        /// clears the state, and selection stays disabled until JointUnSelected restores it.
        /// </summary>
        static void actor2Button_Click(object sender, EventArgs e)
        {
            m_Actor2Button.Checked = !m_Actor2Button.Checked;

            if (m_Actor2Button.Checked)
            {
                m_State = ActorSelectionState.SelectingActor2;
                if (m_RAJoint)
                {
                    m_RActor.m_SelectionEnabled = false;
                }
                
                MEditor.SelectionEnabled = false;
                m_Actor1Button.Checked = false;
            }
            else
            {
                m_State = ActorSelectionState.None;
            }
        }

        /// <summary>
        /// Same as actor2Button_Click, for the first end.
        /// </summary>
        static void actor1Button_Click(object sender, EventArgs e)
        {
            m_Actor1Button.Checked = !m_Actor1Button.Checked;

            if (m_Actor1Button.Checked)
            {
                m_State = ActorSelectionState.SelectingActor1;
                MEditor.SelectionEnabled = false;
                if (m_RAJoint)
                {
                    m_RActor.m_SelectionEnabled = false;
                }
                m_Actor2Button.Checked = false;
            }
            else
            {
                m_State = ActorSelectionState.None;
            }
        }

        /// <summary>
        /// Returns the first actor in world.MActors whose box the mouse ray crosses, taken in list
        /// order rather than by nearest. The ray joins the unprojected cursor at depth 0 and at
        /// depth 1. The actor already picked for the other end is skipped, so both ends cannot be
        /// the same actor, and actors without an NxActor are never returned.
        /// </summary>
        private static MActor SelectActor(MWorld world, Int32 x, Int32 y)
        {
            MVector start = MEditor.UnProject(new MVector(x, y, 0));
            MVector end = MEditor.UnProject(new MVector(x, y, 1));
            foreach(MActor actor in world.MActors)
            {
                if (State == ActorSelectionState.SelectingActor1 && MActor.CompareActorGUIDS((MActor)m_Actor2, actor))
                    continue;
                if (State == ActorSelectionState.SelectingActor2 && MActor.CompareActorGUIDS((MActor)m_Actor1, actor))
                    continue;

                MModel model = actor.MyModel;
                // The fallback box is a 2-unit cube around the location, so an actor at (5,0,0)
                // gets (4,-1,-1) to (6,1,1). A model's world box replaces it when there is a
                // model.
                MVector mMax = actor.Location + new MVector(1, 1, 1);
                MVector mMin = actor.Location - new MVector(1, 1, 1);
                
                if (model != null)
                {
                    mMin = model.GetWorldBBoxMin();
                    mMax = model.GetWorldBBoxMax();
                }

                if (actor.GetNxActor() != null && MEditor.CheckBox(mMin, mMax, start, end))
                {
                    return actor;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests the ray against each frame of the rigid actor and returns the linked rigid body of
        /// the first hit frame that has one. Hit frames with no linked body are passed over, and
        /// null means no frame matched.
        /// </summary>
        private static FrameRigidBody CheckRigidActor(RigidActor actor, MVector start, MVector end)
        {
            for (int i = 0; i < actor.m_Frames.Count; ++i)
            {
                MModelFrame rbodyFrame = actor.m_Frames[i].m_Frame;

                MVector tboxMin_ = tboxMin;
                MVector tboxMax_ = tboxMax;
                if (!rbodyFrame.HasMesh())
                {
                    tboxMin_ = tinyBoxMin;
                    tboxMax_ = tinyBoxMax;
                }

                // Corners go into world space through the frame's combined matrix. With identity
                // rotation and translation (5,0,0), a meshed frame gives (4.3,-0.7,-0.7) and
                // (5.7,0.7,0.7).
                MVector mMin = rbodyFrame.CombinedTransformationMatrix * tboxMin_;
                MVector mMax = rbodyFrame.CombinedTransformationMatrix * tboxMax_;

                if (MEditor.CheckBox(mMax, mMin, start, end))
                {
                    if (actor.m_Frames[i].m_LinkedRBody != null)
                        return actor.m_Frames[i].m_LinkedRBody;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like the first SelectActor, with three differences. It skips m_RActor itself, it
        /// accepts actors without an NxActor, and it records the hit in m_HoverActor as a side
        /// effect.
        /// </summary>
        private static MActor SelectDiffActor(MWorld world, Int32 x, Int32 y)
        {
            MVector start = MEditor.UnProject(new MVector(x, y, 0));
            MVector end = MEditor.UnProject(new MVector(x, y, 1));
            foreach (MActor actor in world.MActors)
            {
                if (actor == m_RActor)
                    continue;             

                MModel model = actor.MyModel;
                MVector mMax = actor.Location + new MVector(1, 1, 1);
                MVector mMin = actor.Location - new MVector(1, 1, 1);

                if (model != null)
                {
                    mMin = model.GetWorldBBoxMin();
                    mMax = model.GetWorldBBoxMax();
                }

                if (MEditor.CheckBox(mMin, mMax, start, end))
                {
                    m_HoverActor = actor;
                    return actor;
                }
            }
            return null;
        }

        /// <summary>
        /// Picking in rigid-actor mode. It first tries the frames of the edited actor, then the
        /// first other actor under the ray. If that actor is a rigid actor, its frames are tested.
        /// If not, a mouse-down binds the whole actor as the current joint's end. Returns a
        /// FrameRigidBody or null. The direct binding also returns null, so Tick stores nothing for
        /// it.
        /// </summary>
        private static FrameRigidBody SelectActor(MWorld world, RigidActor actor, Int32 x, Int32 y, bool mousedown)
        {
            MVector start = MEditor.UnProject(new MVector(x, y, 0));
            MVector end = MEditor.UnProject(new MVector(x, y, 1));

            FrameRigidBody frb = CheckRigidActor(actor, start, end);

            if (frb != null)
            {
                return frb;
            }

            MActor act = SelectDiffActor(world, x, y);
            if (act is RigidActor)
            {
                frb = CheckRigidActor(act as RigidActor, start, end);
                if (frb != null)
                {
                    return frb;
                }
            }
            else if (mousedown)
            {
                // Binding a plain actor sets that end's frame ID to -2, clears its rigid body,
                // records the actor and its GUID, points the joint description at the actor's
                // NxActor, and then rebuilds the joint. Resetting State afterwards unchecks both
                // buttons and ends picking.
                if (JointsEditor.s_CurrentJoint != null)
                {
                    if (act != null)
                    {
                        if (act.GetNxActor() != null)
                        {
                            if (ActorsSelector.State == ActorSelectionState.SelectingActor1)
                            {
                                JointsEditor.s_CurrentJoint.m_Frame1ID = -2;
                                JointsEditor.s_CurrentJoint.m_RBody1 = null;
                                JointsEditor.s_CurrentJoint.SetActor1GUID(act);
                                JointsEditor.s_CurrentJoint.m_Actor1 = act;
                                JointsEditor.s_CurrentJoint.GetNxJointDesc().Actor1 = act.GetNxActor();
                                
                                JointsEditor.s_CurrentJoint.ReCreateJoint();
                            }
                            else if (ActorsSelector.State == ActorSelectionState.SelectingActor2)
                            {
                                JointsEditor.s_CurrentJoint.m_Frame2ID = -2;
                                JointsEditor.s_CurrentJoint.m_RBody2 = null;
                                JointsEditor.s_CurrentJoint.SetActor2GUID(act);
                                JointsEditor.s_CurrentJoint.m_Actor2 = act;
                                JointsEditor.s_CurrentJoint.GetNxJointDesc().Actor2 = act.GetNxActor();
                                
                                JointsEditor.s_CurrentJoint.ReCreateJoint();
                            }
                            ActorsSelector.State = ActorSelectionState.None;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Starts a picking session. Hides the multi-shape actor toolbar, and the rigid actor
        /// toolbar unless in rigid-actor mode. Shows this toolbar with nothing being picked and
        /// drops any stale rigid-actor hover.
        /// </summary>
        public static void JointSelected()
        {
            MultiShapeActor.m_ToolBar.Visible = false;
            if (!m_RAJoint)
            {
                RigidActor.m_ToolBar.Visible = false;
            }

            m_ToolBar.Visible = true;
            ActorsSelector.State = ActorSelectionState.None;

            if (m_RAJoint)
            {
                // Placed to the right of the rigid actor toolbar: with a width of 200 it sits at
                // 363 + 200 + 74 = 637.
                m_ToolBar.Left = 363 + RigidActor.m_ToolBar.Width + 74;
            }
            else
            {
                m_ToolBar.Left = 363;
            }

            m_HoverRActor = null;
        }

        /// <summary>
        /// Ends the session. Hides the toolbar, clears the picking state and the rigid-actor hover,
        /// turns the gizmo back on, and re-enables the selection the click handlers switched off.
        /// </summary>
        public static void JointUnSelected()
        {
            m_ToolBar.Visible = false;
            m_HoverRActor = null;
            MGizmo.EGizmoRenderable = true;
            MGizmo.EGizmoUpdatable = true;
            ActorsSelector.State = ActorSelectionState.None;

            if (m_RAJoint)
            {
                m_RActor.m_SelectionEnabled = true;
            }
            else
            {
                MEditor.SelectionEnabled = true;
            }
        }

        /// <summary>
        /// Called every frame with the mouse state. When State is None it only remembers the
        /// cursor. A hit is stored as the picked end on mouse down, and picking mode stays on.
        /// Without mouse down the hit becomes the hover object. In rigid-actor mode a miss also
        /// clears an MActor hover that SelectDiffActor left behind.
        /// </summary>
        public static void Tick(MWorld world, RigidActor ractor, bool mouseDown, int x, int y)
        {
            mx = x;
            my = y;
            if (State != ActorSelectionState.None)
            {
                object obj;
                if (m_RAJoint)
                {
                    obj = SelectActor(world, ractor, x, y, mouseDown);
                }
                else
                {
                    obj = SelectActor(world, x, y);
                }

                if (obj != null)
                {
                    if (mouseDown)
                    {
                        // Any state other than None and SelectingActor1 writes the second end.
                        if (m_State == ActorSelectionState.SelectingActor1)
                        {
                            m_Actor1 = obj;
                        }
                        else
                        {
                            m_Actor2 = obj;
                        }
                    }
                    else
                    {
                        m_HoverActor = obj;
                    }
                }
                else
                {
                    if (m_HoverActor is MActor && m_RAJoint)
                    {
                        m_HoverActor = null;
                    }
                }
            }
        }

        /// <summary>
        /// Draws picking feedback after the scene. In rigid-actor mode it first looks for another
        /// rigid actor under the last cursor position, records it in m_HoverRActor and calls its
        /// PostRender. It then outlines m_HoverActor in blue. A FrameRigidBody of m_RActor gets a
        /// 2-unit cube around its original location. An MActor gets its model's world box, or the
        /// same fallback cube when it has no model.
        /// </summary>
        public static void OnPostRender(MWorld world, MCamera camera)
        {
            m_HoverRActor = null;            
            if (m_RAJoint && State != ActorSelectionState.None)
            {
                // This call also overwrites m_HoverActor with any actor it hits, before the
                // drawing below reads it.
                RigidActor ractor = SelectDiffActor(world, mx, my) as RigidActor;

                if (ractor != null && ractor != m_RActor)
                {
                    m_HoverRActor = ractor;
                    
                    ractor.PostRender(camera);
                }
            }

            if (m_HoverActor != null && State != ActorSelectionState.None)
            {
                if (m_RAJoint && !(m_HoverActor is MActor))
                {
                    FrameRigidBody frb = m_HoverActor as FrameRigidBody;
                    if (frb.m_Actor == m_RActor)
                    {
                        MVector mMax = frb.m_OriginalLocation + new MVector(1, 1, 1);
                        MVector mMin = frb.m_OriginalLocation - new MVector(1, 1, 1);
                        DrawBBox(mMin, mMax, blueColor);
                    }
                }
                else if (m_HoverActor is MActor)
                {
                    MActor act = m_HoverActor as MActor;
                    MModel model = act.MyModel;
                    
                    MVector mMax = act.Location + new MVector(1, 1, 1);
                    MVector mMin = act.Location - new MVector(1, 1, 1);

                    if (model != null)
                    {
                        mMin = model.GetWorldBBoxMin();
                        mMax = model.GetWorldBBoxMax();
                    }

                    DrawBBox(mMin, mMax, blueColor);
                }
            }
        }

        /// <summary>
        /// Draws the twelve edges of the axis-aligned box spanned by min and max: four parallel to
        /// z, then four parallel to y, then four parallel to x, reusing two vectors. For min
        /// (0,0,0) and max (1,2,3), the first edge runs from (0,0,0) to (0,0,3).
        /// </summary>
        public static void DrawBBox(MVector min, MVector max, UInt32 color)
        {
            MVector bsltVector = new MVector(min.x, min.y, min.z);
            MVector bstrVector = new MVector(min.x, min.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(max.x, max.y, min.z);
            bstrVector.Set(max.x, max.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(max.x, min.y, min.z);
            bstrVector.Set(max.x, min.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, max.y, min.z);
            bstrVector.Set(min.x, max.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, min.y, min.z);
            bstrVector.Set(min.x, max.y, min.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(max.x, min.y, max.z);
            bstrVector.Set(max.x, max.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, min.y, max.z);
            bstrVector.Set(min.x, max.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(max.x, min.y, min.z);
            bstrVector.Set(max.x, max.y, min.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, min.y, min.z);
            bstrVector.Set(max.x, min.y, min.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, max.y, max.z);
            bstrVector.Set(max.x, max.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, max.y, min.z);
            bstrVector.Set(max.x, max.y, min.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);

            bsltVector.Set(min.x, min.y, max.z);
            bstrVector.Set(max.x, min.y, max.z);
            MCanvas.Line3D(bsltVector, bstrVector, color);
        }
    }
}
