/*
 * Holds a document's bytes in memory under a required name and hands them out as a fresh stream on
 * each OpenAsync call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;

namespace ValriVio.Core.Models.Documents
{
    [Preserve(AllMembers = true)]
    public class LocalDocumentModel : ILocalDocumentModel
    {
        public string Name { get; }

        private byte[] Buffer { get; }

        public LocalDocumentModel(byte[] buffer, string documentName)
        {
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            Name = documentName ?? throw new ArgumentNullException(nameof(documentName));
        }

        public Task<Stream> OpenAsync()
        {
            try
            {
                // Each call wraps the same buffer in a new MemoryStream, so callers get
                // independent positions; a failure comes back as a faulted task rather than a
                // throw.
                return Task.FromResult<Stream>(new MemoryStream(Buffer));
            }
            catch (Exception scope)
            {
                return Task.FromException<Stream>(scope);
            }
        }
    }
}
