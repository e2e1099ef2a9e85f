using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    /// <summary>
    /// Maps the level of a list group (1 for the top groups, 2 and more for the groups inside them)
    /// to a value, e.g. the indent or the height of the group's header.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GroupLevelTemplatedConverter<T> : IValueConverter
    {
        public T TopLevel { get; set; }
        public T NestedLevel { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int level && level > 1)
            {
                return NestedLevel;
            }

            return TopLevel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
