/*
 * Lists the outcomes of a document save. Success is pinned to 0, so it is also the enum's default
 * value.
 */
using MvvmCross;
using MvvmCross.Plugin;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public enum SaveDocumentResult
    {
        Success = 0,
        StoredOffline,
        Failed,
        Cancelled
        
    }
}
