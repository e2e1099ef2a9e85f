// Part of the Android host stand-in (Mono.Android): Android.Graphics.Drawables.ColorDrawable, written
// from the app's calls.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// A drawable filled with one colour.
    /// </summary>
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
