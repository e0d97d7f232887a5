// Stand-in for the game engine's scripting API (not the engine): GUI dialogs, the GUI system and host clicks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace ScriptingSystem
{
    public delegate void SSystem_ControlEvent(MGUIControl Control);

    public delegate void SSystem_DialogEvent(uint Event, int ControlID, MGUIControl Control);

    /// <summary>
    /// The controls of one dialog. Adding a control makes the dialog its owner.
    /// </summary>
    public class MGUIControlCollection : IEnumerable<MGUIControl>
    {
        private readonly MGUIDialog owner;
        private readonly List<MGUIControl> items = new List<MGUIControl>();

        public MGUIControlCollection(MGUIDialog owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public MGUIControl this[int index]
        {
            get { return items[index]; }
        }

        public void Add(MGUIControl control)
        {
            if (control == null || items.Contains(control))
            {
                return;
            }
            if (control.Parent != null && control.Parent != owner)
            {
                control.Parent.Controls.Remove(control);
            }
            items.Add(control);
            control.Parent = owner;
        }

        public void Remove(MGUIControl control)
        {
            if (control != null && items.Remove(control) && control.Parent == owner)
            {
                control.Parent = null;
            }
        }

        public bool Contains(MGUIControl control)
        {
            return items.Contains(control);
        }

        public IEnumerator<MGUIControl> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// A GUI window. Every dialog registers itself in MGUIDialogs when it is made.
    /// </summary>
    public class MGUIDialog
    {
        public static List<MGUIDialog> MGUIDialogs = new List<MGUIDialog>();

        private readonly MGUIControlCollection controls;

        public MGUIDialog()
        {
            controls = new MGUIControlCollection(this);
            Visible = true;
            Enabled = true;
            Text = "";
            MGUIDialogs.Add(this);
        }

        public event SSystem_DialogEvent DialogEvent;

        /// <summary>
        /// Set by a dialog that handles its controls' events through DialogEvent; DialogEvent is
        /// raised only when it is true.
        /// </summary>
        protected bool hasDialogEventHandler;

        public MGUIControlCollection Controls
        {
            get { return controls; }
        }

        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool EnableCaption { get; set; }
        public bool EnableMinimize { get; set; }
        public bool EnableMouseInput { get; set; }
        public bool Draggable { get; set; }
        public bool DrawBackground { get; set; }
        public bool Focusable { get; set; }
        public bool Minimized { get; set; }
        public string Text { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }

        public MVector SizeVector
        {
            get { return new MVector(Size.Width, Size.Height, 0); }
            set { Size = new Size((int)value.x, (int)value.y); }
        }

        /// <summary>
        /// The engine window behind this dialog; in the stand-in the dialog itself.
        /// </summary>
        public MGUIDialog Window
        {
            get { return this; }
        }

        public uint AddFont(string faceName, int height)
        {
            return AddFont(faceName, height, false);
        }

        public uint AddFont(string faceName, int height, bool bold)
        {
            return (uint)MCanvas.RegisterFont(faceName, height, bold);
        }

        public virtual void MakeVisible()
        {
            Visible = true;
        }

        public virtual void MakeHidden()
        {
            Visible = false;
        }

        public void BringToTop()
        {
        }

        public virtual void OnRender()
        {
        }

        public virtual void ResolutionChanged(int oldWidth, int oldHeight, int baseWidth)
        {
        }

        internal void RaiseDialogEvent(uint eventCode, MGUIControl control)
        {
            SSystem_DialogEvent handler = DialogEvent;
            if (hasDialogEventHandler && handler != null)
            {
                handler(eventCode, control.ControlID, control);
            }
        }

        /// <summary>
        /// Clicks a control of a visible dialog. The dialog is named by its class name or its Text,
        /// the control by its field name in the dialog object (name[i] for arrays) or its ControlID.
        /// Returns null when the control was clicked, else a one-line reason.
        /// </summary>
        public static string HostClick(string dialog, string control)
        {
            return HostAct(dialog, control, false, delegate (MGUIDialog d, MGUIControl c) { return c.ClickIn(d); });
        }

        /// <summary>
        /// Sets a control the way a user would (check box state, slider value, edit box text, list
        /// or combo item by text or index, key box key name) and raises its events; same lookup and
        /// rules as HostClick.
        /// </summary>
        public static string HostSet(string dialog, string control, string value)
        {
            return HostAct(dialog, control, true, delegate (MGUIDialog d, MGUIControl c) { return c.SetIn(d, value); });
        }

        /// <summary>
        /// Forgets every dialog (for a fresh start in one process).
        /// </summary>
        public static void HostReset()
        {
            MGUIDialogs.Clear();
            MGUISystem.SetMessageBoxWindow(null);
        }

        // A new start (Engine.Start after a shutdown) begins with no dialogs, as a new engine process does.
        internal static void ResetStatics()
        {
            HostReset();
        }

        private static string HostAct(string dialogName, string controlName, bool set, Func<MGUIDialog, MGUIControl, string> act)
        {
            List<MGUIDialog> dialogs = FindDialogs(dialogName);
            string firstError = null;
            bool anyControl = false;
            foreach (MGUIDialog dialog in dialogs)
            {
                foreach (MGUIControl candidate in FindControls(dialog, controlName))
                {
                    anyControl = true;
                    string reason = candidate.Blocker(dialog, set);
                    if (reason == null)
                    {
                        return act(dialog, candidate);
                    }
                    if (firstError == null)
                    {
                        firstError = reason;
                    }
                }
            }
            if (dialogs.Count == 0)
            {
                return "no visible dialog " + dialogName;
            }
            if (!anyControl)
            {
                return "no control " + controlName + " in dialog " + dialogName;
            }
            return firstError.Replace("{dialog}", dialogName).Replace("{control}", controlName);
        }

        private static List<MGUIDialog> FindDialogs(string name)
        {
            List<MGUIDialog> found = new List<MGUIDialog>();
            for (int i = MGUIDialogs.Count - 1; i >= 0; i--)
            {
                MGUIDialog dialog = MGUIDialogs[i];
                Type type = dialog.GetType();
                if (string.Equals(type.Name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(type.FullName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(dialog.Text, name, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(dialog);
                }
            }
            return found;
        }

        private static List<MGUIControl> FindControls(MGUIDialog dialog, string name)
        {
            List<KeyValuePair<string, MGUIControl>> named = NamedControls(dialog);
            List<MGUIControl> found = new List<MGUIControl>();
            foreach (KeyValuePair<string, MGUIControl> pair in named)
            {
                if (pair.Key == name)
                {
                    found.Add(pair.Value);
                }
            }
            if (found.Count == 0)
            {
                foreach (KeyValuePair<string, MGUIControl> pair in named)
                {
                    if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                    {
                        found.Add(pair.Value);
                    }
                }
            }
            int id;
            if (found.Count == 0 && int.TryParse(name, out id))
            {
                foreach (KeyValuePair<string, MGUIControl> pair in named)
                {
                    if (pair.Value.ControlID == id && !found.Contains(pair.Value))
                    {
                        found.Add(pair.Value);
                    }
                }
                foreach (MGUIControl control in dialog.Controls)
                {
                    if (control.ControlID == id && !found.Contains(control))
                    {
                        found.Add(control);
                    }
                }
            }
            return found;
        }

        private static List<KeyValuePair<string, MGUIControl>> NamedControls(MGUIDialog dialog)
        {
            List<KeyValuePair<string, MGUIControl>> result = new List<KeyValuePair<string, MGUIControl>>();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = dialog.GetType(); type != null && type != typeof(MGUIDialog); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    object value = field.GetValue(dialog);
                    MGUIControl control = value as MGUIControl;
                    if (control != null)
                    {
                        result.Add(new KeyValuePair<string, MGUIControl>(field.Name, control));
                        continue;
                    }
                    IEnumerable list = value as IEnumerable;
                    if (list != null && !(value is string))
                    {
                        int index = 0;
                        foreach (object item in list)
                        {
                            MGUIControl element = item as MGUIControl;
                            if (element != null)
                            {
                                result.Add(new KeyValuePair<string, MGUIControl>(field.Name + "[" + index + "]", element));
                            }
                            index++;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The engine's GUI switch and message box.
    /// </summary>
    public static class MGUISystem
    {
        private static MGUIDialog messageBox;
        private static float messageBoxShownAt;
        private static float messageBoxSeconds;

        public static bool DisplayGUI { get; set; }

        public static MGUIDialog MessageBoxWindow
        {
            get { return messageBox; }
        }

        public static void SetMessageBoxWindow(MGUIDialog window)
        {
            messageBox = window;
        }

        /// <summary>
        /// Fills the registered message box (caption and its first static text) and shows it; a
        /// positive seconds hides it again after that long.
        /// </summary>
        public static void DisplayMessageBox(string title, string text, float seconds)
        {
            Console.WriteLine("[message box] " + title + ": " + text);
            if (messageBox == null)
            {
                return;
            }
            messageBox.Text = title;
            foreach (MGUIControl control in messageBox.Controls)
            {
                if (control is MGUIStatic)
                {
                    control.Text = text;
                    break;
                }
            }
            messageBox.Visible = true;
            messageBox.Enabled = true;
            messageBoxShownAt = MHelpers.Seconds;
            messageBoxSeconds = seconds;
        }

        /// <summary>
        /// Draws nothing; closes a timed message box whose time is up.
        /// </summary>
        public static void Render()
        {
            UpdateMessageBox();
        }

        internal static void UpdateMessageBox()
        {
            if (messageBox != null && messageBox.Visible && messageBoxSeconds > 0
                && MHelpers.Seconds - messageBoxShownAt >= messageBoxSeconds)
            {
                messageBox.Visible = false;
                messageBoxSeconds = 0;
            }
        }
    }
}

namespace ScriptingSystem.GUI
{
    // The namespace the game imports; the GUI types it uses live in ScriptingSystem.
    internal static class NamespaceMarker
    {
    }
}
