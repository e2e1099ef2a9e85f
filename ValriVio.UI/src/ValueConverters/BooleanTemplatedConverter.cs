using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class BooleanTemplatedConverter<T> : IValueConverter
    {
        public T True { get; set; }
        public T False { get; set; }

        /// <summary>
        /// Only a boxed true yields True; false, null and non-bool values yield False.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b && b)
            {
                return True;
            }

            return False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
