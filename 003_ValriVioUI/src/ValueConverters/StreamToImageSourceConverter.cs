using System;
using System.Globalization;
using System.IO;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve( AllMembers = true )]
    public class StreamToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// The factory lambda hands back the same stream each time it runs, so a second read starts
        /// wherever the previous read left its position.
        /// </summary>
        public object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            if(value is Stream stream)
            {
                return ImageSource.FromStream( () => stream );
            }
            // Any non-Stream value, null included, gives a null source.
            return null;
        }

        public object ConvertBack( object value , Type targetType , object parameter , CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
