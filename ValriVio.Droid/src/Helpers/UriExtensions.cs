/*
 * Suggests a file name for a content URI, preferring the provider's display name and falling back
 * on the MIME type or the URI path.
 */
using System;
using Android.Content;
using Android.Net;
using System.IO;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    public static class UriExtensions
    {
        public static string GetSuggestedFileName(this Android.Net.Uri uri, ContentResolver contentResolver)
        {
            string fileName = null;
            var cursor = contentResolver.Query(uri, null, null, null, null);
            try {
                // The cursor is closed in finally, even if reading the display name column throws.
                if (cursor != null && cursor.MoveToFirst())
                    fileName = cursor.GetString(cursor.GetColumnIndex("_display_name"));
            } finally {
                cursor?.Close();
            }
            
            if (string.IsNullOrEmpty(fileName))
            {
                // A JPEG or PNG without a name gets one built from the current local time plus the
                // matching extension; any other type uses the last segment of the URI path.
                switch (contentResolver.GetType(uri))
                {
                    case "image/jpeg":
                        fileName = $"{DateTime.Now:yyyy.MM.dd HH.mm.ss}.jpeg";
                        break;
                    case "image/png":
                        fileName = $"{DateTime.Now:yyyy.MM.dd HH.mm.ss}.png";
                        break;
                    default:
                        fileName = Path.GetFileName(uri.Path);
                        break;
                }
            }

            return fileName;
        }
    }
}
