// Stand-in for FFImageLoading: the type of CachedImage.Transformations' items, written from the app's
// calls (XAML adds CircleTransformation and RoundedTransformation).
namespace FFImageLoading.Work
{
    /// <summary>A change drawn onto a loaded image; held as values for whoever draws the image.</summary>
    public interface ITransformation
    {
        /// <summary>Names the transformation and its values.</summary>
        string Key { get; }
    }
}
