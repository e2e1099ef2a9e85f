// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// java.io.File over System.IO: paths are this machine's paths (the app's folders lie under $HOME).
using System;
using System.IO;
using System.Linq;
using Java.Lang;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        static readonly Random sRandom = new Random();

        readonly string _path;

        public File(string pathname)
        {
            _path = Normalize(pathname ?? throw new NullPointerException());
        }

        public File(string parent, string child)
        {
            if (child == null)
            {
                throw new NullPointerException();
            }

            _path = parent == null ? Normalize(child) : Join(Normalize(parent), child);
        }

        public File(File parent, string child)
        {
            if (child == null)
            {
                throw new NullPointerException();
            }

            _path = parent == null ? Normalize(child) : Join(parent._path, child);
        }

        public static string Separator => "/";

        public static char SeparatorChar => '/';

        public static string PathSeparator => ":";

        public string Path => _path;

        public string Name
        {
            get
            {
                int index = _path.LastIndexOf('/');
                return index < 0 ? _path : _path.Substring(index + 1);
            }
        }

        public string Parent
        {
            get
            {
                int index = _path.LastIndexOf('/');
                if (index < 0)
                {
                    return null;
                }

                return index == 0 ? (_path.Length > 1 ? "/" : null) : _path.Substring(0, index);
            }
        }

        public File ParentFile => Parent == null ? null : new File(Parent);

        public bool IsAbsolute => _path.StartsWith("/", StringComparison.Ordinal);

        public string AbsolutePath => IsAbsolute ? _path : Join(Normalize(Directory.GetCurrentDirectory()), _path);

        public File AbsoluteFile => new File(AbsolutePath);

        /// <summary>The absolute path with "." and ".." resolved and symbolic links followed.</summary>
        public string CanonicalPath
        {
            get
            {
                var full = System.IO.Path.GetFullPath(AbsolutePath);
                var parts = full.Split('/', StringSplitOptions.RemoveEmptyEntries);
                var current = "/";
                foreach (var part in parts)
                {
                    current = current == "/" ? "/" + part : current + "/" + part;
                    try
                    {
                        FileSystemInfo info = Directory.Exists(current) ? new DirectoryInfo(current) : new FileInfo(current);
                        if (info.Exists && info.LinkTarget != null)
                        {
                            var target = info.ResolveLinkTarget(true);
                            if (target != null)
                            {
                                current = System.IO.Path.GetFullPath(target.FullName).TrimEnd('/');
                                if (current.Length == 0)
                                {
                                    current = "/";
                                }
                            }
                        }
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                return current;
            }
        }

        public File CanonicalFile => new File(CanonicalPath);

        public bool Exists() => System.IO.File.Exists(_path) || Directory.Exists(_path);

        public bool IsFile => System.IO.File.Exists(_path);

        public bool IsDirectory => Directory.Exists(_path);

        public long Length() => System.IO.File.Exists(_path) ? new FileInfo(_path).Length : 0;

        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(_path)).ToUnixTimeMilliseconds() : 0;

        /// <summary>
        /// Any existing path counts as readable here, unlike Java, which checks the process's read
        /// permission.
        /// </summary>
        public bool CanRead() => Exists();

        public bool CanWrite()
        {
            // Every existing directory reports writable here, and a file only checks its read-only
            // attribute, while Java checks the process's write access.
            if (Directory.Exists(_path))
            {
                return true;
            }

            return System.IO.File.Exists(_path) && !new FileInfo(_path).IsReadOnly;
        }

        /// <summary>Creates the file if it does not exist; false when it exists; IOException when its folder is missing.</summary>
        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }

            try
            {
                using (new FileStream(_path, FileMode.CreateNew, FileAccess.Write))
                {
                }

                return true;
            }
            catch (System.IO.IOException) when (Exists())
            {
                return false;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new IOException(e.Message);
            }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(_path))
                {
                    System.IO.File.Delete(_path);
                    return true;
                }

                if (Directory.Exists(_path) && !Directory.EnumerateFileSystemEntries(_path).Any())
                {
                    Directory.Delete(_path);
                    return true;
                }
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
            }

            return false;
        }

        public bool Mkdir()
        {
            if (Exists() || Parent == null || !Directory.Exists(Parent))
            {
                return false;
            }

            // A failure to create, such as missing permission, throws here, where Java's mkdir
            // returns false.
            Directory.CreateDirectory(_path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }

            // Creation failures throw here, for example when a file stands where a parent folder
            // should be, where Java's mkdirs returns false instead.
            Directory.CreateDirectory(_path);
            return true;
        }

        public string[] List() => Directory.Exists(_path) ? Directory.EnumerateFileSystemEntries(_path).Select(System.IO.Path.GetFileName).ToArray() : null;

        public File[] ListFiles() => Directory.Exists(_path) ? Directory.EnumerateFileSystemEntries(_path).Select(p => new File(p)).ToArray() : null;

        public bool RenameTo(File dest)
        {
            try
            {
                if (System.IO.File.Exists(_path))
                {
                    System.IO.File.Move(_path, dest._path, true);
                    return true;
                }

                if (Directory.Exists(_path))
                {
                    Directory.Move(_path, dest._path);
                    return true;
                }
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
            }

            return false;
        }

        public bool SetWritable(bool writable) => SetWritable(writable, true);

        public bool SetWritable(bool writable, bool ownerOnly) => SetMode(UnixFileMode.UserWrite, ownerOnly ? UnixFileMode.None : UnixFileMode.GroupWrite | UnixFileMode.OtherWrite, writable);

        public bool SetReadable(bool readable) => SetReadable(readable, true);

        public bool SetReadable(bool readable, bool ownerOnly) => SetMode(UnixFileMode.UserRead, ownerOnly ? UnixFileMode.None : UnixFileMode.GroupRead | UnixFileMode.OtherRead, readable);

        bool SetMode(UnixFileMode owner, UnixFileMode others, bool on)
        {
            if (!Exists())
            {
                return false;
            }

            if (OperatingSystem.IsWindows())
            {
                return true;
            }

            var mode = System.IO.File.GetUnixFileMode(_path);
            mode = on ? mode | owner | others : mode & ~(owner | others);
            System.IO.File.SetUnixFileMode(_path, mode);
            return true;
        }

        /// <summary>A new empty file named prefix + random number + suffix (".tmp" when null) in the folder (the cache folder when null).</summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            if (prefix == null)
            {
                throw new NullPointerException();
            }

            if (prefix.Length < 3)
            {
                throw new IllegalArgumentException("Prefix string \"" + prefix + "\" too short: length must be at least 3");
            }

            suffix = suffix ?? ".tmp";
            var folder = directory?._path ?? Android.App.Application.Context.CacheDir.AbsolutePath;
            while (true)
            {
                long number;
                lock (sRandom)
                {
                    number = sRandom.NextInt64(0, long.MaxValue);
                }

                var file = new File(folder, prefix + number + suffix);
                if (file.CreateNewFile())
                {
                    return file;
                }
            }
        }

        public static File CreateTempFile(string prefix, string suffix) => CreateTempFile(prefix, suffix, null);

        public override string ToString() => _path;

        public override bool Equals(object obj) => obj is File other && other._path == _path;

        public override int GetHashCode() => _path.GetHashCode();

        static string Normalize(string path)
        {
            if (path.Length == 0)
            {
                return path;
            }

            var normalized = path;
            while (normalized.Contains("//", StringComparison.Ordinal))
            {
                normalized = normalized.Replace("//", "/", StringComparison.Ordinal);
            }

            if (normalized.Length > 1 && normalized.EndsWith("/", StringComparison.Ordinal))
            {
                normalized = normalized.Substring(0, normalized.Length - 1);
            }

            return normalized;
        }

        static string Join(string parent, string child)
        {
            if (parent.Length == 0)
            {
                return Normalize("/" + child);
            }

            return Normalize(parent + "/" + child);
        }
    }
}
