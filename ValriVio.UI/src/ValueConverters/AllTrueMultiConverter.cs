/*
 * Combines several bound values into one boolean that is true only when every value is a boolean
 * true, and ConvertBack pushes a true back out to each source. An empty values array yields true,
 * because the loop finds nothing to reject.
 */
using System;
using System.Globalization;
using System.Linq;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
                return false;

            foreach (var value in values)
            {
                if (value is bool b)
                {
                    if (!b)
                        return false;
                }
                else
                {
                    // Null or any non-bool value counts as a failure, so [true, "x"] returns
                    // false.
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                // Only a true is pushed back; a false or non-bool value returns null because no
                // single assignment to the sources follows from it.
                if (targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
                    return null;

                if (b)
                    return targetTypes.Select(t => (object) true).ToArray();
            }

            return null;
        }
    }
}
