// Part of the stand-in for the vendor's servers and the customer's backend: a domain's document tree of real
// files. Remote paths use "\" (a "/" is taken too); names are matched ignoring case, as on the server's disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>A refusal of a document operation, reported to the app as its text.</summary>
    public sealed class DocumentException : Exception
    {
        public DocumentException(string message) : base(message)
        {
        }
    }

    public sealed class DocumentTree
    {
        private static readonly char[] Separators = { '\\', '/' };
        private static readonly char[] InvalidNameChars = { '<', '>', ':', '"', '|', '?', '*' };
        private readonly object _lock = new object();

        public DocumentTree(string root)
        {
            Root = root;
        }

        public string Root { get; }

        /// <summary>
        /// DOCS_GET_FILELIST: the node of the directory with its entries in "items" (a directory's entry has
        /// an "items" list, a file's has none). A directory that does not exist yet lists as empty.
        /// </summary>
        public JObject List(string remotePath, string pattern, bool subdirs, bool withAttributes, bool withHash)
        {
            lock (_lock)
            {
                var local = Resolve(remotePath);
                if (File.Exists(local))
                    throw new DocumentException($"'{remotePath}' is a file, not a directory.");
                var trimmed = (remotePath ?? "").TrimEnd(Separators);
                var node = new JObject
                {
                    ["displayname"] = trimmed.Substring(trimmed.LastIndexOfAny(Separators) + 1),
                    ["path"] = remotePath ?? "",
                    ["items"] = Directory.Exists(local) ? ListItems(local, trimmed, WildcardRegex(pattern), subdirs, withAttributes, withHash) : new JArray(),
                };
                return node;
            }
        }

        private JArray ListItems(string local, string remotePrefix, Regex pattern, bool subdirs, bool withAttributes, bool withHash)
        {
            var items = new JArray();
            var prefix = remotePrefix.Length == 0 ? "" : remotePrefix + "\\";
            foreach (var dir in new DirectoryInfo(local).GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
            {
                var item = new JObject { ["displayname"] = dir.Name, ["path"] = prefix + dir.Name };
                if (withAttributes)
                {
                    item["modifiedtime"] = dir.LastWriteTime.ToString("yyyy-MM-dd'T'HH:mm:ss");
                    item["access"] = AccessOf(dir);
                }
                item["items"] = subdirs ? ListItems(dir.FullName, prefix + dir.Name, pattern, true, withAttributes, withHash) : new JArray();
                items.Add(item);
            }
            foreach (var file in new DirectoryInfo(local).GetFiles().Where(f => pattern.IsMatch(f.Name)).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                var item = new JObject { ["displayname"] = file.Name, ["path"] = prefix + file.Name };
                if (withAttributes)
                {
                    item["size"] = file.Length;
                    item["modifiedtime"] = file.LastWriteTime.ToString("yyyy-MM-dd'T'HH:mm:ss");
                    item["access"] = AccessOf(file);
                }
                if (withHash)
                    item["hash"] = Hash(file.FullName);
                items.Add(item);
            }
            return items;
        }

        /// <summary>GetDirectory of the RestAPI: every file below the folder, its path written as the request wrote the folder.</summary>
        public List<(string Path, long Size, DateTime Changed)> Files(string remotePath, string pattern, bool includeSubDirs)
        {
            lock (_lock)
            {
                var result = new List<(string, long, DateTime)>();
                var local = Resolve(remotePath);
                if (!Directory.Exists(local))
                    return result;
                var separator = remotePath.Contains('/') ? '/' : '\\';
                var prefix = remotePath.TrimEnd(Separators) + separator;
                var regex = WildcardRegex(pattern);
                var option = includeSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                foreach (var file in new DirectoryInfo(local).GetFiles("*", option).Where(f => regex.IsMatch(f.Name)).OrderBy(f => f.FullName, StringComparer.Ordinal))
                {
                    var relative = Path.GetRelativePath(local, file.FullName).Replace(Path.DirectorySeparatorChar, separator);
                    result.Add((prefix + relative, file.Length, file.LastWriteTime));
                }
                return result;
            }
        }

        /// <summary>DOCS_FILE_DOWNLOAD: the file's content in base64.</summary>
        public JObject Download(string remotePath, bool withHash)
        {
            lock (_lock)
            {
                var local = ExistingFile(remotePath);
                var result = new JObject { ["path"] = remotePath, ["data"] = Convert.ToBase64String(File.ReadAllBytes(local)) };
                if (withHash)
                    result["hash"] = Hash(local);
                return result;
            }
        }

        /// <summary>DOCS_FILE_UPLOAD: creates or overwrites the file, making any missing parent folders.</summary>
        public void Upload(string remotePath, string base64)
        {
            byte[] content;
            try
            {
                content = Convert.FromBase64String(base64 ?? "");
            }
            catch (FormatException)
            {
                throw new DocumentException("The file content is not valid base64.");
            }
            lock (_lock)
            {
                var local = Resolve(remotePath);
                CheckName(Path.GetFileName(local));
                if (Directory.Exists(local))
                    throw new DocumentException($"'{remotePath}' is a directory.");
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllBytes(local, content);
            }
        }

        /// <summary>DOCS_FILE_DELETE.</summary>
        public void Delete(string remotePath)
        {
            lock (_lock)
                File.Delete(ExistingFile(remotePath));
        }

        /// <summary>DOCS_FILE_RENAME: moves a file to its new full path; an existing file there is not replaced.</summary>
        public void RenameFile(string fromPath, string toPath)
        {
            lock (_lock)
            {
                var from = ExistingFile(fromPath);
                var to = Target(from, toPath);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Move(from, to);
            }
        }

        /// <summary>DOCS_DIRECTORY_RENAME: moves a directory with its content to its new full path.</summary>
        public void RenameDirectory(string fromPath, string toPath)
        {
            lock (_lock)
            {
                var from = Resolve(fromPath);
                if (!Directory.Exists(from) || from == Root)
                    throw new DocumentException($"The directory '{fromPath}' does not exist.");
                var to = Target(from, toPath);
                if (to.StartsWith(from + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    throw new DocumentException("A directory cannot be moved into itself.");
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                Directory.Move(from, to);
            }
        }

        /// <summary>The local path of a rename's target: the parent matched ignoring case, the new name as given.</summary>
        private string Target(string from, string toPath)
        {
            var trimmed = (toPath ?? "").TrimEnd(Separators);
            var name = trimmed.Substring(trimmed.LastIndexOfAny(Separators) + 1);
            CheckName(name);
            var parent = Resolve(trimmed.Substring(0, trimmed.Length - name.Length));
            var to = Path.Combine(parent, name);
            var existing = Directory.Exists(parent) ? FindEntry(parent, name) : null;
            // Only the entry itself may already carry the name, when just its letter case changes.
            if (existing != null && existing != from)
                throw new DocumentException($"'{toPath}' already exists.");
            if (to == Root)
                throw new DocumentException("Invalid target path.");
            return to;
        }

        private string ExistingFile(string remotePath)
        {
            var local = Resolve(remotePath);
            if (!File.Exists(local))
                throw new DocumentException($"The file '{remotePath}' does not exist.");
            return local;
        }

        /// <summary>
        /// Maps a remote path to a local one under the root. Leading "." and ".." segments are dropped (the
        /// staff pictures are asked for as "../AQDAT/..."); a ".." further in is refused. Existing entries
        /// are matched ignoring case, new ones keep the name as given.
        /// </summary>
        private string Resolve(string remotePath)
        {
            var segments = (remotePath ?? "").Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0 && s != ".")
                .SkipWhile(s => s == "..")
                .ToList();
            var current = Root;
            foreach (var segment in segments)
            {
                if (segment == "..")
                    throw new DocumentException($"Invalid path '{remotePath}'.");
                current = (Directory.Exists(current) ? FindEntry(current, segment) : null) ?? Path.Combine(current, segment);
            }
            return current;
        }

        private static string FindEntry(string folder, string name)
        {
            var entries = Directory.GetFileSystemEntries(folder);
            return entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.Ordinal))
                ?? entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Names the server's file system would refuse.</summary>
        private static void CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == ".." || name.IndexOfAny(InvalidNameChars) >= 0 || name.Any(char.IsControl))
                throw new DocumentException($"Invalid file name '{name}'.");
        }

        /// <summary>Entries hidden on the server (here: names starting with a dot) get access 1, which the app hides.</summary>
        private static int AccessOf(FileSystemInfo info) => info.Name.StartsWith(".", StringComparison.Ordinal) ? 1 : 0;

        /// <summary>Lower-case hex MD5 of the file's bytes, as the app's DocumentHashService computes it.</summary>
        private static string Hash(string file)
        {
            using (var stream = File.OpenRead(file))
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
        }

        /// <summary>A DOS wildcard ("*", "?"); "*.*" and an empty pattern match every name.</summary>
        private static Regex WildcardRegex(string pattern)
        {
            if (string.IsNullOrEmpty(pattern) || pattern == "*.*")
                pattern = "*";
            return new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
