/*
 * Chooses NegativeColor for negative decimal, double or float values and DefaultColor for
 * everything else, including other numeric types such as int.
 */
using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve( AllMembers = true )]
    public class NumberToColorConverter : IValueConverter
    {
        public Color NegativeColor { get; set; }
        public Color DefaultColor { get; set; }

        public object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            if(value is decimal number)
            {
                return number < 0 ? NegativeColor : DefaultColor;
            }
            else if(value is double doubleNumber)
            {
                // NaN and negative zero are not less than zero, so they get DefaultColor.
                return doubleNumber < 0 ? NegativeColor : DefaultColor;
            }
            else if(value is float floatNumber)
            {
                return floatNumber < 0 ? NegativeColor : DefaultColor;
            }
            return DefaultColor;
        }

        public object ConvertBack( object value , Type targetType , object parameter , CultureInfo culture )
        {
            // Any input gives back a boxed int zero, whatever the target type.
            return 0;
        }
    }
}
