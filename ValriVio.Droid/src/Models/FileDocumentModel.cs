/*
 * Exposes a file on disk as a local document; each OpenAsync call opens a new read-only stream on
 * the stored path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ValriVio.Core.Models.Documents;

namespace ValriVio.Droid.Models
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class FileDocumentModel : ILocalDocumentModel
    {
        readonly string _filePath;

        public FileDocumentModel(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            // The name is the last path segment: "/a/b/report.pdf" gives "report.pdf", and a path
            // that ends in a separator gives an empty name.
            Name = Path.GetFileName(filePath);
        }

        public FileDocumentModel(string filePath, string displayedName)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            Name = displayedName ?? throw new ArgumentNullException(nameof(displayedName));
        }

        public string Name { get; }

        public Task<Stream> OpenAsync()
        {
            try
            {
                // The file is opened synchronously; a missing or unreadable file comes back as a
                // faulted task instead of a thrown exception.
                return Task.FromResult<Stream>(File.OpenRead(_filePath));
            }
            catch (Exception ex)
            {
                return Task.FromException<Stream>(ex);
            }
        }

    }
}
