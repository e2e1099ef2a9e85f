/*
 * Builds Android bitmaps either as a solid block of one color or by decoding raw image bytes
 * through FFImageLoading, with optional resizing. Sizes are in pixels throughout.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using FFImageLoading;
using MvvmCross;
using Xamarin.Essentials;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public static class BitmapHelper
    {
        public static Bitmap BitmapWithPixelSize(int width, int height, Color color)
        {
            //Bitmap size is specified in pixels not in DPs
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            var paint = new Paint();
            paint.Color = color;
            // The rectangle covers the whole bitmap, so every pixel takes the paint color.
            canvas.DrawRect(new Rect(0, 0, width, height), paint);
            return bitmap;
        }

        public static async Task<Bitmap> BitmapFromDataAsync(byte[] data, int sideSizePx = -1)
        {
            var image = (BitmapDrawable) await ImageService.Instance
                .LoadStream(ct => Task.FromResult((Stream) new MemoryStream(data))).AsBitmapDrawableAsync();
            var bitmap = image.Bitmap;
            if (sideSizePx == -1)
                return bitmap;

            // The longer side is scaled to sideSizePx and the aspect ratio is kept: 4000 by 3000
            // with sideSizePx 1000 gives a ratio of 0.25 and a 1000 by 750 result, and a smaller
            // source is enlarged.
            var ratio = (float) sideSizePx / Math.Max(bitmap.Width, bitmap.Height);
            return Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * ratio), (int)(bitmap.Height * ratio), false);
        }
    }
}
