// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The documents contract: URI builders and parsers, column names and flags, and the calls a Files app
// makes on a DocumentsProvider (create, rename, delete), reaching the provider through the resolver.
using System;
using System.Linq;
using Android.Content;

namespace Android.Provider
{
    [Flags]
    public enum DocumentRootFlags
    {
        SupportsCreate = 1,
        LocalOnly = 2,
        SupportsRecents = 4,
        SupportsSearch = 8,
        SupportsIsChild = 16,
        SupportsEject = 32,
    }

    [Flags]
    public enum DocumentContractFlags
    {
        SupportsThumbnail = 1,
        SupportsWrite = 2,
        SupportsDelete = 4,
        DirSupportsCreate = 8,
        DirPrefersGrid = 16,
        DirPrefersLastModified = 32,
        SupportsRename = 64,
        SupportsCopy = 128,
        SupportsMove = 256,
        VirtualDocument = 512,
        SupportsRemove = 1024,
    }

    public static class DocumentsContract
    {
        public const string ExtraInitialUri = "android.provider.extra.INITIAL_URI";
        public const string ProviderInterface = "android.content.action.DOCUMENTS_PROVIDER";

        const string PathRoot = "root";
        const string PathRecent = "recent";
        const string PathSearch = "search";
        const string PathDocument = "document";
        const string PathChildren = "children";
        const string PathTree = "tree";

        static Android.Net.Uri.Builder Base(string authority) => new Android.Net.Uri.Builder().Scheme(ContentResolver.SchemeContent).Authority(authority);

        public static Android.Net.Uri BuildRootsUri(string authority) => Base(authority).AppendPath(PathRoot).Build();

        public static Android.Net.Uri BuildRootUri(string authority, string rootId) => Base(authority).AppendPath(PathRoot).AppendPath(rootId).Build();

        public static Android.Net.Uri BuildRecentDocumentsUri(string authority, string rootId) =>
            Base(authority).AppendPath(PathRoot).AppendPath(rootId).AppendPath(PathRecent).Build();

        public static Android.Net.Uri BuildSearchDocumentsUri(string authority, string rootId, string query) =>
            Base(authority).AppendPath(PathRoot).AppendPath(rootId).AppendPath(PathSearch).AppendQueryParameter("query", query).Build();

        public static Android.Net.Uri BuildDocumentUri(string authority, string documentId) =>
            Base(authority).AppendPath(PathDocument).AppendPath(documentId).Build();

        public static Android.Net.Uri BuildChildDocumentsUri(string authority, string parentDocumentId) =>
            Base(authority).AppendPath(PathDocument).AppendPath(parentDocumentId).AppendPath(PathChildren).Build();

        public static Android.Net.Uri BuildTreeDocumentUri(string authority, string documentId) =>
            Base(authority).AppendPath(PathTree).AppendPath(documentId).Build();

        public static Android.Net.Uri BuildDocumentUriUsingTree(Android.Net.Uri treeUri, string documentId) =>
            Base(treeUri.Authority).AppendPath(PathTree).AppendPath(GetTreeDocumentId(treeUri)).AppendPath(PathDocument).AppendPath(documentId).Build();

        public static Android.Net.Uri BuildChildDocumentsUriUsingTree(Android.Net.Uri treeUri, string parentDocumentId) =>
            Base(treeUri.Authority).AppendPath(PathTree).AppendPath(GetTreeDocumentId(treeUri)).AppendPath(PathDocument).AppendPath(parentDocumentId).AppendPath(PathChildren).Build();

        /// <summary>
        /// The context is ignored and only the path shape is checked, so any content URI shaped
        /// like document/&lt;id&gt; or tree/&lt;id&gt;/document/&lt;id&gt; passes, while Android
        /// also requires the authority to belong to a documents provider.
        /// </summary>
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            var segments = uri?.PathSegments;
            if (segments == null || uri.Scheme != ContentResolver.SchemeContent)
            {
                return false;
            }

            return (segments.Count == 2 && segments[0] == PathDocument)
                || (segments.Count == 4 && segments[0] == PathTree && segments[2] == PathDocument);
        }

