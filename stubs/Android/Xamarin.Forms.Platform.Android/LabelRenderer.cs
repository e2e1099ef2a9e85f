// Stand-in for Xamarin.Forms.Platform.Android: the Label renderer, written from the app's calls (the app's
// label renderers derive from it and use its TextView). The TextView shows the label's text, alignment,
// colour, size and font, and follows their changes.
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override TextView CreateNativeControl() => new TextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(CreateNativeControl());
                }

                UpdateText();
                UpdateGravity();
                UpdateTextColor();
                UpdateFont();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null || Element == null)
            {
                return;
            }

            // Only these properties are followed; the Xamarin.Forms renderer also applies line
            // break mode, maximum lines and text decorations.
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName
                || e.PropertyName == Label.TextTransformProperty.PropertyName)
            {
                UpdateText();
            }
            else if (e.PropertyName == Label.HorizontalTextAlignmentProperty.PropertyName || e.PropertyName == Label.VerticalTextAlignmentProperty.PropertyName)
            {
                UpdateGravity();
            }
            else if (e.PropertyName == Label.TextColorProperty.PropertyName)
            {
                UpdateTextColor();
            }
            else if (e.PropertyName == Label.FontSizeProperty.PropertyName || e.PropertyName == Label.FontFamilyProperty.PropertyName
                || e.PropertyName == Label.FontAttributesProperty.PropertyName)
            {
                UpdateFont();
            }
        }

        void UpdateText()
        {
            // Formatted text becomes plain text here, so the spans' colours and fonts never reach
            // the TextView; the Xamarin.Forms renderer sets a styled spannable built from the
            // spans.
            var text = Element.FormattedText != null ? Element.FormattedText.ToString() : Element.Text;
            Control.Text = TextAppearance.Transform(text, Element.TextTransform);
        }

        void UpdateGravity()
        {
            Control.Gravity = TextAppearance.ToGravity(Element.HorizontalTextAlignment, Element.VerticalTextAlignment);
        }

        void UpdateTextColor()
        {
            // A colour set back to default keeps the previous colour in this stub; the
            // Xamarin.Forms renderer restores the TextView's original colour.
            if (!Element.TextColor.IsDefault)
            {
                Control.SetTextColor(Element.TextColor.ToAndroid());
            }
        }

        void UpdateFont()
        {
            TextAppearance.ApplyFont(Control, Element.FontFamily, Element.FontAttributes, Element.FontSize);
        }
    }

    /// <summary>What the text renderers share: alignment to gravity, text transform, font.</summary>
    internal static class TextAppearance
    {
        public static GravityFlags ToGravity(TextAlignment horizontal, TextAlignment vertical)
        {
            GravityFlags flags;
            switch (horizontal)
            {
                case TextAlignment.Center:
                    flags = GravityFlags.CenterHorizontal;
                    break;
                case TextAlignment.End:
                    flags = GravityFlags.End;
                    break;
                default:
                    flags = GravityFlags.Start;
                    break;
            }

            switch (vertical)
            {
                case TextAlignment.Center:
                    return flags | GravityFlags.CenterVertical;
                case TextAlignment.End:
                    return flags | GravityFlags.Bottom;
                default:
                    return flags | GravityFlags.Top;
            }
        }

        public static string Transform(string text, TextTransform transform)
        {
            if (text == null)
            {
                return null;
            }

            switch (transform)
            {
                case TextTransform.Uppercase:
                    return text.ToUpperInvariant();
                case TextTransform.Lowercase:
                    return text.ToLowerInvariant();
                default:
                    return text;
            }
        }

        public static void ApplyFont(TextView view, string fontFamily, FontAttributes attributes, double fontSize)
        {
            if (fontSize > 0)
            {
                view.SetTextSize(ComplexUnitType.Sp, (float)fontSize);
            }

            if (!string.IsNullOrEmpty(fontFamily) || attributes != FontAttributes.None)
            {
                view.Typeface = FontExtensions.ToTypeFace(fontFamily, attributes);
            }
        }
    }
}
