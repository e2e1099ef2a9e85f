/*
 * Maps each LocalStorageDirectory value to a named subfolder under one root directory, and builds,
 * lists and deletes paths there. Area-based paths go through CombinePath, which joins the root,
 * the area folder and any extra pieces. GetLocalFilePathAsync also creates the parent folder, so
 * the caller can write straight to the returned path. Listing a missing folder gives an empty
 * array, and deleting a missing target does nothing. All work runs synchronously, and the returned
 * tasks are already complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ValriVio.Core.Models;
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public class LocalFileStorageAdapter : ILocalFileStorageAdapter
    {
        /// <summary>
        /// Evaluated on each access; the Create option makes the documents folder exist before its
        /// path is returned.
        /// </summary>
        public static string DefaultRootDirectory => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        private string RootDirectory { get; }
        private string DownloadsDirectoryName { get; }

        public LocalFileStorageAdapter()
            : this(DefaultRootDirectory) { }
        public LocalFileStorageAdapter(string rootDirectory)
            : this(rootDirectory, "Downloads") { }
        /// <summary>
        /// Only the downloads folder name can be chosen; the Temp and Email names are fixed in
        /// GetDirectoryName. A null name throws here rather than at first use.
        /// </summary>
        public LocalFileStorageAdapter(string rootDirectory, string downloadsDirectoryName)
        {
            RootDirectory = rootDirectory;
            DownloadsDirectoryName = downloadsDirectoryName ?? throw new ArgumentNullException(nameof(downloadsDirectoryName));
        }

        /// <summary>
        /// Joins the root, the area folder and each non-null element in order, e.g. Downloads with
        /// ["a", null, "b.pdf"] gives root/Downloads/a/b.pdf. A null array yields the area folder
        /// itself. Path.Combine restarts at any rooted element and drops the parts before it.
        /// </summary>
        private string CombinePath(LocalStorageDirectory directory, string[] pathElements)
        {
            if (pathElements == null) return Path.Combine(RootDirectory, GetDirectoryName(directory));
            var path = new List<string>(2 + pathElements.Length) { RootDirectory, GetDirectoryName(directory) };
            path.AddRange(pathElements.Where(pe => pe != null));
            return Path.Combine(path.ToArray());
        }
        /// <summary>
        /// Resolves the name against the root alone, with no area folder, and creates no
        /// directories.
        /// </summary>
        public Task<string> GetLocalFilePathAsync(string fileName)
            => Task.FromResult(Path.Combine(RootDirectory, fileName));
        public Task<string> GetLocalFilePathAsync(LocalStorageDirectory directory, params string[] pathElements)
        {
            var path = CombinePath(directory, pathElements);
            // Only the parent is created, so the returned path can be opened as a new file. With
            // no extra elements the path is the area folder, and its parent is the root.
            var parentDirectory = Directory.GetParent(path);
            if (!parentDirectory.Exists)
            {
                parentDirectory.Create();
            }
            return Task.FromResult(path);
        }
        /// <summary>
        /// Lists only the files directly in the folder, not those in subfolders. A missing folder
        /// gives an empty array instead of an exception.
        /// </summary>
        public Task<FileInfo[]> GetFilesAsync(LocalStorageDirectory directory, params string[] pathElements)
        {
            var folderPath = CombinePath(directory, pathElements);
            var d = new DirectoryInfo(folderPath);
            if (!d.Exists)
            {
                return Task.FromResult(new FileInfo[0]);
            }
            return Task.FromResult(d.GetFiles());
        }
        public Task<DirectoryInfo[]> GetDirectoriesAsync(LocalStorageDirectory directory, params string[] pathElements)
        {
            var folderPath = CombinePath(directory, pathElements);
            var d = new DirectoryInfo(folderPath);
            if (!d.Exists)
            {
                return Task.FromResult(new DirectoryInfo[0]);
            }
            return Task.FromResult(d.GetDirectories());
        }

        public Task DeleteAsync(string filePath)
        {
            // A directory is checked first and removed with all its contents. A path that is
            // neither a directory nor a file is ignored.
            if (Directory.Exists(filePath))
            {
                Directory.Delete(filePath, recursive: true);
            }
            else if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Removes the whole area folder, including everything GetLocalFilePathAsync placed there.
        /// </summary>
        public Task DeleteAsync(LocalStorageDirectory directory)
        {
            var folder = Path.Combine(RootDirectory, GetDirectoryName(directory));
            if (!Directory.Exists(folder))
            {
                return Task.CompletedTask;
            }
            Directory.Delete(folder, recursive: true);
            return Task.CompletedTask;
        }

        public string GetDirectoryName(LocalStorageDirectory directory)
        {
            switch (directory)
            {
                case LocalStorageDirectory.Downloads:
                    return DownloadsDirectoryName;
                case LocalStorageDirectory.Temporary:
                    return "Temp";
                case LocalStorageDirectory.EmailCache:
                    return "Email";
                default:
                    // Any value other than the three handled ones throws, which also makes
                    // CombinePath and DeleteAsync throw for it.
                    throw new ArgumentException($"Directory \"{directory}\" is not supported");
            }
        }
    }
}
