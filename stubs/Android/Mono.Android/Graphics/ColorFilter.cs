// Part of the Android host stand-in (Mono.Android): Android.Graphics.ColorFilter,
// BlendModeColorFilter, PorterDuffColorFilter, BlendMode and PorterDuff, backed by SkiaSharp
// SKColorFilter, written from the app's calls.
using SkiaSharp;

namespace Android.Graphics
{
    public enum BlendMode
    {
        SrcIn,
        Multiply
    }

    public class PorterDuff
    {
        public enum Mode
        {
            SrcIn,
            Multiply
        }
    }

    /// <summary>
    /// Changes the colour of each pixel drawn.
    /// </summary>
    public class ColorFilter
    {
        internal ColorFilter(SKColorFilter native)
        {
            Native = native;
        }

        internal SKColorFilter Native { get; }

        internal static SKColorFilter Blend(Color color, SKBlendMode mode)
        {
            return SKColorFilter.CreateBlendMode(new SKColor(unchecked((uint)color.ToArgb())), mode);
        }
    }

    /// <summary>
    /// Blends one colour with every pixel: SrcIn paints the colour where the pixel is opaque,
    /// Multiply tints.
    /// </summary>
    public class BlendModeColorFilter : ColorFilter
    {
        public BlendModeColorFilter(Color color, BlendMode mode)
            : base(Blend(color, mode == BlendMode.Multiply ? SKBlendMode.Multiply : SKBlendMode.SrcIn))
        {
        }
    }

    /// <summary>
    /// The same as BlendModeColorFilter with a Porter-Duff mode; what Drawable.SetColorFilter(Color,
    /// PorterDuff.Mode) builds.
    /// </summary>
    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
            : base(Blend(color, mode == PorterDuff.Mode.Multiply ? SKBlendMode.Modulate : SKBlendMode.SrcIn))
        {
        }
    }
}
