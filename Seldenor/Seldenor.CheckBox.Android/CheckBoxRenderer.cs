/*
 * Shows the Forms CheckBox as a native Android check box and keeps the two in step.
 * OnElementChanged makes the native control once, hooks its CheckedChange and copies IsToggled
 * into Checked. OnElementPropertyChanged repeats that copy whenever IsToggled changes, and a tick
 * by the user flows back through Handle_CheckedChange into IsToggled. Dispose unhooks the handler.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using FormsCheckBox = Seldenor.CheckBox.Core.CheckBox;
using NativeCheckBox = Android.Widget.CheckBox;

[assembly: ExportRenderer(typeof(Seldenor.CheckBox.Core.CheckBox), typeof(Seldenor.CheckBox.Android.CheckBoxRenderer))]

namespace Seldenor.CheckBox.Android
{
    /// <summary>
    /// Draws the Forms CheckBox as a native check box and writes the user's tick back into
    /// IsToggled.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CheckBoxRenderer : ViewRenderer<FormsCheckBox, NativeCheckBox>
    {
        /// <summary>
        /// Call once at start-up, so this assembly is loaded and its renderer export is found.
        /// </summary>
        public static void Init()
        {
        }

        public CheckBoxRenderer(Context context) : base(context)
        {
        }

        protected override NativeCheckBox CreateNativeControl()
        {
            return new NativeCheckBox(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsCheckBox> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            // Only the first element creates the control, so a swapped-in element reuses it and
            // the handler is never added twice.
            if (Control == null)
            {
                var checkBox = CreateNativeControl();
                checkBox.CheckedChange += Handle_CheckedChange;
                SetNativeControl(checkBox);
            }

            // Runs for every new element, so a reused control shows the new element's state.
            Control.Checked = e.NewElement.IsToggled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == FormsCheckBox.IsToggledProperty.PropertyName && Control != null)
            {
                Control.Checked = Element.IsToggled;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                // Unhooked so a later tick no longer reaches this renderer.
                Control.CheckedChange -= Handle_CheckedChange;
            }

            base.Dispose(disposing);
        }

        private void Handle_CheckedChange(object sender, EventArgs e)
        {
            if (Element != null)
            {
                // Setting Checked raises CheckedChange only on a real change, and the value
                // written here then equals IsToggled already, so the round trip stops.
                Element.IsToggled = Control.Checked;
            }
        }
    }
}
