// Stand-in for the game engine's scripting API (not the engine): the editor's property-grid attributes and type editors.
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ScriptingSystem
{
    // Range of a property's slider: slider positions run from MinValue to MaxValue, and the value is position / Factor.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SliderRangeAttribute : Attribute
    {
        public SliderRangeAttribute()
        {
            MinValue = 0.0f;
            MaxValue = 100.0f;
            Factor = 1.0f;
        }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public float Factor { get; set; }
    }

    // Names the method of the edited object that saves to the file the property holds.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SaveMethodAttribute : Attribute
    {
        public string MethodName { get; set; }
    }

    // Marks a property that is not written out when the object is saved.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UnSerializableAttribute : Attribute
    {
    }

    // Edits a number with a drop-down slider ranged by the property's SliderRange.
    public class SliderEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider != null
                ? (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService))
                : null;
            if (service == null || value == null)
            {
                return value;
            }

            SliderRangeAttribute range = GetRange(context);
            TrackBar slider = new TrackBar();
            slider.Minimum = (int)range.MinValue;
            slider.Maximum = Math.Max(slider.Minimum, (int)range.MaxValue);
            slider.TickStyle = TickStyle.None;
            slider.Value = ToPosition(range, slider, value);
            service.DropDownControl(slider);
            return FromPosition(range, slider.Value, value.GetType());
        }

        internal static SliderRangeAttribute GetRange(ITypeDescriptorContext context)
        {
            SliderRangeAttribute range = null;
            if (context != null && context.PropertyDescriptor != null)
            {
                range = (SliderRangeAttribute)context.PropertyDescriptor.Attributes[typeof(SliderRangeAttribute)];
            }
            return range ?? new SliderRangeAttribute();
        }

        internal static int ToPosition(SliderRangeAttribute range, TrackBar slider, object value)
        {
            double factor = range.Factor == 0.0f ? 1.0 : range.Factor;
            double position = Math.Round(Convert.ToDouble(value) * factor);
            return (int)Math.Max(slider.Minimum, Math.Min(slider.Maximum, position));
        }

        internal static object FromPosition(SliderRangeAttribute range, int position, Type valueType)
        {
            double factor = range.Factor == 0.0f ? 1.0 : range.Factor;
            return Convert.ChangeType(position / factor, valueType);
        }
    }

    // Picks a file to save to, stores it in the property, then calls the object's SaveMethod.
    public class FileSaveEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = value as string ?? "";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return value;
                }
                string fileName = dialog.FileName;
                Save(context, fileName);
                return fileName;
            }
        }

        // Sets the property to the file name and calls the method its SaveMethod attribute names.
        public static void Save(ITypeDescriptorContext context, string fileName)
        {
            if (context == null || context.Instance == null || context.PropertyDescriptor == null)
            {
                return;
            }
            context.PropertyDescriptor.SetValue(context.Instance, fileName);

            SaveMethodAttribute save = (SaveMethodAttribute)context.PropertyDescriptor.Attributes[typeof(SaveMethodAttribute)];
            if (save == null || string.IsNullOrEmpty(save.MethodName))
            {
                return;
            }
            MethodInfo method = context.Instance.GetType().GetMethod(save.MethodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(context.Instance, null);
            }
        }
    }
}
