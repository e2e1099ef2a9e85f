/*
 * Applies a color filter to a drawable, choosing BlendModeColorFilter on Android 10 and later and
 * the PorterDuff overload before that. Both methods throw for a null drawable.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public static class DrawableExtensions
    {
        public static void SetMultiplyColorFilter(this Drawable self, Color color)
        {
            if (self == null)
            {
                throw new ArgumentNullException(nameof(self));
            }

            if (ApiHelper.HasBlendModeColorFilter)
            {
                // Multiply scales each pixel by the color, darkening the image while keeping its
                // shading.
                self.SetColorFilter(new BlendModeColorFilter(color, BlendMode.Multiply));
            }
            else
            {
                self.SetColorFilter(color, PorterDuff.Mode.Multiply);
            }
        }

        public static void SetSrcInColorFilter(this Drawable self, Color color)
        {
            if (self == null)
            {
                throw new ArgumentNullException(nameof(self));
            }

            if (ApiHelper.HasBlendModeColorFilter)
            {
                // SrcIn paints the color through the drawable's alpha, recoloring it as a flat
                // silhouette.
                self.SetColorFilter(new BlendModeColorFilter(color, BlendMode.SrcIn));
            }
            else
            {
                self.SetColorFilter(color, PorterDuff.Mode.SrcIn);
            }
        }
    }
}
