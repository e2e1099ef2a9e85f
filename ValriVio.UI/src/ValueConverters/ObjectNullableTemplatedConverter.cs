/*
 * A value converter choosing between two values set in XAML: a null binding value gives Null, and
 * anything else, even an empty string or zero, gives NotNull; ConvertBack always returns null.
 */
using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class ObjectNullableTemplatedConverter<T> : IValueConverter
    {
        public T Null { get; set; }
        public T NotNull { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Null;
            }

            return NotNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
