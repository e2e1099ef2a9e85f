// Stand-in for FFImageLoading: the disk cache, written from the app's calls (Config.DiskCache
// .GetFilePathAsync(key) and .AddToSavingQueueIfNotExistsAsync(key, bytes, duration, writeFinished)).
using System;
using System.Threading.Tasks;

namespace FFImageLoading.Cache
{
    public interface IDiskCache
    {
        /// <summary>The full path of the entry's file, or null when there is no such entry.</summary>
        Task<string> GetFilePathAsync(string key);

        /// <summary>
        /// Queues <paramref name="bytes"/> to be written as the entry <paramref name="key"/>, unless an
        /// entry younger than <paramref name="duration"/> exists. The task completes once queued;
        /// <paramref name="writeFinished"/> runs after the bytes are written (and not at all when nothing
        /// is written).
        /// </summary>
        Task AddToSavingQueueIfNotExistsAsync(string key, byte[] bytes, TimeSpan duration, Action writeFinished = null);

        Task RemoveAsync(string key);
    }
}
