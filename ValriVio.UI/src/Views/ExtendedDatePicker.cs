/*
 * Adds a bindable HasUnderline flag to the standard DatePicker, false by default. Nothing in this
 * class reads the flag; it is only stored for whatever consumes the property.
 */
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.Views;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedDatePicker : DatePicker
    {
        public bool HasUnderline
        {
            get { return (bool)GetValue(HasUnderlineProperty); }
            set { SetValue(HasUnderlineProperty, value); }
        }

        public static readonly BindableProperty HasUnderlineProperty = BindableProperty.Create(
          propertyName: nameof(HasUnderline),
          returnType: typeof(bool),
          declaringType: typeof(ExtendedDatePicker),
          defaultValue: false);
    }
}
