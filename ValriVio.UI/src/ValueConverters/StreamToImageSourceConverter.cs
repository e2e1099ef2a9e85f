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
        /// The factory lambda hands back a fresh stream over the copied bytes each time it runs, so
        /// every read starts from the beginning.
        /// </summary>
        public object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            if(value is Stream stream)
            {
                var buffer = new MemoryStream();
                stream.CopyTo( buffer );
                var bytes = buffer.ToArray();
                return ImageSource.FromStream( () => new MemoryStream( bytes ) );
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
