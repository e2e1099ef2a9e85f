using System;
using Android.Content.Res;
using Android.Util;

namespace Seldenor.DrawingView.Android
{
    internal static class UnitsExtensions
    {
        private static readonly DisplayMetrics _metrics = Resources.System.DisplayMetrics;

        /// <summary>
        /// Converts dp units to pixels.
        /// </summary>
        /// <param name="dp">Dp.</param>
        public static int DpToPixels(this int dp)
        {
            return DpToPixels((double) dp);
        }
        
        /// <summary>
        /// Converts dp units to pixels.
        /// </summary>
        /// <param name="dp">Dp.</param>
        public static int DpToPixels(this double dp)
        {
            // dp times density divided by 160, rounded down. For example, 36dp at 480dpi gives
            // 108px.
            return (int)Math.Floor(dp * ((int)_metrics.DensityDpi / 160f));
        }

        /// <summary>
        /// Converts pixel units to dp.
        /// </summary>
        /// <returns>The to dp.</returns>
        /// <param name="px">Px.</param>
        public static double PixelsToDp(this int px)
        {
            return PixelsToDp((double) px);
        }
        
        /// <summary>
        /// Converts pixel units to dp.
        /// </summary>
        /// <returns>The to dp.</returns>
        /// <param name="px">Px.</param>
        public static double PixelsToDp(this double px)
        {
            // Returns zero for a value that is effectively zero.
            if (Math.Abs(px) < double.Epsilon)
            {
                return 0;
            }

            return px / ((int)_metrics.DensityDpi / 160f);
        }
    }
}
