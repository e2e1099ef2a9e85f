/*
 * Declares one call that returns a string hash for the file at a local path.
 */
using MvvmCross;
using MvvmCross.Plugin;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public interface IDocumentHashService
    {
        string GetFileHash(string localPath);
    }
}
