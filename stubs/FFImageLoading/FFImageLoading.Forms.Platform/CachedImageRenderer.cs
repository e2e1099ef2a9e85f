// Stand-in for FFImageLoading.Forms.Platform (Android): CachedImageRenderer.Init, written from the app's calls
// (Init(enableFastRenderer: true) at application start, Init(enableFastRenderer: false) in the setup).
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        static bool sFastRenderer;

        /// <summary>
        /// Readies the cached image views; the last call decides whether the fast renderer is used. The image
        /// service's disk cache goes into the app's own cache folder, as on a phone.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
            sFastRenderer = enableFastRenderer ?? false;
            ImageService.Instance.Config.DiskCache = new FFImageLoading.Cache.FolderDiskCache(
                System.IO.Path.Combine(global::Android.App.Application.Context.CacheDir.AbsolutePath, "image_cache"));
        }
    }
}
