/*
 * Picks one of two configured values of any type, depending on whether the bound value is a
 * non-empty string.
 */
using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve( AllMembers = true )]
    public class StringTemplatedConverter<T> : IValueConverter
    {
        public T EmptyString { get; set; }
        public T NotEmptyString { get; set; }

        public object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            // Whitespace-only strings count as not empty; null and non-string values fall through
            // to EmptyString.
            if(value is string str && !string.IsNullOrEmpty( str ))
            {
                return NotEmptyString;
            }

            return EmptyString;
        }

        public object ConvertBack( object value , Type targetType , object parameter , CultureInfo culture )
        {
            return null;
        }
    }
}
