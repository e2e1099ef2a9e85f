// Stand-in for FFImageLoading: the disk cache as files in a folder, written from the app's calls
// (GetFilePathAsync, AddToSavingQueueIfNotExistsAsync; InvalidateCache removes entries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace FFImageLoading.Cache
{
    /// <summary>
    /// Keeps each entry as a file named by its key in <see cref="FolderPath"/>. An entry's age is its
    /// file's last write time. Writes run in the background, one at a time per key.
    /// </summary>
    public class FolderDiskCache : IDiskCache
    {
        private readonly HashSet<string> _pendingWrites = new HashSet<string>(StringComparer.Ordinal);

        public FolderDiskCache(string folderPath)
        {
            FolderPath = folderPath ?? throw new ArgumentNullException(nameof(folderPath));
        }

        public string FolderPath { get; }

        public Task<string> GetFilePathAsync(string key)
        {
            var path = GetPath(key);
            return Task.FromResult(File.Exists(path) ? path : null);
        }

        public Task AddToSavingQueueIfNotExistsAsync(string key, byte[] bytes, TimeSpan duration, Action writeFinished = null)
        {
            var path = GetPath(key);
            if (File.Exists(path) && File.GetLastWriteTimeUtc(path) + duration > DateTime.UtcNow)
                return Task.CompletedTask;

            lock (_pendingWrites)
            {
                if (!_pendingWrites.Add(key))
                    return Task.CompletedTask;
            }

            Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(FolderPath);
                    var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    File.WriteAllBytes(temporaryPath, bytes);
                    File.Move(temporaryPath, path, overwrite: true);
                }
                finally
                {
                    lock (_pendingWrites)
                        _pendingWrites.Remove(key);
                }
                writeFinished?.Invoke();
            });
            return Task.CompletedTask;
        }

        public Task RemoveAsync(string key)
        {
            var path = GetPath(key);
            if (File.Exists(path))
                File.Delete(path);
            return Task.CompletedTask;
        }

        private string GetPath(string key)
        {
            if (string.IsNullOrEmpty(key) || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("A disk cache key must be a plain file name.", nameof(key));
            return Path.Combine(FolderPath, key);
        }
    }
}
