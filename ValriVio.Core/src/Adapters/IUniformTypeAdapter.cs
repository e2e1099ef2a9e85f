/*
 * Maps MIME types to file extensions and back.
 */
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IUniformTypeAdapter
    {
        string GetExtension(string mimeType);

        string GetMimeType(string extension);
    }
}
