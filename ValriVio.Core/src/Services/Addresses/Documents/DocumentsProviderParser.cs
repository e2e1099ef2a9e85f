/*
 * Maps document-provider IDs to item kinds, display names and flags, and converts between provider
 * IDs and remote paths. IDs carry the "root:" or "temp:" prefix from DocumentsProviderRoots.
 * GetDocumentType and GetRowDisplayName read full IDs, while GetParentDocumentType compares
 * against folder names without the "root:" prefix, the form GetDocIdNoRoots produces.
 * CreateDocumentId and CreateTemporaryDocId add the prefixes that GetDocIdNoRoots and
 * IsTemporaryDocument later detect.
 */
using System.Linq;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class DocumentsProviderParser : IDocumentsProviderParser
    {
        private readonly LocalizedResources _resources;

        public DocumentsProviderParser(ILocaleAdapter localeAdapter)
        {
            // Localized folder names are resolved through this one instance, built once from the
            // locale adapter.
            _resources = new LocalizedResources(localeAdapter);
        }

        public string GetChildMimeTypes()
        {
            // Newline-separated MIME list that ends with a trailing newline: images, any text
            // type, and Word .docx files.
            return "image/*\ntext/*\napplication/vnd.openxmlformats-officedocument.wordprocessingml.document\n";
        }

        public DocumentsProviderItemType GetDocumentType(string docId)
        {
            var rootPath = SeldenorPath.GetNormalizedDirectoryPath(docId);

            if (docId == DocumentsProviderRoots.Root)
                return DocumentsProviderItemType.Root;
            
            // The exact root-folder matches run before the StartsWith tests below, so the folder
            // itself is reported as AddressesRoot or ProjectsRoot rather than Address or Project.
            if (rootPath == $"{DocumentsProviderRoots.RootAddresses}{SeldenorPath.DIRECTORY_SEPARATOR}")
                return DocumentsProviderItemType.AddressesRoot;
            
            if (rootPath == $"{DocumentsProviderRoots.RootProjects}{SeldenorPath.DIRECTORY_SEPARATOR}")
                return DocumentsProviderItemType.ProjectsRoot;

            if (docId.StartsWith(DocumentsProviderRoots.RootAddresses + SeldenorPath.DIRECTORY_SEPARATOR))
                return DocumentsProviderItemType.Address;
            
            if (docId.StartsWith(DocumentsProviderRoots.RootProjects + SeldenorPath.DIRECTORY_SEPARATOR))
                return DocumentsProviderItemType.Project;
            
            // Temp IDs are tested last; a "temp:" ID never starts with "root:", so the earlier
            // tests cannot claim it.
            if (docId.StartsWith(DocumentsProviderRoots.Temp))
                return DocumentsProviderItemType.Temp;

            return DocumentsProviderItemType.Unknown;
        }

        public DocumentsProviderItemType GetParentDocumentType(string parentDocId)
        {
            // Parent IDs here have no "root:" prefix, e.g. "adressen" plus the separator yields
            // AddressesRoot, and anything deeper under it yields Address.
            if (parentDocId == $"{DocumentsProviderRoots.Addresses}{SeldenorPath.DIRECTORY_SEPARATOR}")
                return DocumentsProviderItemType.AddressesRoot;

            if (parentDocId == $"{DocumentsProviderRoots.Projects}{SeldenorPath.DIRECTORY_SEPARATOR}")
                return DocumentsProviderItemType.ProjectsRoot;

            if (parentDocId.StartsWith(DocumentsProviderRoots.Addresses + SeldenorPath.DIRECTORY_SEPARATOR))
                return DocumentsProviderItemType.Address;

            if (parentDocId.StartsWith(DocumentsProviderRoots.Projects + SeldenorPath.DIRECTORY_SEPARATOR))
                return DocumentsProviderItemType.Project;

            return DocumentsProviderItemType.Unknown;
        }

        public string GetRowDisplayName(string docId)
        {
            switch (docId)
            {
                // Only the two top-level folders get localized names; every other ID, including
                // "root:" itself, is named by SeldenorPath.
                case DocumentsProviderRoots.RootAddresses:
                    return _resources["DocumentsProviderFolderAddresses"];
                
                case DocumentsProviderRoots.RootProjects:
                    return _resources["DocumentsProviderFolderProjects"];

                default:
                    return SeldenorPath.GetDisplayedName(docId);
            }
        }

        public string GetDocIdNoRoots(string docId)
        {
            // Replace removes every occurrence of the chosen prefix, e.g. "temp:a.txt" becomes
            // "a.txt" and "root:adressen" becomes "adressen".
            return docId.Replace(docId.StartsWith(DocumentsProviderRoots.Temp) ? 
                DocumentsProviderRoots.Temp : DocumentsProviderRoots.Root, string.Empty);
        }

        public string CreateTemporaryDocId(string newDocId)
        {
            return $"{DocumentsProviderRoots.Temp}{newDocId}";
        }

        public bool IsTemporaryDocument(string documentId)
        {
            return documentId != null && documentId.StartsWith(DocumentsProviderRoots.Temp);
        }

        public bool IsReadonlyDirectory(string docId)
        {
            // Only exact matches count, so the three top-level folders are read-only but their
            // subfolders are not.
            return DocumentsProviderRoots.ReadonlyFolders.Any(rf => rf == docId);
        }

        public bool IsChildDocument(string parentDocumentId, string documentId)
        {
            if (string.IsNullOrEmpty(parentDocumentId) || string.IsNullOrEmpty(documentId))
                return false;

            // Plain prefix test, so an ID equal to the parent also returns true.
            return documentId.StartsWith(parentDocumentId);
        }

        public string CreateDocumentId(string seldenorRemotePath)
        {
            // The inverse of GetDocIdNoRoots for non-temporary IDs: "adressen" becomes
            // "root:adressen".
            return DocumentsProviderRoots.Root + seldenorRemotePath;
        }
    }
}
