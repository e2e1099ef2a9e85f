// Stand-in for FFImageLoading: the result of a load as a PNG stream, written from the app's calls
// (LoadFile(path).DownSample(w, h).AsPNGStreamAsync()).
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Work;
using SkiaSharp;

namespace FFImageLoading
{
    public static class TaskParameterExtensions
    {
        /// <summary>
        /// Decodes the image, downsamples it as asked and returns it encoded as PNG, in a new stream at
        /// position 0. Throws when the source cannot be read or is not an image.
        /// </summary>
        public static async Task<Stream> AsPNGStreamAsync(this TaskParameter parameters)
        {
            using (var bitmap = await parameters.DecodeAsync(CancellationToken.None).ConfigureAwait(false))
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            {
                return new MemoryStream(data.ToArray(), writable: false);
            }
        }
    }
}
