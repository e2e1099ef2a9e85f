using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Transformations;
using MvvmCross;

namespace ValriVio.UI.Helpers
{
    [Preserve(AllMembers = true)]
    public static class FFImageLoadingExtenstions
    {
        /// <summary>
        /// Returns the cached PNG path of a downsampled copy of filePath, made on the first call, or
        /// null if decoding, saving or the two-second wait fails or the file is not on disk afterwards.
        /// </summary>
        public static async Task<string> GenerateThumbnailAsync(this IImageService self, string filePath, int reqWidth, int reqHeight)
        {
            // The key depends only on filePath, so a second call with another size reuses whatever
            // thumbnail was cached first.
            var diskCacheKey = self.Config.MD5Helper.MD5(filePath);

            var path = await self.Config.DiskCache.GetFilePathAsync(diskCacheKey);
            if (File.Exists(path))
            {
                return path;
            }

            try
            {
                using (var stream = await self.LoadFile(filePath).DownSample(reqWidth, reqHeight).AsPNGStreamAsync())
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);

                    var tcs = new TaskCompletionSource<ValueTuple>();
                    // If the disk cache never signals completion, the token cancels the wait after
                    // two seconds; the resulting exception lands in the catch below.
                    var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(2));
                    cts.Token.Register(() =>
                    {
                        tcs.TrySetCanceled();
                    });

                    // The callback fires when the bytes are written; an existing entry was returned above.
                    await self.Config.DiskCache.AddToSavingQueueIfNotExistsAsync(diskCacheKey, ms.ToArray(), self.Config.DiskCacheDuration, () => tcs.TrySetResult(default(ValueTuple)));

                    await tcs.Task;
                }
            }
            catch (Exception)
            {
                return null;
            }

            // The path is fetched again because the first lookup ran before the file was saved.
            path = await self.Config.DiskCache.GetFilePathAsync(diskCacheKey);

            return File.Exists(path) ? path : null;
        }
    }
}
