// Part of the Android host stand-in (Mono.Android): Android.Graphics.Drawables.Drawable, written
// from the app's calls. Views draw no pixels here, so a drawable only keeps its state.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something a view can show: keeps its bounds and colour filter.
    /// </summary>
    public abstract class Drawable
    {
        private Rect _bounds = new Rect();

        /// <summary>
        /// The drawable's own rectangle; assigning copies the values into it.
        /// </summary>
        public Rect Bounds
        {
            get => _bounds;
            set => SetBounds(value.Left, value.Top, value.Right, value.Bottom);
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
            _bounds.Set(left, top, right, bottom);
        }

        /// <summary>
        /// Natural size, or -1 when the drawable has none (a plain colour).
        /// </summary>
        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public ColorFilter ColorFilter { get; private set; }

        public virtual void SetColorFilter(ColorFilter colorFilter)
        {
            ColorFilter = colorFilter;
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            SetColorFilter(new PorterDuffColorFilter(color, mode));
        }

        public void ClearColorFilter()
        {
            SetColorFilter(null);
        }
    }
}
