// Stand-in for FFImageLoading (Android): the image service result as an Android drawable, written from the
// app's calls (ImageService.Instance.LoadStream(...).AsBitmapDrawableAsync()).
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public static class TaskParameterPlatformExtensions
    {
        /// <summary>
        /// Loads the image (downsampled as asked) into an Android bitmap drawable. Throws when the source
        /// cannot be read or is not an image.
        /// </summary>
        public static async Task<BitmapDrawable> AsBitmapDrawableAsync(this TaskParameter parameters)
        {
            using (var png = await parameters.AsPNGStreamAsync().ConfigureAwait(false))
            {
                var bitmap = BitmapFactory.DecodeStream(png);
                return new BitmapDrawable(global::Android.App.Application.Context.Resources, bitmap);
            }
        }
    }
}
