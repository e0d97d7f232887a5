// Stand-in for the game engine's scripting API (not the engine): GUI controls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ScriptingSystem
{
    public enum MGUIControlState
    {
        Normal = 0,
        NORMAL = 0,
        Default = 0,
        Disabled = 1,
        Hidden = 2,
        Focus = 3,
        MouseOver = 4,
        MOUSEOVER = 4,
        Highlighted = 4,
        ACTIVEPRELIGHT = 4,
        MouseDown = 5,
        Selected = 5,
        ListFocus = 6
    }

    [Flags]
    public enum TEXT_FLAGS
    {
        LEFT = 0,
        LEFTJUSTIFY = 0,
        DT_LEFT = 0,
        CENTER = 1,
        RIGHT = 2,
        VCENTER = 4,
        BOTTOM = 8,
        WORDBREAK = 16,
        SINGLELINE = 32
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// Base of every control: keeps what the code sets. Click and HostSetValue act as the user
    /// does: they change the state, raise the control's own event, then the owning dialog's
    /// DialogEvent. Setting a property from code raises nothing.
    /// </summary>
    public class MGUIControl
    {
        protected const uint EventButtonClicked = 0x0101;
        protected const uint EventComboBoxSelectionChanged = 0x0201;
        protected const uint EventCheckBoxChanged = 0x0401;
        protected const uint EventSliderValueChanged = 0x0501;
        protected const uint EventEditBoxChange = 0x0602;
        protected const uint EventListBoxItemDoubleClick = 0x0701;
        protected const uint EventListBoxSelection = 0x0702;

        private readonly MVector locationVector = new MVector(0, 0, 0);
        private readonly Dictionary<MGUIControlState, uint> textColors = new Dictionary<MGUIControlState, uint>();

        public MGUIControl()
        {
            Visible = true;
            Enabled = true;
            Text = "";
        }

        /// <summary>
        /// The dialog whose Controls hold this control, or null.
        /// </summary>
        public MGUIDialog Parent { get; internal set; }

        public int ControlID { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public virtual string Text { get; set; }
        public uint TextFont { get; set; }
        public bool MouseOver { get; set; }
        public Size Size { get; set; }

        public MVector LocationVector
        {
            get { return locationVector; }
        }

        public Point Location
        {
            get { return new Point((int)locationVector.x, (int)locationVector.y); }
            set
            {
                locationVector.x = value.X;
                locationVector.y = value.Y;
            }
        }

        // Sounds are kept, never played.
        public float ControlSoundVolume { get; set; }
        public MSound MouseEnterSound { get; set; }
        public MSound MouseLeaveSound { get; set; }
        public MSound SelectedSound { get; set; }
        public MSound DeselectedSound { get; set; }
        public MSound KeyPressSound { get; set; }

        public void SetControlSoundVolume(float volume)
        {
            ControlSoundVolume = volume;
        }

        public void SetMouseEnterSound(MSound sound)
        {
            MouseEnterSound = sound;
        }

        public void SetMouseLeaveSound(MSound sound)
        {
            MouseLeaveSound = sound;
        }

        public void SetSelectedSound(MSound sound)
        {
            SelectedSound = sound;
        }

        public void SetDeselectedSound(MSound sound)
        {
            DeselectedSound = sound;
        }

        public void SetKeyPressSound(MSound sound)
        {
            KeyPressSound = sound;
        }

        public virtual void UseControlSoundScheme(MGUIControl other)
        {
            if (other == null)
            {
                return;
            }
            ControlSoundVolume = other.ControlSoundVolume;
            MouseEnterSound = other.MouseEnterSound;
            MouseLeaveSound = other.MouseLeaveSound;
            SelectedSound = other.SelectedSound;
            DeselectedSound = other.DeselectedSound;
            KeyPressSound = other.KeyPressSound;
        }

        public void SetTextColor(MGUIControlState state, uint color)
        {
            textColors[state] = color;
        }

        public uint GetTextColor(MGUIControlState state)
        {
            uint color;
            return textColors.TryGetValue(state, out color) ? color : 0;
        }

        /// <summary>
        /// Clicks this control as the user would. Returns null when clicked, else why not.
        /// </summary>
        public string Click()
        {
            return ClickIn(Parent);
        }

        /// <summary>
        /// Sets the control's value as the user would (see MGUIDialog.HostSet).
        /// </summary>
        public string HostSetValue(string value)
        {
            return SetIn(Parent, value);
        }

        internal string ClickIn(MGUIDialog lookedUpIn)
        {
            string reason = Blocker(lookedUpIn, false);
            if (reason != null)
            {
                return Fill(reason, lookedUpIn);
            }
            OnUserClick();
            return null;
        }

        internal string SetIn(MGUIDialog lookedUpIn, string value)
        {
            string reason = Blocker(lookedUpIn, true);
            if (reason != null)
            {
                return Fill(reason, lookedUpIn);
            }
            return OnUserSet(value ?? "");
        }

        private string Fill(string reason, MGUIDialog lookedUpIn)
        {
            MGUIDialog owner = Parent ?? lookedUpIn;
            return reason.Replace("{dialog}", owner != null ? owner.GetType().Name : "(none)")
                .Replace("{control}", Describe());
        }

        /// <summary>
        /// Why the user can't reach this control now (null when they can). A click or a set
        /// reaches only a visible, enabled control of a visible dialog.
        /// </summary>
        internal string Blocker(MGUIDialog lookedUpIn, bool set)
        {
            MGUIDialog owner = Parent ?? lookedUpIn;
            if (owner == null || !owner.Visible)
            {
                return "no visible dialog {dialog}";
            }
            if (!Visible || !Enabled || (!set && !IsClickable))
            {
                return "control {control} can't be clicked";
            }
            if (set && !IsSettable)
            {
                return "control {control} takes no value";
            }
            return null;
        }

        protected virtual bool IsClickable
        {
            get { return false; }
        }

        protected virtual bool IsSettable
        {
            get { return false; }
        }

        protected virtual void OnUserClick()
        {
        }

        protected virtual string OnUserSet(string value)
        {
            return "control " + Describe() + " takes no value";
        }

        /// <summary>
        /// Raises the control's own event with the control, then the owning dialog's DialogEvent.
        /// </summary>
        protected void Raise(SSystem_ControlEvent own, uint eventCode)
        {
            if (own != null)
            {
                own(this);
            }
            if (Parent != null)
            {
                Parent.RaiseDialogEvent(eventCode, this);
            }
        }

        private string Describe()
        {
            return GetType().Name + " " + ControlID;
        }
    }

    public class MGUIStatic : MGUIControl
    {
        public TEXT_FLAGS TextFormat { get; set; }
        public bool SingleLine { get; set; }
        public bool WordBreak { get; set; }
    }

    public class MGUITextBox : MGUIControl
    {
    }

    public class MGUIPictureLabel : MGUIControl
    {
        public MGUIPictureLabel()
        {
            TextureFilename = "";
            Opacity = 1.0f;
        }

        public string TextureFilename { get; set; }
        public float Opacity { get; set; }
    }

    public class MGUIButton : MGUIControl
    {
        public event SSystem_ControlEvent OnClick;

        protected override bool IsClickable
        {
            get { return true; }
        }

        protected override void OnUserClick()
        {
            Raise(OnClick, EventButtonClicked);
        }
    }

    public class MGUIPictureButton : MGUIButton
    {
        private readonly Dictionary<MGUIControlState, MTexture> textures = new Dictionary<MGUIControlState, MTexture>();
        private readonly Dictionary<MGUIControlState, uint> textureColors = new Dictionary<MGUIControlState, uint>();

        public void SetTexture(MGUIControlState state, MTexture texture, int width, int height)
        {
            textures[state] = texture;
        }

        public void SetTextureColor(MGUIControlState state, uint color)
        {
            textureColors[state] = color;
        }

        public MTexture GetTexture(MGUIControlState state)
        {
            MTexture texture;
            return textures.TryGetValue(state, out texture) ? texture : null;
        }

        public uint GetTextureColor(MGUIControlState state)
        {
            uint color;
            return textureColors.TryGetValue(state, out color) ? color : 0;
        }
    }

    public class MGUICheckBox : MGUIControl
    {
        public event SSystem_ControlEvent OnCheckedChanged;

        public bool Checked { get; set; }

        protected override bool IsSettable
        {
            get { return true; }
        }

        protected override bool IsClickable
        {
            get { return true; }
        }

        protected override void OnUserClick()
        {
            Checked = !Checked;
            Raise(OnCheckedChanged, EventCheckBoxChanged);
        }

        protected override string OnUserSet(string value)
        {
            string v = value.Trim().ToLowerInvariant();
            if (v == "true" || v == "1" || v == "on")
            {
                Checked = true;
            }
            else if (v == "false" || v == "0" || v == "off")
            {
                Checked = false;
            }
            else
            {
                return "check box value must be true or false: " + value;
            }
            Raise(OnCheckedChanged, EventCheckBoxChanged);
            return null;
        }
    }

    public class MGUISlider : MGUIControl
    {
        public MGUISlider()
        {
            Min = 0;
            Max = 100;
            UnitScale = 1.0f;
        }

        public int Value { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public float UnitScale { get; set; }

        protected override bool IsSettable
        {
            get { return true; }
        }

        protected override bool IsClickable
        {
            get { return true; }
        }

        /// <summary>
        /// A click on the slider releases it where it is: the value stays, the events fire.
        /// </summary>
        protected override void OnUserClick()
        {
            Raise(null, EventSliderValueChanged);
        }

        protected override string OnUserSet(string value)
        {
            int v;
            if (!int.TryParse(value.Trim(), out v))
            {
                return "slider value must be a whole number: " + value;
            }
            Value = Math.Max(Min, Math.Min(Max, v));
            Raise(null, EventSliderValueChanged);
            return null;
        }
    }

    public class MGUIEditBox : MGUIControl
    {
        public event SSystem_ControlEvent OnTextChanged;

        public uint TextColor { get; set; }
        public uint SelectedTextColor { get; set; }
        public uint SelectedBackColor { get; set; }
        public uint CaretColor { get; set; }

        protected override bool IsSettable
        {
            get { return true; }
        }

        // Typing is a value (HostSetValue), not a click.
        protected override string OnUserSet(string value)
        {
            Text = value;
            Raise(OnTextChanged, EventEditBoxChange);
            return null;
        }
    }

    /// <summary>
    /// Shows the key bound to one input control handle; a key name set as the user would
    /// (HostSetValue) binds that key to the control.
    /// </summary>
    public class MGUIInputBox : MGUIControl
    {
        public int ControlHandle { get; set; }

        public override string Text
        {
            get { return MInput.GetBinding(ControlHandle); }
            set { }
        }

        protected override bool IsSettable
        {
            get { return true; }
        }

        protected override string OnUserSet(string value)
        {
            MInput.SetBinding(MInput.GetControlName(ControlHandle), value);
            return null;
        }
    }

    /// <summary>
    /// Items with text and data, shared by list and combo boxes.
    /// </summary>
    public abstract class MGUIItemControl : MGUIControl
    {
        protected readonly List<string> itemTexts = new List<string>();
        protected readonly List<int> itemData = new List<int>();
        private int selectedIndex = -1;

        public int NumItems
        {
            get { return itemTexts.Count; }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = (value >= 0 && value < itemTexts.Count) ? value : -1; }
        }

        public string SelectedItemText
        {
            get { return selectedIndex >= 0 && selectedIndex < itemTexts.Count ? itemTexts[selectedIndex] : ""; }
        }

        public int SelectedItemData
        {
            get { return selectedIndex >= 0 && selectedIndex < itemData.Count ? itemData[selectedIndex] : 0; }
        }

        public string GetItemText(int index)
        {
            return itemTexts[index];
        }

        public int GetItemData(int index)
        {
            return itemData[index];
        }

        public virtual void AddItem(string text)
        {
            AddItem(text, 0);
        }

        public virtual void AddItem(string text, int data)
        {
            itemTexts.Add(text ?? "");
            itemData.Add(data);
        }

        public void InsertItem(int index, string text, int data)
        {
            index = Math.Max(0, Math.Min(itemTexts.Count, index));
            itemTexts.Insert(index, text ?? "");
            itemData.Insert(index, data);
            if (selectedIndex >= index)
            {
                selectedIndex++;
            }
        }

        public void RemoveItem(int index)
        {
            if (index < 0 || index >= itemTexts.Count)
            {
                return;
            }
            itemTexts.RemoveAt(index);
            itemData.RemoveAt(index);
            if (selectedIndex == index)
            {
                selectedIndex = -1;
            }
            else if (selectedIndex > index)
            {
                selectedIndex--;
            }
        }

        public void RemoveItemByData(int data)
        {
            RemoveItem(itemData.IndexOf(data));
        }

        public void RemoveAllItems()
        {
            itemTexts.Clear();
            itemData.Clear();
            selectedIndex = -1;
        }

        public void SetSelectedByData(int data)
        {
            int index = itemData.IndexOf(data);
            if (index >= 0)
            {
                selectedIndex = index;
            }
        }

        protected abstract SSystem_ControlEvent SelectionHandler { get; }

        protected abstract uint SelectionEvent { get; }

        protected override bool IsClickable
        {
            get { return itemTexts.Count > 0; }
        }

        protected override bool IsSettable
        {
            get { return true; }
        }

        /// <summary>
        /// A click picks the next item (wrapping round).
        /// </summary>
        protected override void OnUserClick()
        {
            selectedIndex = (selectedIndex + 1) % itemTexts.Count;
            Raise(SelectionHandler, SelectionEvent);
        }

        /// <summary>
        /// Picks the item with this text (any case), else the item at this index.
        /// </summary>
        protected override string OnUserSet(string value)
        {
            int index = -1;
            for (int i = 0; i < itemTexts.Count; i++)
            {
                if (string.Equals(itemTexts[i], value, StringComparison.OrdinalIgnoreCase))
                {
                    index = i;
                    break;
                }
            }
            if (index < 0 && (!int.TryParse(value.Trim(), out index) || index < 0 || index >= itemTexts.Count))
            {
                return "no item " + value;
            }
            selectedIndex = index;
            Raise(SelectionHandler, SelectionEvent);
            return null;
        }
    }

    public class MGUIComboBox : MGUIItemControl
    {
        private readonly Dictionary<MGUIControlState, uint> itemFontColors = new Dictionary<MGUIControlState, uint>();

        public event SSystem_ControlEvent OnSelectionChanged;

        public int DropHeight { get; set; }
        public uint ItemFont { get; set; }
        public uint SelectedItemFont { get; set; }
        public MSound DropDownSound { get; set; }

        public void SetDropDownSound(MSound sound)
        {
            DropDownSound = sound;
        }

        public void SetItemFontColor(MGUIControlState state, uint color)
        {
            itemFontColors[state] = color;
        }

        public override void UseControlSoundScheme(MGUIControl other)
        {
            base.UseControlSoundScheme(other);
            MGUIComboBox combo = other as MGUIComboBox;
            if (combo != null)
            {
                DropDownSound = combo.DropDownSound;
            }
        }

        /// <summary>
        /// The first item added becomes the selection.
        /// </summary>
        public override void AddItem(string text, int data)
        {
            base.AddItem(text, data);
            if (NumItems == 1)
            {
                SelectedIndex = 0;
            }
        }

        protected override SSystem_ControlEvent SelectionHandler
        {
            get { return OnSelectionChanged; }
        }

        protected override uint SelectionEvent
        {
            get { return EventComboBoxSelectionChanged; }
        }
    }

    public class MGUIListBox : MGUIItemControl
    {
        public event SSystem_ControlEvent OnSelectionChanged;
        public event SSystem_ControlEvent OnItemDBClicked;

        public HorizontalAlignment HAlignment { get; set; }
        public uint NormalFont { get; set; }
        public uint SelectedFont { get; set; }
        public uint NormalFontColor { get; set; }
        public uint SelectedFontColor { get; set; }

        protected override SSystem_ControlEvent SelectionHandler
        {
            get { return OnSelectionChanged; }
        }

        protected override uint SelectionEvent
        {
            get { return EventListBoxSelection; }
        }
    }
}
