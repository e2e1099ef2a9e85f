// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The app's assets: files under Assets/ beside the program (or beside one of the app's assemblies).
using System;
using System.IO;
using System.Linq;
using Android.OS;
using Android.StandIn;

namespace Android.Content.Res
{
    public enum Access
    {
        Unknown = 0,
        Random = 1,
        Streaming = 2,
        Buffer = 3,
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        AssetManager()
        {
        }

        /// <summary>The file of the asset (e.g. "Fonts/x.ttf"), or null. For the stand-ins in this assembly.</summary>
        internal string FindPath(string fileName)
        {
            var relative = fileName.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            var folders = new[] { AppContext.BaseDirectory }.Concat(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !Device.IsFrameworkAssembly(a) && !string.IsNullOrEmpty(a.Location))
                .Select(a => Path.GetDirectoryName(a.Location))).Distinct();
            foreach (var folder in folders)
            {
                var path = Path.Combine(folder, "Assets", relative);
                if (File.Exists(path) || Directory.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }

        public Stream Open(string fileName) => Open(fileName, Access.Streaming);

        public Stream Open(string fileName, Access accessMode)
        {
            var path = FindPath(fileName);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }

            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var folder = FindPath(path ?? string.Empty);
            if (folder == null || !Directory.Exists(folder))
            {
                return Array.Empty<string>();
            }

            return Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = FindPath(fileName);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }

            return new AssetFileDescriptor(ParcelFileDescriptor.Open(new Java.IO.File(path), ParcelFileMode.ReadOnly), 0, new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        public const long UnknownLength = -1;

        public AssetFileDescriptor(ParcelFileDescriptor fd, long startOffset, long length)
        {
            ParcelFileDescriptor = fd;
            StartOffset = startOffset;
            DeclaredLength = length;
        }

        public ParcelFileDescriptor ParcelFileDescriptor { get; }

        public long StartOffset { get; }

        public long DeclaredLength { get; }

        /// <summary>The declared length, or the file's size when it is unknown.</summary>
        public long Length => DeclaredLength >= 0 ? DeclaredLength : ParcelFileDescriptor?.StatSize ?? UnknownLength;

        /// <summary>A stream over the described bytes; disposing it closes the descriptor.</summary>
        internal Stream CreateStream()
        {
            var stream = ParcelFileDescriptor.CreateAutoCloseStream();
            if (StartOffset > 0)
            {
                stream.Seek(StartOffset, SeekOrigin.Begin);
            }

            return stream;
        }

        /// <summary>Reads the described bytes (what a caller such as the system's file browser does with a thumbnail); disposing closes the descriptor.</summary>
        public Stream CreateInputStream() => CreateStream();

        public void Close() => ParcelFileDescriptor?.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }
    }
}
