/*
 * Wraps a byte array as an image source; any other value gives null, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.IO;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve(AllMembers = true)]
    public class ByteToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] bytes)) return null;
            // Each stream request gets a fresh MemoryStream over the same array, so the source can
            // be opened more than once.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
