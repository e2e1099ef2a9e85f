// Stand-in for FFImageLoading.Forms: the event arguments of CachedImage, written from the app's calls
// (handlers of CachedImage.Success take CachedImageEvents.SuccessEventArgs).
using FFImageLoading.Work;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        /// <summary>Raised with CachedImage.Success and passed to its SuccessCommand.</summary>
        public class SuccessEventArgs : FFImageLoading.Args.SuccessEventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
                : base(imageInformation)
            {
            }
        }
    }
}
