// Part of the Android host stand-in (Mono.Android): Android.Graphics.BitmapFactory, decoding through
// SkiaSharp, written from the app's calls.
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Decodes JPEG, PNG, WebP, GIF and BMP data into immutable Argb8888 bitmaps. Like Android it
    /// returns null, not an exception, when the data is missing or can't be decoded.
    /// </summary>
    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            try
            {
                using (var stream = File.OpenRead(pathName))
                {
                    return DecodeStream(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the stream from its current position to the end.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                bytes = buffer.ToArray();
            }

            using (var data = SKData.CreateCopy(bytes))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                {
                    return null;
                }

                var info = Bitmap.ToInfo(codec.Info.Width, codec.Info.Height, Bitmap.Config.Argb8888);
                var native = SKBitmap.Decode(codec, info);
                return native == null ? null : new Bitmap(native, Bitmap.Config.Argb8888, false);
            }
        }

        /// <summary>
        /// Decodes the image file behind a drawable or mipmap resource id. An id with no image file
        /// shipped gives null.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            try
            {
                using (var stream = res.OpenRawResource(id))
                {
                    return DecodeStream(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
