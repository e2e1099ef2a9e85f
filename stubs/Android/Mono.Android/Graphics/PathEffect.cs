// Part of the Android host stand-in (Mono.Android): Android.Graphics.PathEffect, DashPathEffect and
// PathDashPathEffect, backed by SkiaSharp SKPathEffect, written from the app's calls.
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Changes the outline of what a Paint draws.
    /// </summary>
    public class PathEffect
    {
        internal PathEffect(SKPathEffect native)
        {
            Native = native;
        }

        internal SKPathEffect Native { get; }
    }

    /// <summary>
    /// Dashes: intervals alternate on and off lengths (an even count, at least two); phase is the
    /// offset into them.
    /// </summary>
    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase) : base(SKPathEffect.CreateDash(intervals, phase))
        {
        }
    }

    /// <summary>
    /// Stamps a shape along the path every advance pixels.
    /// </summary>
    public class PathDashPathEffect : PathEffect
    {
        public enum Style
        {
            Translate,
            Rotate,
            Morph
        }

        public PathDashPathEffect(Path shape, float advance, float phase, Style style)
            : base(SKPathEffect.Create1DPath(new SKPath(shape.Native), advance, phase, ToSkStyle(style)))
        {
        }

        private static SKPath1DPathEffectStyle ToSkStyle(Style style)
        {
            switch (style)
            {
                case Style.Rotate:
                    return SKPath1DPathEffectStyle.Rotate;
                case Style.Morph:
                    return SKPath1DPathEffectStyle.Morph;
                default:
                    return SKPath1DPathEffectStyle.Translate;
            }
        }
    }
}
