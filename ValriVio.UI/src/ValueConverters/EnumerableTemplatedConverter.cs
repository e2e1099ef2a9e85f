/*
 * Returns one of two configured values of type T, depending on whether the bound collection has
 * any element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class EnumerableTemplatedConverter<T> : IValueConverter
    {
        public T Empty { get; set; }
        public T NotEmpty { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The pattern relies on covariance, so only sequences of reference types match; a
            // List<int>, a non-generic collection or null all fall through to Empty.
            if (value is IEnumerable<object> enumerable && enumerable.Any()) return NotEmpty;

            return Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
