// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// AndroidX's FileProvider: content://<authority>/<root name>/<path> URIs for files under the roots of
// its paths resource (files-path, cache-path, external-path, external-files-path, external-cache-path,
// root-path), and those URIs back to the files for the ContentResolver. The device registers one per
// FileProvider in the app's manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.StandIn;

namespace AndroidX.Core.Content
{
    public class FileProvider : ContentProvider
    {
        readonly List<(string name, string path)> _roots = new List<(string name, string path)>();

        public FileProvider()
        {
        }

        /// <summary>Reads the roots from a paths file (the FILE_PROVIDER_PATHS resource).</summary>
        internal void LoadPaths(string pathsXml)
        {
            if (pathsXml == null || !File.Exists(pathsXml))
            {
                // A missing paths file is only logged and gives a provider with no roots;
                // AndroidX's FileProvider throws when its paths meta-data is missing.
                Device.WriteLog(Android.Util.LogPriority.Warn, "FileProvider", "No paths file " + pathsXml);
                return;
            }

            var context = Device.Application;
            foreach (var element in XDocument.Load(pathsXml).Root.Elements())
            {
                var name = (string)element.Attribute("name");
                var path = (string)element.Attribute("path") ?? string.Empty;
                string baseDir;
                switch (element.Name.LocalName)
                {
                    case "root-path":
                        baseDir = "/";
                        break;
                    case "files-path":
                        baseDir = context.FilesDir.AbsolutePath;
                        break;
                    case "cache-path":
                        baseDir = context.CacheDir.AbsolutePath;
                        break;
                    case "external-path":
                        baseDir = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                        break;
                    case "external-files-path":
                        baseDir = context.GetExternalFilesDir(null).AbsolutePath;
                        break;
                    case "external-cache-path":
                    // External media paths resolve to the external cache directory here, while
                    // AndroidX resolves them to the app's external media directory.
                    case "external-media-path":
                        baseDir = context.ExternalCacheDir.AbsolutePath;
                        break;
                    default:
                        continue;
                }

                // An element without a name is skipped silently; AndroidX throws when a root's
                // name is empty.
                if (name != null)
                {
                    var full = Path.GetFullPath(Path.Combine(baseDir, path.TrimStart('/')));
                    _roots.Add((name, new Java.IO.File(full).CanonicalPath));
                }
            }
        }

        public override bool OnCreate() => true;

        /// <summary>The content URI of a file under one of the provider's roots (the longest matching root).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Device.FindProvider(authority) as FileProvider
                ?? throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var path = file.CanonicalPath;
            var root = provider._roots
                .Where(r => path == r.path || path.StartsWith(r.path.TrimEnd('/') + "/", StringComparison.Ordinal))
                .OrderByDescending(r => r.path.Length)
                .FirstOrDefault();
            if (root.name == null)
            {
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
            }

            var relative = path.Length > root.path.Length ? path.Substring(root.path.TrimEnd('/').Length + 1) : string.Empty;
            var encoded = string.Join("/", relative.Split('/').Select(s => Android.Net.Uri.Encode(s)));
            return new Android.Net.Uri.Builder().Scheme(ContentResolver.SchemeContent).Authority(authority)
                .EncodedPath("/" + Android.Net.Uri.Encode(root.name) + "/" + encoded).Build();
        }

        /// <summary>The file behind a URI of this provider.</summary>
        internal Java.IO.File GetFileForUri(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (segments.Count == 0)
            {
                throw new Java.Lang.IllegalArgumentException("Unable to find configured root for " + uri);
            }

            var root = _roots.FirstOrDefault(r => r.name == segments[0]);
            if (root.name == null)
            {
                throw new Java.Lang.IllegalArgumentException("Unable to find configured root for " + uri);
            }

            var file = new Java.IO.File(Path.Combine(new[] { root.path }.Concat(segments.Skip(1)).ToArray()));
            var canonical = file.CanonicalPath;
            if (canonical != root.path && !canonical.StartsWith(root.path.TrimEnd('/') + "/", StringComparison.Ordinal))
            {
                throw new Java.Lang.SecurityException("Resolved path jumped beyond configured root");
            }

            return new Java.IO.File(canonical);
        }

        public override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode) =>
            ParcelFileDescriptor.Open(GetFileForUri(uri), ParcelFileDescriptor.ParseMode(mode));

        /// <summary>Display name and size, the columns a FileProvider answers.</summary>
        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = GetFileForUri(uri);
            var columns = (projection ?? new[] { Android.Provider.OpenableColumns.DisplayName, Android.Provider.OpenableColumns.Size })
                .Where(c => c == Android.Provider.OpenableColumns.DisplayName || c == Android.Provider.OpenableColumns.Size).ToArray();
            var cursor = new MatrixCursor(columns);
            var row = cursor.NewRow();
            row.Add(Android.Provider.OpenableColumns.DisplayName, file.Name);
            row.Add(Android.Provider.OpenableColumns.Size, file.Length());
            return cursor;
        }

        public override string GetType(Android.Net.Uri uri)
        {
            var name = GetFileForUri(uri).Name;
            var dot = name.LastIndexOf('.');
            return (dot >= 0 ? Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(name.Substring(dot + 1).ToLowerInvariant()) : null)
                ?? "application/octet-stream";
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) =>
            throw new Java.Lang.UnsupportedOperationException("No external inserts");

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) =>
            throw new Java.Lang.UnsupportedOperationException("No external updates");

        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) => GetFileForUri(uri).Delete() ? 1 : 0;
    }
}

namespace Java.Lang
{
    public class SecurityException : Throwable
    {
        public SecurityException()
        {
        }

        public SecurityException(string message) : base(message)
        {
        }
    }
}
