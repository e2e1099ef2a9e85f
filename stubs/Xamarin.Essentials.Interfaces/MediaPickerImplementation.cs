// Stand-in for Xamarin.Essentials.Implementation.MediaPickerImplementation, written from the app's calls.
// The device stand-in answers each request through DeviceAnswer.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    /// <summary>Which media picker request was made.</summary>
    public enum MediaPickerRequest
    {
        PickPhoto,
        CapturePhoto
    }

    public class MediaPickerImplementation : IMediaPicker
    {
        /// <summary>
        /// Answers the app's media picker requests. Only the device stand-in sets this. It gets
        /// the request and the app's options, and completes with the path of the picked or taken
        /// file, or null when the user cancelled. While unset, every request is cancelled.
        /// </summary>
        public static Func<MediaPickerRequest, MediaPickerOptions, Task<string>> DeviceAnswer { get; set; }

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
            => AskDeviceAsync(MediaPickerRequest.PickPhoto, options);

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
            => AskDeviceAsync(MediaPickerRequest.CapturePhoto, options);

        static async Task<FileResult> AskDeviceAsync(MediaPickerRequest request, MediaPickerOptions options)
        {
            var answer = DeviceAnswer;
            if (answer == null)
            {
                return null;
            }

            var path = await answer(request, options).ConfigureAwait(false);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // The content type is given here: the served FileResult cannot work it out on this host.
            return new FileResult(path, ContentTypeOf(path));
        }

        static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                case ".webp":
                    return "image/webp";
                case ".heic":
                    return "image/heic";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
