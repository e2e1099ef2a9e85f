/*
 * Turns a base64 string into an image source; any other value, including null, gives null.
 */
using System;
using System.Globalization;
using System.IO;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class Base64ToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string base64)) return null;

            // Decoding happens inside the stream factory each time the image opens a stream, so
            // invalid base64 throws there rather than in Convert.
            return ImageSource.FromStream(() => new MemoryStream(System.Convert.FromBase64String(base64)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
