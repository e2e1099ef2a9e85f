// Stand-in for FFImageLoading.Transformations: the circle crop, written from the app's calls (XAML puts a
// CircleTransformation into CachedImage.Transformations).
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>Crops the image to a circle; held as a value for whoever draws the image.</summary>
    public class CircleTransformation : ITransformation
    {
        public string Key => "CircleTransformation";
    }
}
