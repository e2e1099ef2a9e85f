// Part of the Android host stand-in (Mono.Android): Android.Graphics.Drawables.GradientDrawable,
// written from the app's calls (used as a rounded, single-colour button background).
namespace Android.Graphics.Drawables
{
    /// <summary>
    /// A shape with a fill colour and rounded corners.
    /// </summary>
    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public float CornerRadius { get; private set; }

        /// <summary>
        /// The fill colour as an ARGB int.
        /// </summary>
        internal int FillColor { get; private set; }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        public void SetColor(int argb)
        {
            FillColor = argb;
        }
    }
}
