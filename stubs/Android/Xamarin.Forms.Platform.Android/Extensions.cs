// Stand-in for Xamarin.Forms.Platform.Android: the extensions the app calls (ColorExtensions.ToAndroid,
// ContextExtensions.FromPixels, FontExtensions.ToTypeFace), written from the app's calls. ToTypeFace is
// internal in Xamarin.Forms 5; the app calls it, so it is public here.
using System;
using System.Collections.Concurrent;
using Android.Content;
using Android.Graphics;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        /// <summary>The Android colour of a Forms colour (Color.Default has no components: transparent).</summary>
        public static AColor ToAndroid(this Color self) =>
            new AColor(ToByte(self.R), ToByte(self.G), ToByte(self.B), ToByte(self.A));

        static int ToByte(double component) => (int)Math.Round(Math.Max(0d, Math.Min(1d, component)) * 255d);
    }

    public static class ContextExtensions
    {
        /// <summary>Pixels to device-independent units.</summary>
        public static double FromPixels(this Context self, double pixels) =>
            pixels / self.Resources.DisplayMetrics.Density;
    }

    public static class FontExtensions
    {
        static readonly ConcurrentDictionary<(string, FontAttributes), Typeface> sTypefaces =
            new ConcurrentDictionary<(string, FontAttributes), Typeface>();

        /// <summary>
        /// The typeface of a Forms font family: "file.ttf#Name" (or a plain file name) is a font file in
        /// the app's assets (also looked for under Fonts/); anything else is a system family
        /// ("monospace", "sans-serif"...). Bold and italic pick the style.
        /// </summary>
        public static Typeface ToTypeFace(string fontfamily, FontAttributes attr = FontAttributes.None) =>
            sTypefaces.GetOrAdd((fontfamily ?? string.Empty, attr), key => Create(key.Item1, key.Item2));

        static Typeface Create(string fontFamily, FontAttributes attributes)
        {
            var style = ToStyle(attributes);
            if (string.IsNullOrEmpty(fontFamily))
            {
                return Typeface.Create((string)null, style);
            }

            var hash = fontFamily.IndexOf('#');
            var file = hash >= 0 ? fontFamily.Substring(0, hash) : fontFamily;
            if (file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
            {
                var assets = global::Android.App.Application.Context.Assets;
                foreach (var path in new[] { file, "Fonts/" + file })
                {
                    try
                    {
                        using (assets.Open(path))
                        {
                        }
                    }
                    catch (Exception)
                    {
                        // Not at this path; try the next one.
                        continue;
                    }

                    return Typeface.CreateFromAsset(assets, path);
                }
            }

            return Typeface.Create(hash >= 0 ? fontFamily.Substring(hash + 1) : fontFamily, style);
        }

        static TypefaceStyle ToStyle(FontAttributes attributes)
        {
            var bold = (attributes & FontAttributes.Bold) != 0;
            var italic = (attributes & FontAttributes.Italic) != 0;
            return bold && italic ? TypefaceStyle.BoldItalic : bold ? TypefaceStyle.Bold : italic ? TypefaceStyle.Italic : TypefaceStyle.Normal;
        }
    }
}
