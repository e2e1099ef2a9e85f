// Stand-in for Xamarin.Forms.Platform.Android: the Entry renderer and its EditText, written from the app's
// calls (the app's entry renderer derives from it). Text typed into the EditText goes to Entry.Text; the
// entry's text, placeholder, colour, font, alignment, read-only state and return key reach the EditText.
// The IME action key is left to the EditText's own handlers (the app's renderer takes it).
using System.ComponentModel;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        bool _updatingText;

        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                var editText = CreateNativeControl();
                SetNativeControl(editText);
                editText.TextChanged += OnNativeTextChanged;
            }

            UpdateText();
            UpdatePlaceholder();
            UpdateTextColor();
            UpdateFont();
            UpdateGravity();
            UpdateIsReadOnly();
            UpdateImeOptions();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null || Element == null)
            {
                return;
            }

            if (e.PropertyName == Entry.TextProperty.PropertyName || e.PropertyName == Entry.TextTransformProperty.PropertyName)
            {
                UpdateText();
            }
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
            {
                UpdatePlaceholder();
            }
            else if (e.PropertyName == Entry.TextColorProperty.PropertyName)
            {
                UpdateTextColor();
            }
            else if (e.PropertyName == Entry.FontSizeProperty.PropertyName || e.PropertyName == Entry.FontFamilyProperty.PropertyName
                || e.PropertyName == Entry.FontAttributesProperty.PropertyName)
            {
                UpdateFont();
            }
            else if (e.PropertyName == Entry.HorizontalTextAlignmentProperty.PropertyName || e.PropertyName == Entry.VerticalTextAlignmentProperty.PropertyName)
            {
                UpdateGravity();
            }
            else if (e.PropertyName == InputView.IsReadOnlyProperty.PropertyName)
            {
                UpdateIsReadOnly();
            }
            else if (e.PropertyName == Entry.ReturnTypeProperty.PropertyName)
            {
                UpdateImeOptions();
            }
        }

        void OnNativeTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            if (_updatingText || Element == null || Control == null)
            {
                return;
            }

            var text = Control.Text ?? string.Empty;
            if ((Element.Text ?? string.Empty) != text)
            {
                ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, text);
            }
        }

        void UpdateText()
        {
            var text = TextAppearance.Transform(Element.Text, Element.TextTransform) ?? string.Empty;
            if (Control.Text == text)
            {
                return;
            }

            _updatingText = true;
            try
            {
                Control.Text = text;
                Control.SetSelection(text.Length, text.Length);
            }
            finally
            {
                _updatingText = false;
            }
        }

        void UpdatePlaceholder()
        {
            Control.Hint = Element.Placeholder;
            if (!Element.PlaceholderColor.IsDefault)
            {
                Control.SetHintTextColor(Element.PlaceholderColor.ToAndroid());
            }
        }

        void UpdateTextColor()
        {
            // Setting TextColor back to Color.Default leaves the last colour on the EditText in
            // this stub, unlike Xamarin.Forms, which restores the control's original colour.
            if (!Element.TextColor.IsDefault)
            {
                Control.SetTextColor(Element.TextColor.ToAndroid());
            }
        }

        void UpdateFont()
        {
            TextAppearance.ApplyFont(Control, Element.FontFamily, Element.FontAttributes, Element.FontSize);
        }

        void UpdateGravity()
        {
            Control.Gravity = TextAppearance.ToGravity(Element.HorizontalTextAlignment, Element.VerticalTextAlignment);
        }

        void UpdateIsReadOnly()
        {
            var editable = !Element.IsReadOnly;
            Control.Focusable = editable;
            Control.FocusableInTouchMode = editable;
        }

        void UpdateImeOptions()
        {
            // Only ReturnType.Next gets its own action here, and every other return type gives
            // Done. Xamarin.Forms maps Go, Search and Send to their own IME actions as well.
            Control.ImeOptions = Element.ReturnType == ReturnType.Next ? ImeAction.Next : ImeAction.Done;
        }
    }
}
