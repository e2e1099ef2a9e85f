/*
 * Turns a full file name into an icon character by taking its extension with Path.GetExtension and
 * handing that to the base table lookup.
 */
using System;
using System.Globalization;
using System.IO;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve( AllMembers = true )]
    public class FileNameToIconConverter : FileExtensionToIconConverter
    {
        public FileNameToIconConverter()
        {
        }

        public override object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            if(value == null)
            {
                // Unlike the base class, a null name gets the general file icon, not the one for
                // null.
                return Default;
            }
            if(!( value is string fileName ))
            {
                return (char)0;
            }
            var extension = Path.GetExtension( fileName );
            return base.Convert( extension , targetType , parameter , culture );
        }
    }
}
