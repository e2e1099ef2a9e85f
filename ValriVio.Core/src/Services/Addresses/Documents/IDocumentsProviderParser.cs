using MvvmCross;
using MvvmCross.Plugin;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Works on provider document ids, as distinct from Seldenor remote paths. CreateDocumentId
    /// converts a remote path into such an id.
    /// </summary>
    [Preserve(AllMembers = true)]
    public interface IDocumentsProviderParser
    {
        string GetChildMimeTypes();

        DocumentsProviderItemType GetDocumentType(string docId);
        DocumentsProviderItemType GetParentDocumentType(string parentDocId);
        string GetRowDisplayName(string docId);
        string GetDocIdNoRoots(string docId);

        /// <summary>
        /// Ids built here should be recognized by IsTemporaryDocument.
        /// </summary>
        string CreateTemporaryDocId(string newDocId);

        bool IsTemporaryDocument(string documentId);

        bool IsReadonlyDirectory(string docId);

        /// <summary>
        /// Compares two document ids and needs no storage lookup.
        /// </summary>
        bool IsChildDocument(string parentDocumentId, string documentId);
        string CreateDocumentId(string seldenorRemotePath);
    }
}
