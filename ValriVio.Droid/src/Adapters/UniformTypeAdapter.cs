using Android.Webkit;
using ValriVio.Core.Adapters;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    /// <summary>
    /// Maps between MIME types and file extensions through Android's MimeTypeMap. Extensions are
    /// accepted with or without the leading dot and returned without it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class UniformTypeAdapter : IUniformTypeAdapter
    {
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// Null when the MIME type is unknown.
        /// </summary>
        public string GetExtension(string mimeType)
        {
            return MimeTypeMap.Singleton.GetExtensionFromMimeType(mimeType);
        }

        /// <summary>
        /// An unknown or empty extension gives application/octet-stream, as the documents provider
        /// does.
        /// </summary>
        public string GetMimeType(string extension)
        {
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension((extension ?? string.Empty).TrimStart('.').ToLowerInvariant());
            return mimeType ?? DefaultMimeType;
        }
    }
}
