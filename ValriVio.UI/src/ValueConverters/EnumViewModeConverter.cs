using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class EnumViewModeConverter : IValueConverter
    {
        /// <summary>
        /// True when the bound enum value has the name given as the parameter, e.g. a view shown
        /// only in one mode; null values and parameters give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            return string.Equals(value.ToString(), parameter.ToString(), StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
