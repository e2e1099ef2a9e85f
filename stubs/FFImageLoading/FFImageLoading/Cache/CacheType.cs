// Stand-in for FFImageLoading: which caches an invalidation clears, written from the app's calls
// (CachedImage.InvalidateCache(path, CacheType.All, true)).
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All
    }
}
