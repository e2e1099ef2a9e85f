// Stand-in for FFImageLoading: the image service's configuration, written from the app's calls
// (Config.MD5Helper, Config.DiskCache, Config.DiskCacheDuration).
using System;
using System.IO;
using FFImageLoading.Cache;
using FFImageLoading.Helpers;

namespace FFImageLoading.Config
{
    /// <summary>
    /// The disk cache starts in a folder under the system's temporary folder; on Android,
    /// CachedImageRenderer.Init sets DiskCache to a FolderDiskCache in the app's cache folder.
    /// </summary>
    public class Configuration
    {
        public IMD5Helper MD5Helper { get; set; } = new MD5Helper();

        public IDiskCache DiskCache { get; set; } =
            new FolderDiskCache(Path.Combine(Path.GetTempPath(), "FFImageLoading", "image_cache"));

        /// <summary>How long a disk cache entry stays valid.</summary>
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);
    }
}
