// Stand-in for FFImageLoading.Forms.Platform (Android): CachedImageRenderer.Init, written from the app's calls
// (Init(enableFastRenderer: true) at application start, Init(enableFastRenderer: false) in the setup).
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        static bool sFastRenderer;

        /// <summary>Readies the cached image views; the last call decides whether the fast renderer is used.</summary>
        public static void Init(bool? enableFastRenderer)
        {
            sFastRenderer = enableFastRenderer ?? false;
        }
    }
}