        public static bool IsTreeUri(Android.Net.Uri uri)
        {
            var segments = uri?.PathSegments;
            return segments != null && segments.Count >= 2 && segments[0] == PathTree;
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            var segments = documentUri.PathSegments;
            if (segments.Count >= 2 && segments[0] == PathDocument)
            {
                return segments[1];
            }

            if (segments.Count >= 4 && segments[0] == PathTree && segments[2] == PathDocument)
            {
                return segments[3];
            }

            throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
        }

        public static string GetRootId(Android.Net.Uri rootUri)
        {
            var segments = rootUri.PathSegments;
            if (segments.Count >= 2 && segments[0] == PathRoot)
            {
                return segments[1];
            }

            throw new Java.Lang.IllegalArgumentException("Invalid URI: " + rootUri);
        }

        public static string GetTreeDocumentId(Android.Net.Uri documentUri)
        {
            var segments = documentUri.PathSegments;
            if (segments.Count >= 2 && segments[0] == PathTree)
            {
                return segments[1];
            }

            throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
        }

        public static string GetSearchDocumentsQuery(Android.Net.Uri searchDocumentsUri) => searchDocumentsUri.GetQueryParameter("query");

        /// <summary>
        /// The resolver argument is not used: the provider comes from the static
        /// ContentResolver.AcquireProvider and is called in-process, where Android goes through
        /// ContentResolver.call. No tree check is made either, so create, rename and delete accept
        /// any document id under a tree URI, while Android's provider throws SecurityException for
        /// a document that is neither the tree's own document nor a child per IsChildDocument.
        /// </summary>
        static DocumentsProvider ProviderOf(ContentResolver resolver, Android.Net.Uri uri) =>
            ContentResolver.AcquireProvider(uri) as DocumentsProvider
            ?? throw new Java.Lang.IllegalArgumentException("Unknown authority " + uri?.Authority);

        static Android.Net.Uri SameShape(Android.Net.Uri uri, string documentId) =>
            IsTreeUri(uri) ? BuildDocumentUriUsingTree(uri, documentId) : BuildDocumentUri(uri.Authority, documentId);

        /// <summary>Creates a document in the parent folder; the URI of the new document, or null when the provider gave none.</summary>
        public static Android.Net.Uri CreateDocument(ContentResolver content, Android.Net.Uri parentDocumentUri, string mimeType, string displayName)
        {
            var id = ProviderOf(content, parentDocumentUri).CreateDocument(GetDocumentId(parentDocumentUri), mimeType, displayName);
            return id == null ? null : SameShape(parentDocumentUri, id);
        }

        /// <summary>Renames a document; the new URI when its id changed, else the same URI (null when the provider refused).</summary>
        public static Android.Net.Uri RenameDocument(ContentResolver content, Android.Net.Uri documentUri, string displayName)
        {
            var id = ProviderOf(content, documentUri).RenameDocument(GetDocumentId(documentUri), displayName);
            return id == null ? documentUri : SameShape(documentUri, id);
        }

        public static bool DeleteDocument(ContentResolver content, Android.Net.Uri documentUri)
        {
            ProviderOf(content, documentUri).DeleteDocument(GetDocumentId(documentUri));
            return true;
        }

        public static class Root
        {
            public const string ColumnAvailableBytes = "available_bytes";
            public const string ColumnCapacityBytes = "capacity_bytes";
            public const string ColumnDocumentId = "document_id";
            public const string ColumnFlags = "flags";
            public const string ColumnIcon = "icon";
            public const string ColumnMimeTypes = "mime_types";
            public const string ColumnRootId = "root_id";
            public const string ColumnSummary = "summary";
            public const string ColumnTitle = "title";
            public const string MimeTypeItem = "vnd.android.document/root";
        }

        public static class Document
        {
            public const string ColumnDisplayName = "_display_name";
            public const string ColumnDocumentId = "document_id";
            public const string ColumnFlags = "flags";
            public const string ColumnIcon = "icon";
            public const string ColumnLastModified = "last_modified";
            public const string ColumnMimeType = "mime_type";
            public const string ColumnSize = "_size";
            public const string ColumnSummary = "summary";
            public const string MimeTypeDir = "vnd.android.document/directory";
        }
    }
}
