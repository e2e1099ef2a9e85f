// Stand-in for FFImageLoading: what a load produced, written from the app's calls (it travels in the
// success event arguments the app's handlers receive).
namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public ImageInformation(string filePath, int currentWidth, int currentHeight)
        {
            FilePath = filePath;
            CurrentWidth = currentWidth;
            CurrentHeight = currentHeight;
        }

        /// <summary>The file loaded, or null for a stream.</summary>
        public string FilePath { get; }

        /// <summary>The width of the image as loaded (after downsampling), in pixels.</summary>
        public int CurrentWidth { get; }

        /// <summary>The height of the image as loaded (after downsampling), in pixels.</summary>
        public int CurrentHeight { get; }
    }
}
