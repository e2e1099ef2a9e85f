/*
 * Renders a FontImageSource glyph into a bitmap sized tightly to the text, and the assembly
 * attribute registers this class as the Android handler for that source type. Typefaces are cached
 * per font family in a static dictionary that all instances share. Other image sources produce a
 * null bitmap, and the synchronous result is wrapped in a completed task.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

[assembly: Xamarin.Forms.ExportImageSourceHandler(typeof(Xamarin.Forms.FontImageSource), typeof(ValriVio.Droid.Helpers.Helpers.FontImageSourceHandler))]

namespace ValriVio.Droid.Helpers.Helpers
{
    [Preserve(AllMembers = true)]
    public class FontImageSourceHandler : IImageSourceHandler, IRegisterable
    {
        private static readonly ConcurrentDictionary<string, Typeface> _typefaceCache = new ConcurrentDictionary<string, Typeface>();

        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            Bitmap bitmap = null;

            if (imagesource is FontImageSource fontsource)
            {
                // Size is given in scaled pixels, so it follows the user's font scale; a default
                // color falls back to white.
                var paint = new Paint  
                {  
                    TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, (float)fontsource.Size, context.Resources.DisplayMetrics),  
                    Color = (fontsource.Color != Color.Default) ? fontsource.Color.ToAndroid() : Color.White.ToAndroid(),  
                    TextAlign = Paint.Align.Left,  
                    AntiAlias = true  
                };  

                // A null family is cached under the empty string; if two threads miss at once,
                // both build a typeface and TryAdd keeps the first.
                if (!_typefaceCache.TryGetValue(fontsource.FontFamily ?? string.Empty, out var typeface))  
                {  
                    typeface = FontExtensions.ToTypeFace(fontsource.FontFamily, FontAttributes.None);  
                    _typefaceCache.TryAdd(fontsource.FontFamily ?? string.Empty, typeface);  
                }  

                paint.SetTypeface(typeface);  

                // Adding 0.5 before truncating rounds each size: a width of 23.4 gives 23, an
                // ascent of -18.6 gives a baseline of 19, and a descent of 4.9 then gives a height
                // of 24.
                int width = (int)(paint.MeasureText(fontsource.Glyph) + 0.5f); // round  
                int baseline = (int)(-paint.Ascent() + 0.5f); // ascent() is negative  
                int height = (int)(baseline + paint.Descent() + 0.5f);  

                bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);  
                var canvas = new Canvas(bitmap);  
                canvas.DrawText(fontsource.Glyph, 0, baseline, paint);  
            }

            return Task.FromResult(bitmap);
        }
    }
}
