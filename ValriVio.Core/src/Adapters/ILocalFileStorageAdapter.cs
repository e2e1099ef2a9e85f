/*
 * Resolves app-local file paths, either by bare file name or under a LocalStorageDirectory root
 * joined with path elements. It also lists files and folders, deletes a path or a whole root, and
 * names each root. Every call except GetDirectoryName is asynchronous.
 */
using MvvmCross;
using System.IO;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters
{
    /// <summary>
    /// These are the roots that the path-taking calls accept.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum LocalStorageDirectory
    {
        Downloads,
        Temporary,
        EmailCache,
    }
    
    [Preserve(AllMembers = true)]
    public interface ILocalFileStorageAdapter
    {
        Task<string> GetLocalFilePathAsync(string fileName);

        Task<string> GetLocalFilePathAsync(LocalStorageDirectory directory, params string[] pathElements);

        Task<FileInfo[]> GetFilesAsync(LocalStorageDirectory directory, params string[] pathElements);

        Task<DirectoryInfo[]> GetDirectoriesAsync(LocalStorageDirectory directory, params string[] pathElements);

        Task DeleteAsync(string filePath);

        /// <summary>
        /// This overload deletes a whole root instead of a single path.
        /// </summary>
        Task DeleteAsync(LocalStorageDirectory directory);

        string GetDirectoryName(LocalStorageDirectory directory);
    }

    [Preserve(AllMembers = true)]
    public static class LocalFileStorageDirectoryNames
    {
        /// <summary>
        /// These are literal folder-name strings whose member names do not all match the enum
        /// members. For example, EmailCache holds "Email".
        /// </summary>
        public const string Downloads = "Downloads";

        public const string Temp = "Temp";

        public const string EmailCache = "Email";
    }
}
