// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The ContentResolver reaches content:// URIs through the device's providers (the app's own
// DocumentsProvider, FileProviders, the MediaStore) and file:// URIs directly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeAndroidResource = "android.resource";
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";

        static readonly List<Registration> sObservers = new List<Registration>();

        readonly Context _context;

        sealed class Registration
        {
            public Android.Net.Uri Uri;
            public bool Descendants;
            public ContentObserver Observer;
        }

        public ContentResolver(Context context)
        {
            _context = context;
        }

        static ContentProvider ProviderFor(Android.Net.Uri uri)
        {
            if (uri?.Scheme != SchemeContent)
            {
                return null;
            }

            if (uri.Authority == Android.Provider.MediaStore.Authority)
            {
                return MediaStoreProvider.Instance;
            }

            return Device.FindProvider(uri.Authority);
        }

        static string FilePath(Android.Net.Uri uri) => uri.Path;

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme == SchemeFile)
            {
                return ParcelFileDescriptor.Open(new Java.IO.File(FilePath(uri)), ParcelFileMode.ReadOnly).CreateAutoCloseStream();
            }

            // Only the file and content schemes work; an android.resource URI, which Android opens
            // from the app's resources, finds no provider here and throws FileNotFoundException.
            return OpenFileDescriptor(uri, "r").CreateAutoCloseStream();
        }

        public Stream OpenOutputStream(Android.Net.Uri uri) => OpenOutputStream(uri, "w");

        public Stream OpenOutputStream(Android.Net.Uri uri, string mode) => OpenFileDescriptor(uri, mode).CreateAutoCloseStream();

        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode) => OpenFileDescriptor(uri, mode, null);

        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode, CancellationSignal cancellationSignal)
        {
            if (uri.Scheme == SchemeFile)
            {
                return ParcelFileDescriptor.Open(new Java.IO.File(FilePath(uri)), ParcelFileDescriptor.ParseMode(mode));
            }

            var provider = ProviderFor(uri);
            if (provider == null)
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }

            var descriptor = provider.OpenFile(uri, mode, cancellationSignal);
            if (descriptor == null)
            {
                throw new Java.IO.FileNotFoundException("Provider gave no file for " + uri);
            }

            return descriptor;
        }

        /// <summary>
        /// Wraps OpenFileDescriptor, so a provider's OpenAssetFile override is never called;
        /// Android asks the provider for the asset file.
        /// </summary>
        public AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode) =>
            new AssetFileDescriptor(OpenFileDescriptor(uri, mode), 0, AssetFileDescriptor.UnknownLength);

        /// <summary>The provider's cursor, or null for an unknown provider or a file:// URI (as on Android).</summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            ProviderFor(uri)?.Query(uri, projection, selection, selectionArgs, sortOrder);

        public string GetType(Android.Net.Uri url)
        {
            var provider = ProviderFor(url);
            if (provider == null)
            {
                return null;
            }

            try
            {
                return provider.GetType(url);
            }
            catch (System.Exception e)
            {
                Device.WriteLog(Android.Util.LogPriority.Warn, "ContentResolver", "Failed to get type for: " + url + " (" + e.Message + ")");
                return null;
            }
        }

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var provider = ProviderFor(url) ?? throw new Java.Lang.IllegalArgumentException("Unknown URL " + url);
            return provider.Insert(url, values);
        }

        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var provider = ProviderFor(url) ?? throw new Java.Lang.IllegalArgumentException("Unknown URL " + url);
            return provider.Delete(url, where, selectionArgs);
        }

        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            var provider = ProviderFor(uri) ?? throw new Java.Lang.IllegalArgumentException("Unknown URI " + uri);
            return provider.Update(uri, values, where, selectionArgs);
        }

        internal static ContentProvider AcquireProvider(Android.Net.Uri uri) => ProviderFor(uri);

        public void NotifyChange(Android.Net.Uri uri, ContentObserver observer) => NotifyChange(uri, observer, true);

        /// <summary>
        /// Tells observers of the URI, of its ancestors (when they watch descendants) and of its
        /// descendants; the device stand-in hears it through Device.ContentChanged.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, ContentObserver observer, bool syncToNetwork)
        {
            Device.RaiseContentChanged(uri);
            List<Registration> targets;
            lock (sObservers)
            {
                targets = sObservers.Where(r => Matches(r, uri) && (r.Observer != observer || observer.DeliverSelfNotifications())).ToList();
            }

            foreach (var registration in targets)
            {
                registration.Observer.DispatchChange(registration.Observer == observer, uri);
            }
        }

        static bool Matches(Registration registration, Android.Net.Uri uri)
        {
            var registered = registration.Uri.ToString().TrimEnd('/');
            var changed = uri.ToString().TrimEnd('/');
            if (registered == changed)
            {
                return true;
            }

            if (changed.StartsWith(registered + "/", StringComparison.Ordinal))
            {
                return registration.Descendants;
            }

            return registered.StartsWith(changed + "/", StringComparison.Ordinal);
        }

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, ContentObserver observer)
        {
            lock (sObservers)
            {
                sObservers.Add(new Registration { Uri = uri, Descendants = notifyForDescendants, Observer = observer });
            }
        }

        public void UnregisterContentObserver(ContentObserver observer)
        {
            lock (sObservers)
            {
                sObservers.RemoveAll(r => r.Observer == observer);
            }
        }

        /// <summary>
        /// Records nothing and never throws; Android persists the grant and throws
        /// SecurityException when no persistable grant was given.
        /// </summary>
        public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        public void ReleasePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }
    }

    /// <summary>
    /// The system's media provider (authority "media"): inserts into the Downloads, Images, Video or
    /// Audio collections become files under $HOME/storage (Download, Pictures, Movies, Music).
    /// </summary>
    sealed class MediaStoreProvider : ContentProvider
    {
        internal static readonly MediaStoreProvider Instance = new MediaStoreProvider();

        readonly object _lock = new object();
        readonly Dictionary<string, Dictionary<long, Row>> _collections = new Dictionary<string, Dictionary<long, Row>>();
        long _nextId = 1;

        static readonly string[] AllColumns = { "_id", "_display_name", "mime_type", "_size", "_data", "relative_path", "date_added" };

        sealed class Row
        {
            public long Id;
            public string Path;
            public string DisplayName;
            public string MimeType;
            public long DateAdded;
        }

        MediaStoreProvider()
        {
        }

        public override bool OnCreate() => true;

        /// <summary>"downloads", "images/media", ... from content://media/&lt;volume&gt;/&lt;collection&gt;[/&lt;id&gt;].</summary>
        static (string collection, long? id) Parse(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments.Skip(1).ToList();
            long? id = null;
            if (segments.Count > 0 && long.TryParse(segments[segments.Count - 1], out var parsed))
            {
                id = parsed;
                segments.RemoveAt(segments.Count - 1);
            }

            return (string.Join("/", segments), id);
        }

        static string FolderFor(string collection)
        {
            switch (collection)
            {
                case "downloads": return Android.OS.Environment.DirectoryDownloads;
                case "images/media": return Android.OS.Environment.DirectoryPictures;
                case "video/media": return Android.OS.Environment.DirectoryMovies;
                case "audio/media": return Android.OS.Environment.DirectoryMusic;
                default: return null;
            }
        }

        Dictionary<long, Row> Collection(string name)
        {
            if (!_collections.TryGetValue(name, out var rows))
            {
                rows = new Dictionary<long, Row>();
                _collections[name] = rows;

                // Files already in the folder (from an earlier run) are part of the collection.
                var folder = FolderFor(name);
                var path = folder == null ? null : System.IO.Path.Combine(Device.DataDirectory, "storage", folder);
                if (path != null && Directory.Exists(path))
                {
                    foreach (var file in Directory.GetFiles(path).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        // Ids are handed out again on each run, in file-name order, so an id from
                        // an earlier run can point to another file or to none; Android's media
                        // store keeps its ids in a database.
                        var id = _nextId++;
                        rows[id] = new Row
                        {
                            Id = id,
                            Path = file,
                            DisplayName = System.IO.Path.GetFileName(file),
                            MimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(file).TrimStart('.').ToLowerInvariant()) ?? "application/octet-stream",
                            DateAdded = new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeSeconds(),
                        };
                    }
                }
            }

            return rows;
        }

        Row Find(Android.Net.Uri uri)
        {
            var (collection, id) = Parse(uri);
            lock (_lock)
            {
                return id.HasValue && Collection(collection).TryGetValue(id.Value, out var row) ? row : null;
            }
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            var (collection, _) = Parse(uri);
            var folder = FolderFor(collection) ?? throw new Java.Lang.UnsupportedOperationException("Unknown URL " + uri);
            var relative = values?.GetAsString("relative_path")?.Trim('/') ?? folder;
            var displayName = values?.GetAsString("_display_name") ?? "file";
            var mimeType = values?.GetAsString("mime_type")
                ?? Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(displayName).TrimStart('.').ToLowerInvariant())
                ?? "application/octet-stream";

            lock (_lock)
            {
                var rows = Collection(collection);
                var directory = Device.DataPath(new[] { "storage" }.Concat(relative.Split('/', StringSplitOptions.RemoveEmptyEntries)).ToArray());
                var path = UniquePath(directory, System.IO.Path.GetFileName(displayName));
                File.WriteAllBytes(path, Array.Empty<byte>());
                var row = new Row
                {
                    Id = _nextId++,
                    Path = path,
                    DisplayName = System.IO.Path.GetFileName(path),
                    MimeType = mimeType,
                    DateAdded = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                };
                rows[row.Id] = row;
                return Android.Net.Uri.Parse("content://media/" + (uri.PathSegments.FirstOrDefault() ?? "external") + "/" + collection + "/" + row.Id);
            }
        }

        /// <summary>name, or "name (1).ext", "name (2).ext"... when taken, as the media provider does.</summary>
        static string UniquePath(string directory, string fileName)
        {
            var path = System.IO.Path.Combine(directory, fileName);
            var stem = System.IO.Path.GetFileNameWithoutExtension(fileName);
            var extension = System.IO.Path.GetExtension(fileName);
            for (int i = 1; File.Exists(path); i++)
            {
                path = System.IO.Path.Combine(directory, stem + " (" + i + ")" + extension);
            }

            return path;
        }

        /// <summary>
        /// The selection, its arguments and sortOrder are ignored: the whole collection, or the
        /// single row with the URI's id, comes back in id order, whereas Android's media store
        /// filters and sorts.
        /// </summary>
        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var (collection, id) = Parse(uri);
            var columns = projection ?? AllColumns;
            var cursor = new MatrixCursor(columns);
            List<Row> rows;
            lock (_lock)
            {
                rows = Collection(collection).Values.Where(r => !id.HasValue || r.Id == id.Value).OrderBy(r => r.Id).ToList();
            }

            foreach (var row in rows)
            {
                var builder = cursor.NewRow();
                builder.Add("_id", row.Id);
                builder.Add("_display_name", row.DisplayName);
                builder.Add("mime_type", row.MimeType);
                builder.Add("_size", File.Exists(row.Path) ? new FileInfo(row.Path).Length : 0L);
                builder.Add("_data", row.Path);
                builder.Add("relative_path", System.IO.Path.GetRelativePath(System.IO.Path.Combine(Device.DataDirectory, "storage"), System.IO.Path.GetDirectoryName(row.Path)) + "/");
                builder.Add("date_added", row.DateAdded);
            }

            return cursor;
        }

        public override string GetType(Android.Net.Uri uri)
        {
            var (collection, id) = Parse(uri);
            return id.HasValue ? Find(uri)?.MimeType : "vnd.android.cursor.dir/" + collection.Split('/')[0];
        }

        public override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
        {
            var row = Find(uri) ?? throw new Java.IO.FileNotFoundException("No item at " + uri);
            return ParcelFileDescriptor.Open(new Java.IO.File(row.Path), ParcelFileDescriptor.ParseMode(mode));
        }

        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            // Only a URI that ends in an id deletes anything; for a collection URI the selection
            // is ignored and 0 is returned, whereas Android deletes every matching row.
            var row = Find(uri);
            if (row == null)
            {
                return 0;
            }

            lock (_lock)
            {
                Collection(Parse(uri).collection).Remove(row.Id);
            }

            if (File.Exists(row.Path))
            {
                File.Delete(row.Path);
            }

            return 1;
        }

        /// <summary>
        /// The values are ignored and nothing changes; the result only says whether the item
        /// exists, whereas Android writes the given columns.
        /// </summary>
        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) => Find(uri) == null ? 0 : 1;
    }
}
