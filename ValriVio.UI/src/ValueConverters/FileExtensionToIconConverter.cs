/*
 * Maps a file extension string to a single icon character for display, through a fixed lookup
 * table built in the constructor. Convert picks one of three fallbacks: one for a null value, zero
 * for a non-string value, and a general icon for any extension not in the table. The members are
 * virtual and protected so a subclass can reuse the table and fallbacks, as the file-name
 * converter does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve( AllMembers = true )]
    public class FileExtensionToIconConverter : IValueConverter
    {
        protected IReadOnlyDictionary<string, char> ExtensionIcons { get; }
        protected char Null { get; } = '\uF07B';
        protected char Default { get; } = '\uF15B';

        public FileExtensionToIconConverter()
        {
            // Keys carry the leading dot and are lower case, and the default comparer is
            // case-sensitive, so ".PDF" or "pdf" is not found and yields Default.
            ExtensionIcons = new Dictionary<string, char>{
                { ".doc", '\uF1C2' },
                { ".docx", '\uF1C2' },
                { ".rtf", '\uF1C2' },
                { ".odt", '\uF1C2' },
                { ".fodt", '\uF1C2' },
                { ".avi", '\uF1C8' },
                { ".flv", '\uF1C8' },
                { ".mkv", '\uF1C8' },
                { ".mp4", '\uF1C8' },
                { ".ppt", '\uF1C4' },
                { ".pptx", '\uF1C4' },
                { ".odp", '\uF1C4' },
                { ".fodp", '\uF1C4' },
                { ".gif", '\uF1C5' },
                { ".jpg", '\uF1C5' },
                { ".jpeg", '\uF1C5' },
                { ".png", '\uF1C5' },
                { ".xls", '\uF1C3' },
                { ".xlsx", '\uF1C3' },
                { ".csv", '\uF1C3' },
                { ".ods", '\uF1C3' },
                { ".fods", '\uF1C3' },
                { ".css", '\uF1C9' },
                { ".html", '\uF1C9' },
                { ".js", '\uF1C9' },
                { ".xml", '\uF1C9' },
                { ".aac", '\uF1C7' },
                { ".mp3", '\uF1C7' },
                { ".ogg", '\uF1C7' },
                { ".gz", '\uF1C6' },
                { ".zip", '\uF1C6' },
                { ".rar", '\uF1C6' },
                { ".7z", '\uF1C6' },
                { ".pdf", '\uF1C1' },
                { ".txt", '\uF15C' },
                { ".msg", '\uF15C' },
                { ".eml", '\uF15C' },
            };
        }

        public virtual object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            if(value == null)
            {
                return Null;
            }
            if(!( value is string extension ))
            {
                // A non-string input, such as a number, yields the zero character rather than an
                // icon.
                return (char)0;
            }
            if(ExtensionIcons.TryGetValue( extension , out var icon ))
            {
                return icon;
            }
            // An empty string, or any unlisted extension, lands here.
            return Default;
        }

        public virtual object ConvertBack( object value , Type targetType , object parameter , CultureInfo culture )
        {
            return null;
        }
    }
}
