/*
 * Adds a bindable Color to Switch, defaulting to Color.Default. The value is only stored here, and
 * no code in this class reads it.
 */
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedSwitch : Switch
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
           propertyName: nameof(Color),
           returnType: typeof(Color),
           declaringType: typeof(ExtendedSwitch),
           defaultValue: Color.Default);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
