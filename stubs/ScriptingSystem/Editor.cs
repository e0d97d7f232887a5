// Stand-in for the game engine's scripting API (not the engine): the editor, its window and its selection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ScriptingSystem
{
    // The window is made the first time something asks for one of its controls, and only in editor mode.
    public static class MEditor
    {
        public const int ViewWidth = 800;
        public const int ViewHeight = 600;

        private static Form s_Form;
        private static ToolStripContainer s_ToolBarsContainer;
        private static Panel s_RenderPanel;
        private static PropertyGrid s_GeneralPropertyGrid;
        private static ToolStripTextBox s_XTextBox;
        private static ToolStripTextBox s_YTextBox;
        private static ToolStripTextBox s_ZTextBox;
        private static MCamera s_Camera;
        private static readonly List<MActor> s_Selected = new List<MActor>();

        static MEditor()
        {
            SelectionEnabled = true;
            TextInputEnabled = true;
            DrawEditorGraphics = true;
            MouseInBounds = true;
        }

        public static bool SelectionEnabled { get; set; }

        public static bool TextInputEnabled { get; set; }

        public static bool DrawEditorGraphics { get; set; }

        // Whether the mouse is over the render view; the host or a test may change it.
        public static bool MouseInBounds { get; set; }

        public static bool HasFocus { get; set; }

        public static Form Window
        {
            get { return CreateWindow() ? s_Form : null; }
        }

        public static ToolStripContainer ToolBarsContainer
        {
            get { return CreateWindow() ? s_ToolBarsContainer : null; }
        }

        public static Panel RenderPanel
        {
            get { return CreateWindow() ? s_RenderPanel : null; }
        }

        public static PropertyGrid GeneralPropertyGrid
        {
            get { return CreateWindow() ? s_GeneralPropertyGrid : null; }
        }

        public static ToolStripTextBox XTextBox
        {
            get { return CreateWindow() ? s_XTextBox : null; }
        }

        public static ToolStripTextBox YTextBox
        {
            get { return CreateWindow() ? s_YTextBox : null; }
        }

        public static ToolStripTextBox ZTextBox
        {
            get { return CreateWindow() ? s_ZTextBox : null; }
        }

        // Test-facing: the window, the selection, and driving toolbars and the property grid.
        public static MActor SelectedActor
        {
            get { return s_Selected.Count > 0 ? s_Selected[s_Selected.Count - 1] : null; }
        }

        public static MCamera GetEditorCamera()
        {
            if (s_Camera == null)
            {
                s_Camera = new MCamera();
                s_Camera.Location = new MVector(0, 2, -10);
                s_Camera.Direction = new MVector(0, 0, 1);
            }
            return s_Camera;
        }

        public static void SelectActor(MActor actor)
        {
            if (actor == null)
            {
                return;
            }
            if (!s_Selected.Contains(actor))
            {
                s_Selected.Add(actor);
            }
            if (s_GeneralPropertyGrid != null)
            {
                s_GeneralPropertyGrid.SelectedObject = actor;
            }
        }

        // Selects the first actor of a class (by name, without namespace), as clicking it in the view does.
        public static MActor SelectActorOfClass(string className)
        {
            foreach (MWorld world in MWorld.AllWorlds)
            {
                foreach (MActor actor in world.MActors)
                {
                    if (actor.GetType().Name == className)
                    {
                        SelectActor(actor);
                        return actor;
                    }
                }
            }
            return null;
        }

        // The Copy button: a new actor of the selected one's class at its place, filled by its
        // Clone, then selected instead of it.
        public static MActor CopySelected()
        {
            MActor source = SelectedActor;
            if (source == null || source.MyWorld == null)
            {
                return null;
            }
            MActor copy = MWorld.Instantiate(source.GetType(), source.MyWorld);
            copy.Location = new MVector(source.Location);
            copy.Rotation = new MMatrix(source.Rotation);
            source.Clone(copy);
            UnSelectAll();
            SelectActor(copy);
            return copy;
        }

        public static void UnSelectAll()
        {
            s_Selected.Clear();
            if (s_GeneralPropertyGrid != null)
            {
                s_GeneralPropertyGrid.SelectedObject = null;
            }
        }

        public static bool IsActorSelected(MActor actor)
        {
            return actor != null && s_Selected.Contains(actor);
        }

        // Once a frame in editor mode: drops selected actors that left the world and lets the window handle its events.
        public static void Update(MWorld world)
        {
            s_Selected.RemoveAll(a => a.IsDisposed || a.LifeTime == 0.0f);
            if (s_Form != null)
            {
                Application.DoEvents();
            }
        }

        // Draws the world into the editor view: the engine's render passes through the editor camera.
        public static void Render(MWorld world)
        {
            if (world == null)
            {
                return;
            }
            MCamera camera = GetEditorCamera();
            world.Render(camera);
            world.PostRender(camera);
        }

        // A new start of the engine gets a new window.
        internal static void ResetStatics()
        {
            s_Selected.Clear();
            if (s_Form != null)
            {
                s_Form.Dispose();
            }
            s_Form = null;
            s_ToolBarsContainer = null;
            s_RenderPanel = null;
            s_GeneralPropertyGrid = null;
            s_XTextBox = s_YTextBox = s_ZTextBox = null;
            s_Camera = null;
            SelectionEnabled = TextInputEnabled = DrawEditorGraphics = MouseInBounds = true;
            HasFocus = false;
        }

        // Called when the world is unloaded.
        public static void Reset()
        {
            UnSelectAll();
        }

        // Clicks a toolbar item (drop-down items included) with this text, looking through the shown
        // toolbars, the most recently added first; false if there is none. BAR/TEXT looks only in
        // the toolbar named BAR.
        public static bool ClickToolButton(string text)
        {
            ToolStripContainer container = ToolBarsContainer;
            if (container == null)
            {
                return false;
            }
            int slash = text.IndexOf('/');
            string barName = slash >= 0 ? text.Substring(0, slash) : null;
            text = text.Substring(slash + 1);
            Control.ControlCollection controls = container.ContentPanel.Controls;
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                ToolStrip bar = controls[i] as ToolStrip;
                bool shown = bar != null && bar.Visible && (barName == null || bar.Name == barName);
                ToolStripItem item = shown ? FindItem(bar.Items, text) : null;
                if (item != null)
                {
                    item.PerformClick();
                    return true;
                }
            }
            return false;
        }

        // Sets a property of the object in the property grid from text, as typing it into the grid does.
        public static bool SetGridProperty(string name, string value)
        {
            PropertyGrid grid = GeneralPropertyGrid;
            object target = grid != null ? grid.SelectedObject : null;
            if (target == null)
            {
                return false;
            }
            PropertyDescriptor property = TypeDescriptor.GetProperties(target)[name];
            if (property == null || property.IsReadOnly)
            {
                return false;
            }
            object converted;
            try
            {
                converted = property.Converter.ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                // The grid refuses a value it can't convert, as a property grid does.
                return false;
            }
            property.SetValue(target, converted);
            grid.Refresh();
            return true;
        }

        private static ToolStripItem FindItem(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                if (item.Text == text)
                {
                    return item;
                }
                ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
                if (dropDown != null && dropDown.HasDropDownItems)
                {
                    ToolStripItem found = FindItem(dropDown.DropDownItems, text);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        // Screen (pixels, depth 0 at the near plane to 1 at the far plane) to world, through the editor camera.
        public static MVector UnProject(MVector screen)
        {
            MVector right, up, dir;
            MCamera camera = GetEditorCamera();
            CameraBasis(camera, out right, out up, out dir);
            float focal = FocalLength(camera);
            float depth = camera.NearClip + screen.z * (camera.FarClip - camera.NearClip);
            float sx = (screen.x - ViewportWidth() * 0.5f) / focal;
            float sy = -(screen.y - ViewportHeight() * 0.5f) / focal;
            MVector eye = camera.Location;
            return new MVector(
                eye.x + (dir.x + right.x * sx + up.x * sy) * depth,
                eye.y + (dir.y + right.y * sx + up.y * sy) * depth,
                eye.z + (dir.z + right.z * sx + up.z * sy) * depth);
        }

        // World to screen; z is between 0 and 1 only for points between the near and far planes.
        public static MVector Project(MVector point)
        {
            MVector right, up, dir;
            MCamera camera = GetEditorCamera();
            CameraBasis(camera, out right, out up, out dir);
            MVector eye = camera.Location;
            float px = point.x - eye.x;
            float py = point.y - eye.y;
            float pz = point.z - eye.z;
            float depth = px * dir.x + py * dir.y + pz * dir.z;
            if (depth <= 0.0f)
            {
                return new MVector(0, 0, -1);
            }
            float focal = FocalLength(camera);
            float sx = (px * right.x + py * right.y + pz * right.z) / depth;
            float sy = (px * up.x + py * up.y + pz * up.z) / depth;
            return new MVector(ViewportWidth() * 0.5f + sx * focal, ViewportHeight() * 0.5f - sy * focal,
                (depth - camera.NearClip) / (camera.FarClip - camera.NearClip));
        }

        // Whether the segment from start to end touches the box given by two opposite corners.
        public static bool CheckBox(MVector corner1, MVector corner2, MVector start, MVector end)
        {
            float tMin = 0.0f;
            float tMax = 1.0f;
            float[] min = { Math.Min(corner1.x, corner2.x), Math.Min(corner1.y, corner2.y), Math.Min(corner1.z, corner2.z) };
            float[] max = { Math.Max(corner1.x, corner2.x), Math.Max(corner1.y, corner2.y), Math.Max(corner1.z, corner2.z) };
            float[] origin = { start.x, start.y, start.z };
            float[] delta = { end.x - start.x, end.y - start.y, end.z - start.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(delta[i]) < 1e-8f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - origin[i]) / delta[i];
                float t2 = (max[i] - origin[i]) / delta[i];
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            return true;
        }

        // The camera's right, up and view directions, made unit length.
        internal static void CameraBasis(MCamera camera, out MVector right, out MVector up, out MVector dir)
        {
            MMatrix rotation = camera.Rotation;
            right = Unit(rotation.m0, new MVector(1, 0, 0));
            up = Unit(rotation.m1, new MVector(0, 1, 0));
            dir = Unit(rotation.m2, new MVector(0, 0, 1));
        }

        private static MVector Unit(MVector v, MVector fallback)
        {
            float length = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return length > 1e-6f ? new MVector(v.x / length, v.y / length, v.z / length) : fallback;
        }

        // Pixels per unit at unit depth, from the camera's vertical field of view.
        private static float FocalLength(MCamera camera)
        {
            float fov = camera.Fov > 1.0f && camera.Fov < 179.0f ? camera.Fov : 90.0f;
            return ViewportHeight() * 0.5f / (float)Math.Tan(fov * Math.PI / 360.0);
        }

        private static int ViewportWidth()
        {
            return s_RenderPanel != null && s_RenderPanel.ClientSize.Width > 0 ? s_RenderPanel.ClientSize.Width : ViewWidth;
        }

        private static int ViewportHeight()
        {
            return s_RenderPanel != null && s_RenderPanel.ClientSize.Height > 0 ? s_RenderPanel.ClientSize.Height : ViewHeight;
        }

        // Form > main split > its left panel > view split > its top panel > render host > RenderPanel,
        // a tab control with the property grid on the right, and the toolbar container on top whose
        // content panel starts with six toolbars (the last one, index 5, is the window toolbar).
        private static bool CreateWindow()
        {
            if (s_Form != null)
            {
                return true;
            }
            if (!MHelpers.EditorMode)
            {
                return false;
            }

            Form form = new Form();
            form.Name = "EditorForm";
            form.Text = "Editor";
            form.ClientSize = new Size(ViewWidth + 300, ViewHeight + 90);
            form.Activated += delegate { HasFocus = true; };
            form.Deactivate += delegate { HasFocus = false; };

            SplitContainer mainSplit = new SplitContainer();
            mainSplit.Name = "MainSplit";
            mainSplit.Dock = DockStyle.Fill;
            mainSplit.Orientation = Orientation.Vertical;

            SplitContainer viewSplit = new SplitContainer();
            viewSplit.Name = "ViewSplit";
            viewSplit.Dock = DockStyle.Fill;
            viewSplit.Orientation = Orientation.Horizontal;
            viewSplit.Panel2Collapsed = true;

            Panel renderHost = new Panel();
            renderHost.Name = "RenderHost";
            renderHost.Dock = DockStyle.Fill;

            Panel renderPanel = new Panel();
            renderPanel.Name = "RenderPanel";
            renderPanel.Dock = DockStyle.Fill;
            renderPanel.BackColor = Color.Black;
            renderPanel.MouseEnter += delegate { MouseInBounds = true; };
            renderPanel.MouseLeave += delegate { MouseInBounds = false; };

            renderHost.Controls.Add(renderPanel);
            viewSplit.Panel1.Controls.Add(renderHost);
            mainSplit.Panel1.Controls.Add(viewSplit);

            TabControl tabControl = new TabControl();
            tabControl.Name = "PropertiesTabControl";
            tabControl.Dock = DockStyle.Fill;
            TabPage propertiesPage = new TabPage("Properties");
            propertiesPage.Name = "PropertiesPage";
            PropertyGrid grid = new PropertyGrid();
            grid.Name = "GeneralPropertyGrid";
            grid.Dock = DockStyle.Fill;
            propertiesPage.Controls.Add(grid);
            tabControl.TabPages.Add(propertiesPage);
            mainSplit.Panel2.Controls.Add(tabControl);

            ToolStripContainer toolBars = new ToolStripContainer();
            toolBars.Name = "ToolBarsContainer";
            toolBars.Dock = DockStyle.Top;
            toolBars.Height = 80;

            ToolStrip fileBar = MakeToolBar("FileToolBar", 0, 0, "New", "Open", "Save");
            ToolStrip editBar = MakeToolBar("EditToolBar", 160, 0, "Delete", "Copy");
            editBar.Items[1].Click += delegate { CopySelected(); };
            ToolStrip gizmoBar = MakeToolBar("GizmoToolBar", 300, 0);
            AddGizmoButton(gizmoBar, "Move", MGizmoMode.MOVE);
            AddGizmoButton(gizmoBar, "Rotate", MGizmoMode.ROTATE);
            AddGizmoButton(gizmoBar, "Scale", MGizmoMode.SCALE);

            ToolStrip transformBar = MakeToolBar("TransformToolBar", 0, 25);
            s_XTextBox = AddAxisBox(transformBar, "X");
            s_YTextBox = AddAxisBox(transformBar, "Y");
            s_ZTextBox = AddAxisBox(transformBar, "Z");

            ToolStrip simulationBar = MakeToolBar("SimulationToolBar", 300, 25, "Play", "Simulate");
            simulationBar.Items[1].Click += delegate { MNxPhysics.SimulationStopped = !MNxPhysics.SimulationStopped; };
            ToolStrip windowBar = MakeToolBar("WindowToolBar", 500, 0);

            toolBars.ContentPanel.Controls.Add(fileBar);
            toolBars.ContentPanel.Controls.Add(editBar);
            toolBars.ContentPanel.Controls.Add(gizmoBar);
            toolBars.ContentPanel.Controls.Add(transformBar);
            toolBars.ContentPanel.Controls.Add(simulationBar);
            toolBars.ContentPanel.Controls.Add(windowBar);

            form.Controls.Add(mainSplit);
            form.Controls.Add(toolBars);

            s_Form = form;
            s_ToolBarsContainer = toolBars;
            s_RenderPanel = renderPanel;
            s_GeneralPropertyGrid = grid;

            form.Show();
            mainSplit.SplitterDistance = Math.Max(1, mainSplit.Width - 300);
            if (s_Selected.Count > 0)
            {
                grid.SelectedObject = s_Selected[s_Selected.Count - 1];
            }
            return true;
        }

        private static ToolStrip MakeToolBar(string name, int x, int y, params string[] buttons)
        {
            ToolStrip bar = new ToolStrip();
            bar.Name = name;
            bar.Dock = DockStyle.None;
            bar.Location = new Point(x, y);
            foreach (string text in buttons)
            {
                ToolStripButton button = new ToolStripButton(text);
                button.DisplayStyle = ToolStripItemDisplayStyle.Text;
                bar.Items.Add(button);
            }
            return bar;
        }

        private static void AddGizmoButton(ToolStrip bar, string text, MGizmoMode mode)
        {
            ToolStripButton button = new ToolStripButton(text);
            button.Name = text + "Button";
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.Click += delegate { MGizmo.CurrentMode = mode; };
            bar.Items.Add(button);
        }

        private static ToolStripTextBox AddAxisBox(ToolStrip bar, string axis)
        {
            bar.Items.Add(new ToolStripLabel(axis + ":"));
            ToolStripTextBox box = new ToolStripTextBox();
            // Mono's finalizer for a hosted text box lays out disposed fonts at exit; the window owns it instead.
            GC.SuppressFinalize(box);
            box.Name = axis + "TextBox";
            box.Text = "0";
            bar.Items.Add(box);
            return box;
        }
    }

    public partial class MActor
    {
        private bool m_Selectable = true;
        private bool m_Exportable = true;

        // Whether clicking the actor in the editor view may select it.
        public bool Selectable
        {
            get { return m_Selectable; }
            set { m_Selectable = value; }
        }

        // Whether the editor writes the actor out when it saves the scene.
        public bool Exportable
        {
            get { return m_Exportable; }
            set { m_Exportable = value; }
        }

        // Whether the editor has this actor selected.
        public bool IsSelected
        {
            get { return MEditor.IsActorSelected(this); }
        }
    }
}
