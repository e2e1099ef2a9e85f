// Part of the Android host stand-in (Mono.Android): Android.Graphics.Typeface, backed by a SkiaSharp
// SKTypeface, written from the app's calls.
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    /// <summary>
    /// A font face used by Paint for measuring and drawing text.
    /// </summary>
    public class Typeface
    {
        private static Typeface _default;

        private Typeface(SKTypeface native)
        {
            Native = native;
        }

        internal SKTypeface Native { get; }

        /// <summary>
        /// The machine's default sans-serif face.
        /// </summary>
        public static Typeface Default => _default ?? (_default = new Typeface(SKTypeface.Default));

        /// <summary>
        /// The face of the given family and style, or the closest the machine has.
        /// </summary>
        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            var weight = (style & TypefaceStyle.Bold) != 0 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
            var slant = (style & TypefaceStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
            var native = SKTypeface.FromFamilyName(familyName, weight, SKFontStyleWidth.Normal, slant);
            return native == null ? Default : new Typeface(native);
        }

        /// <summary>
        /// Loads a font file from the app's assets folder (path relative to it). A missing or
        /// unreadable file gives the default typeface.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            try
            {
                byte[] bytes;
                using (var stream = mgr.Open(path))
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    bytes = buffer.ToArray();
                }

                var native = SKTypeface.FromData(SKData.CreateCopy(bytes));
                return native == null ? Default : new Typeface(native);
            }
            catch (Exception)
            {
                return Default;
            }
        }
    }
}
