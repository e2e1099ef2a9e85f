// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The media store's names and collection URIs; the provider behind them is in ContentResolver.cs.
using System;

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string Authority = "media";
        public const string ExtraOutput = "output";
        public const string VolumeExternal = "external";
        public const string VolumeExternalPrimary = "external_primary";

        MediaStore()
        {
        }

        public interface IMediaColumns
        {
            const string Data = "_data";
            const string DateAdded = "date_added";
            const string DisplayName = "_display_name";
            const string IsPending = "is_pending";
            const string MimeType = "mime_type";
            const string RelativePath = "relative_path";
            const string Size = "_size";
            const string Title = "title";
        }

        public static class MediaColumns
        {
            public const string Data = "_data";
            public const string DateAdded = "date_added";
            public const string DisplayName = "_display_name";
            public const string IsPending = "is_pending";
            public const string MimeType = "mime_type";
            public const string RelativePath = "relative_path";
            public const string Size = "_size";
            public const string Title = "title";
        }

        public sealed class Downloads
        {
            Downloads()
            {
            }

            public static Android.Net.Uri ExternalContentUri => GetContentUri(VolumeExternal);

            public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse("content://media/" + volumeName + "/downloads");
        }

        public sealed class Images
        {
            Images()
            {
            }

            public sealed class Media
            {
                Media()
                {
                }

                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }

    public static class OpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }
}
