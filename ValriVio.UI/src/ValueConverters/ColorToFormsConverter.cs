/*
 * Maps a System.Drawing.Color to a Xamarin.Forms Color, falling back to Color.Default for anything
 * else, null included.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class ColorToFormsConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Color c)
            {
                // The 0–255 byte channels go to the integer FromRgba overload, so (255, 0, 0, 255)
                // stays opaque red.
                return Color.FromRgba(c.R, c.G, c.B, c.A);
            }

            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
