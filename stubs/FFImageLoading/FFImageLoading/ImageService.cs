// Stand-in for FFImageLoading: the image service, written from the app's calls (ImageService.Instance,
// its Config, LoadFile and LoadStream).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    /// <summary>
    /// The one image service. Besides the disk cache of its Config it keeps, in memory, what it decoded
    /// from files (by path and requested size), so a file shown again is not decoded again until its
    /// cache entry is invalidated.
    /// </summary>
    public class ImageService : IImageService
    {
        private static readonly Lazy<IImageService> LazyInstance = new Lazy<IImageService>(() => new ImageService());

        private ImageService()
        {
            Config = new Configuration();
        }

        public static IImageService Instance => LazyInstance.Value;

        public Configuration Config { get; }

        /// <summary>What was decoded from files: key = path and requested size (see TaskParameter).</summary>
        internal ConcurrentDictionary<string, ImageInformation> MemoryCache { get; } =
            new ConcurrentDictionary<string, ImageInformation>(StringComparer.Ordinal);

        public TaskParameter LoadFile(string filepath) => TaskParameter.FromFile(this, filepath);

        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream) => TaskParameter.FromStream(this, stream);

        public async Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false)
        {
            if (key == null)
                return;

            if (cacheType == CacheType.Memory || cacheType == CacheType.All)
            {
                // Every entry of the key, whatever size was requested; with removeSimilar also the
                // entries of keys that start with it.
                foreach (var entry in MemoryCache.Keys.Where(next => TaskParameter.GetCacheKeySource(next) == key
                    || (removeSimilar && next.StartsWith(key, StringComparison.Ordinal))).ToList())
                {
                    MemoryCache.TryRemove(entry, out _);
                }
            }

            if (cacheType == CacheType.Disk || cacheType == CacheType.All)
            {
                await Config.DiskCache.RemoveAsync(Config.MD5Helper.MD5(key)).ConfigureAwait(false);
            }
        }
    }
}
