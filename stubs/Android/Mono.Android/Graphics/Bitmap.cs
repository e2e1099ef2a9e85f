// Part of the Android host stand-in (Mono.Android): Android.Graphics.Bitmap, pixels held in a
// SkiaSharp SKBitmap, written from the app's calls.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// A bitmap with real pixels. Bitmaps made by CreateBitmap or by a mutable Copy can be drawn into
    /// through a Canvas; decoded and scaled bitmaps are immutable, as on Android.
    /// </summary>
    public sealed class Bitmap : IDisposable
    {
        public enum Config
        {
            Alpha8,
            Rgb565,
            Argb4444,
            Argb8888,
            RgbaF16,
            Hardware
        }

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        private SKBitmap _native;
        private readonly Config _config;
        private readonly int _width;
        private readonly int _height;
        private readonly int _byteCount;

        internal Bitmap(SKBitmap native, Config config, bool isMutable)
        {
            _native = native;
            _config = config;
            _width = native.Width;
            _height = native.Height;
            _byteCount = native.RowBytes * native.Height;
            IsMutable = isMutable && config != Config.Hardware;
        }

        /// <summary>
        /// The pixels; throws once the bitmap has been recycled or disposed.
        /// </summary>
        internal SKBitmap Native
        {
            get
            {
                if (_native == null)
                {
                    throw new InvalidOperationException("Can't use a recycled bitmap");
                }

                return _native;
            }
        }

        internal bool IsMutable { get; }

        public bool IsRecycled => _native == null;

        public int Width => _width;

        public int Height => _height;

        /// <summary>
        /// Bytes of pixel data: row bytes times height (4 per pixel for Argb8888).
        /// </summary>
        public int ByteCount => _byteCount;

        public Config GetConfig() => _config;

        /// <summary>
        /// A new mutable bitmap, fully transparent.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            if (config == Config.Hardware)
            {
                throw new ArgumentException("can't create mutable bitmap with Config.HARDWARE");
            }

            var native = new SKBitmap(ToInfo(width, height, config));
            native.Erase(SKColors.Transparent);
            return new Bitmap(native, config, true);
        }

        /// <summary>
        /// The source scaled to the given size, with bilinear filtering when filter is true. An
        /// immutable source that already has that size is returned itself.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            if (!src.IsMutable && dstWidth == src.Width && dstHeight == src.Height)
            {
                return src;
            }

            var sampling = filter
                ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None)
                : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            var scaled = src.Native.Resize(ToInfo(dstWidth, dstHeight, src._config), sampling);
            return new Bitmap(scaled, src._config, false);
        }

        /// <summary>
        /// A copy in the given config, or null when the pixels can't be converted to it.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            if (config == Config.Hardware && isMutable)
            {
                throw new ArgumentException("Hardware bitmaps are always immutable");
            }

            var source = Native;
            var target = ToInfo(source.Width, source.Height, config);
            SKBitmap copy;
            if (target.ColorType == source.ColorType)
            {
                copy = source.Copy();
            }
            else
            {
                copy = source.CanCopyTo(target.ColorType) ? source.Copy(target.ColorType) : null;
            }

            return copy == null ? null : new Bitmap(copy, config, isMutable);
        }

        /// <summary>
        /// Writes the pixels to the stream as JPEG (alpha dropped) or PNG. Quality 0-100 is used for
        /// JPEG; PNG is lossless. Returns false when encoding fails.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (quality < 0 || quality > 100)
            {
                throw new ArgumentException("quality must be 0..100");
            }

            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            return Native.Encode(stream, skFormat, quality);
        }

        /// <summary>
        /// Frees the pixels; the bitmap can no longer be drawn, copied or compressed. Width, Height
        /// and ByteCount keep their values.
        /// </summary>
        public void Recycle()
        {
            _native?.Dispose();
            _native = null;
        }

        public void Dispose()
        {
            Recycle();
        }

        internal static SKImageInfo ToInfo(int width, int height, Config config)
        {
            switch (config)
            {
                case Config.Alpha8:
                    return new SKImageInfo(width, height, SKColorType.Alpha8, SKAlphaType.Premul);
                case Config.Rgb565:
                    return new SKImageInfo(width, height, SKColorType.Rgb565, SKAlphaType.Opaque);
                case Config.Argb4444:
                    return new SKImageInfo(width, height, SKColorType.Argb4444, SKAlphaType.Premul);
                case Config.RgbaF16:
                    return new SKImageInfo(width, height, SKColorType.RgbaF16, SKAlphaType.Premul);
                default:
                    // Argb8888 and Hardware: 8 bits per channel, stored R, G, B, A as on Android.
                    return new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            }
        }
    }
}
