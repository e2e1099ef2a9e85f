// Stand-in for FFImageLoading: the description of one image load, written from the app's calls
// (LoadFile(path).DownSample(w, h), LoadStream(factory)).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

namespace FFImageLoading.Work
{
    /// <summary>Where the image comes from and how it is to be downsampled; the work runs when a result is asked for.</summary>
    public class TaskParameter
    {
        private const char CacheKeySeparator = '\u001f';

        private readonly ImageService _service;
        private readonly string _path;
        private readonly Func<CancellationToken, Task<Stream>> _stream;

        private TaskParameter(ImageService service, string path, Func<CancellationToken, Task<Stream>> stream)
        {
            _service = service;
            _path = path;
            _stream = stream;
        }

        /// <summary>The largest width asked for, in pixels; 0 = any.</summary>
        public int DownSampleWidth { get; private set; }

        /// <summary>The largest height asked for, in pixels; 0 = any.</summary>
        public int DownSampleHeight { get; private set; }

        /// <summary>
        /// Shrinks the image, keeping its aspect, to fit <paramref name="width"/> by
        /// <paramref name="height"/> (0 leaves that side free). Images are never enlarged.
        /// </summary>
        public TaskParameter DownSample(int width = 0, int height = 0)
        {
            DownSampleWidth = Math.Max(0, width);
            DownSampleHeight = Math.Max(0, height);
            return this;
        }

        internal static TaskParameter FromFile(ImageService service, string path) => new TaskParameter(service, path, null);

        internal static TaskParameter FromStream(ImageService service, Func<CancellationToken, Task<Stream>> stream) =>
            new TaskParameter(service, null, stream);

        /// <summary>The path or URL a memory cache key was made from.</summary>
        internal static string GetCacheKeySource(string cacheKey)
        {
            var separator = cacheKey.IndexOf(CacheKeySeparator);
            return separator < 0 ? cacheKey : cacheKey.Substring(0, separator);
        }

        /// <summary>Decodes the image and downsamples it as asked. Throws when it cannot be read or is not an image.</summary>
        internal async Task<SKBitmap> DecodeAsync(CancellationToken cancellationToken)
        {
            byte[] data;
            if (_path != null)
            {
                data = await File.ReadAllBytesAsync(_path, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                using (var stream = await _stream(cancellationToken).ConfigureAwait(false))
                using (var copy = new MemoryStream())
                {
                    if (stream == null)
                        throw new InvalidDataException("The image stream is null.");
                    await stream.CopyToAsync(copy, cancellationToken).ConfigureAwait(false);
                    data = copy.ToArray();
                }
            }

            var decoded = SKBitmap.Decode(data);
            if (decoded == null)
                throw new InvalidDataException("The data is not an image SkiaSharp can decode.");

            var scale = GetScale(decoded.Width, decoded.Height);
            if (scale >= 1d)
                return decoded;

            using (decoded)
            {
                var info = new SKImageInfo(
                    Math.Max(1, (int)Math.Round(decoded.Width * scale)),
                    Math.Max(1, (int)Math.Round(decoded.Height * scale)),
                    decoded.ColorType,
                    decoded.AlphaType);
                var resized = decoded.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                if (resized == null)
                    throw new InvalidDataException("The image could not be downsampled.");
                return resized;
            }
        }

        /// <summary>
        /// Decodes the image as DecodeAsync does and tells its sizes, reusing what the service decoded
        /// from the same file at the same requested size.
        /// </summary>
        internal async Task<ImageInformation> LoadImageInformationAsync(CancellationToken cancellationToken)
        {
            var cacheKey = _path == null ? null : _path + CacheKeySeparator + DownSampleWidth + "x" + DownSampleHeight;
            if (cacheKey != null && File.Exists(_path) && _service.MemoryCache.TryGetValue(cacheKey, out var cached))
                return cached;

            using (var bitmap = await DecodeAsync(cancellationToken).ConfigureAwait(false))
            {
                var information = new ImageInformation(_path, bitmap.Width, bitmap.Height);
                if (cacheKey != null)
                    _service.MemoryCache[cacheKey] = information;
                return information;
            }
        }

        private double GetScale(int width, int height)
        {
            var scale = 1d;
            if (DownSampleWidth > 0)
                scale = Math.Min(scale, (double)DownSampleWidth / width);
            if (DownSampleHeight > 0)
                scale = Math.Min(scale, (double)DownSampleHeight / height);
            return scale;
        }
    }
}
