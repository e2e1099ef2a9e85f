// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The extension <-> MIME type table for the common document, picture and mail types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions and types are known here, so any other lookup gives null;
        /// Android's table holds far more.
        /// </summary>
        static readonly (string extension, string mimeType)[] Table =
        {
            ("pdf", "application/pdf"),
            ("jpg", "image/jpeg"),
            ("jpeg", "image/jpeg"),
            ("jpe", "image/jpeg"),
            ("png", "image/png"),
            ("gif", "image/gif"),
            ("bmp", "image/bmp"),
            ("webp", "image/webp"),
            ("heic", "image/heic"),
            ("heif", "image/heif"),
            ("tif", "image/tiff"),
            ("tiff", "image/tiff"),
            ("svg", "image/svg+xml"),
            ("txt", "text/plain"),
            ("text", "text/plain"),
            ("log", "text/plain"),
            ("csv", "text/csv"),
            ("htm", "text/html"),
            ("html", "text/html"),
            ("css", "text/css"),
            ("xml", "text/xml"),
            ("json", "application/json"),
            ("rtf", "application/rtf"),
            ("eml", "message/rfc822"),
            ("msg", "application/vnd.ms-outlook"),
            ("doc", "application/msword"),
            ("dot", "application/msword"),
            ("docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
            ("xls", "application/vnd.ms-excel"),
            ("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
            ("ppt", "application/vnd.ms-powerpoint"),
            ("pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation"),
            ("odt", "application/vnd.oasis.opendocument.text"),
            ("ods", "application/vnd.oasis.opendocument.spreadsheet"),
            ("zip", "application/zip"),
            ("7z", "application/x-7z-compressed"),
            ("rar", "application/x-rar-compressed"),
            ("mp3", "audio/mpeg"),
            ("m4a", "audio/mp4"),
            ("wav", "audio/x-wav"),
            ("mp4", "video/mp4"),
            ("3gp", "video/3gpp"),
            ("mov", "video/quicktime"),
            ("vcf", "text/x-vcard"),
            ("ics", "text/calendar"),
            ("apk", "application/vnd.android.package-archive"),
        };

        static readonly Dictionary<string, string> sByExtension = Table.GroupBy(e => e.extension).ToDictionary(g => g.Key, g => g.First().mimeType, StringComparer.Ordinal);
        static readonly Dictionary<string, string> sByMimeType = Table.GroupBy(e => e.mimeType).ToDictionary(g => g.Key, g => g.First().extension, StringComparer.Ordinal);

        MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The MIME type of an extension (lower case, without the dot, as on Android), or null.</summary>
        public string GetMimeTypeFromExtension(string extension) =>
            !string.IsNullOrEmpty(extension) && sByExtension.TryGetValue(extension, out var mimeType) ? mimeType : null;

        public string GetExtensionFromMimeType(string mimeType) =>
            !string.IsNullOrEmpty(mimeType) && sByMimeType.TryGetValue(mimeType, out var extension) ? extension : null;

        public bool HasExtension(string extension) => GetMimeTypeFromExtension(extension) != null;

        public bool HasMimeType(string mimeType) => GetExtensionFromMimeType(mimeType) != null;

        /// <summary>The extension of the last path segment of a URL (query and fragment ignored), or "".</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            var end = url.IndexOfAny(new[] { '?', '#' });
            if (end >= 0)
            {
                url = url.Substring(0, end);
            }

            // Any characters are accepted in the file name here. Android returns "" when the name
            // holds characters other than letters, digits and a few signs such as '.', '-', '_',
            // '(', ')' and '%'.
            var name = url.Substring(url.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : string.Empty;
        }
    }
}
