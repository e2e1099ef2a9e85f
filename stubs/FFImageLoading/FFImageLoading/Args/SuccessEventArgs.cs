// Stand-in for FFImageLoading: the arguments of a successful load, written from the app's calls
// (DetailsHeaderView's handler of CachedImage.Success takes FFImageLoading.Args.SuccessEventArgs; the
// arguments CachedImage raises, CachedImageEvents.SuccessEventArgs, derive from this class, so that
// handler fits the event).
using System;
using FFImageLoading.Work;

namespace FFImageLoading.Args
{
    public class SuccessEventArgs : EventArgs
    {
        public SuccessEventArgs(ImageInformation imageInformation)
        {
            ImageInformation = imageInformation;
        }

        public ImageInformation ImageInformation { get; }
    }
}
