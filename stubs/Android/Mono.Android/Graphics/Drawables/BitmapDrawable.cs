// Part of the Android host stand-in (Mono.Android): Android.Graphics.Drawables.BitmapDrawable,
// written from the app's calls.
using Android.Content.Res;
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// A drawable showing a bitmap; its natural size is the bitmap's.
    /// </summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }
}
