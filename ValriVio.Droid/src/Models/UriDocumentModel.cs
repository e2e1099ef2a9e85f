/*
 * Wraps an Android content URI as a local document. Its display name is worked out once through
 * the content resolver when it is constructed. Each OpenAsync call opens a fresh input stream on
 * the URI through the kept context's resolver.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using ValriVio.Core.Models.Documents;
using ValriVio.Droid.Helpers;
using Uri = Android.Net.Uri;

namespace ValriVio.Droid.Models
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class UriDocumentModel : ILocalDocumentModel
    {
        readonly Context _context;
        readonly Uri _uri;

        public UriDocumentModel(Context context, Uri uri)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _uri = uri ?? throw new ArgumentNullException(nameof(uri));

            Name = uri.GetSuggestedFileName(context.ContentResolver);
        }

        public string Name { get; }

        public Task<Stream> OpenAsync()
        {
            try
            {
                // An exception thrown while opening becomes a faulted task rather than escaping
                // the call.
                return Task.FromResult(_context.ContentResolver.OpenInputStream(_uri));
            }
            catch (Exception ex)
            {
                return Task.FromException<Stream>(ex);
            }
        }

    }
}
