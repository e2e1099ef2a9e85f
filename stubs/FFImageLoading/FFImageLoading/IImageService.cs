// Stand-in for FFImageLoading: the image service, written from the app's calls (ImageService.Instance,
// Config, LoadFile(path) and LoadStream(factory); CachedImage.InvalidateCache goes through
// InvalidateCacheEntryAsync).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }

        /// <summary>Starts describing the work on the image file at <paramref name="filepath"/>.</summary>
        TaskParameter LoadFile(string filepath);

        /// <summary>Starts describing the work on the image the factory's stream holds; the stream is disposed after reading.</summary>
        TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream);

        /// <summary>
        /// Forgets what is cached for <paramref name="key"/> (a file path or URL): the decoded images in
        /// memory and the disk cache file named by the key's MD5.
        /// </summary>
        Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false);
    }
}
