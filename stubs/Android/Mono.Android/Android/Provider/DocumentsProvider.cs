// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The base of document providers: the content URIs of the documents contract are dispatched to the
// provider's QueryRoots / QueryDocument / QueryChildDocuments / QuerySearchDocuments / OpenDocument.
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Runtime;

namespace Android.Provider
{
    public abstract class DocumentsProvider : ContentProvider
    {
        protected DocumentsProvider()
        {
        }

        protected DocumentsProvider(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract ICursor QueryRoots(string[] projection);

        public abstract ICursor QueryDocument(string documentId, string[] projection);

        public abstract ICursor QueryChildDocuments(string parentDocumentId, string[] projection, string sortOrder);

        public abstract ParcelFileDescriptor OpenDocument(string documentId, string mode, CancellationSignal signal);

        public virtual ICursor QueryRecentDocuments(string rootId, string[] projection) =>
            throw new Java.Lang.UnsupportedOperationException("Recent not supported");

        public virtual ICursor QuerySearchDocuments(string rootId, string query, string[] projection) =>
            throw new Java.Lang.UnsupportedOperationException("Search not supported");

        public virtual AssetFileDescriptor OpenDocumentThumbnail(string documentId, Point sizeHint, CancellationSignal signal) =>
            throw new Java.Lang.UnsupportedOperationException("Thumbnails not supported");

        public virtual bool IsChildDocument(string parentDocumentId, string documentId) => false;

        public virtual string CreateDocument(string parentDocumentId, string mimeType, string displayName) =>
            throw new Java.Lang.UnsupportedOperationException("Create not supported");

        public virtual string RenameDocument(string documentId, string displayName) =>
            throw new Java.Lang.UnsupportedOperationException("Rename not supported");

        public virtual void DeleteDocument(string documentId) =>
            throw new Java.Lang.UnsupportedOperationException("Delete not supported");

        /// <summary>The document's MIME type from its QueryDocument row.</summary>
        public virtual string GetDocumentType(string documentId)
        {
            var cursor = QueryDocument(documentId, null);
            try
            {
                return cursor != null && cursor.MoveToFirst()
                    ? cursor.GetString(cursor.GetColumnIndexOrThrow(DocumentsContract.Document.ColumnMimeType))
                    : null;
            }
            finally
            {
                cursor?.Close();
            }
        }

        /// <summary>
        /// Unlike Android's provider, no tree check is made here or in OpenFile: for a tree URI
        /// Android throws SecurityException when the document is neither the tree's own document
        /// nor a child per IsChildDocument, while this stub serves any id under any tree.
        /// </summary>
        public sealed override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var segments = uri.PathSegments;
            if (segments.Count == 1 && segments[0] == "root")
            {
                return QueryRoots(projection);
            }

            if (segments.Count == 3 && segments[0] == "root" && segments[2] == "recent")
            {
                return QueryRecentDocuments(segments[1], projection);
            }

            if (segments.Count == 3 && segments[0] == "root" && segments[2] == "search")
            {
                return QuerySearchDocuments(segments[1], DocumentsContract.GetSearchDocumentsQuery(uri), projection);
            }

            var tail = segments.Count >= 4 && segments[0] == "tree" ? segments.Skip(2).ToList() : segments.ToList();
            if (tail.Count == 2 && tail[0] == "document")
            {
                return QueryDocument(tail[1], projection);
            }

            if (tail.Count == 3 && tail[0] == "document" && tail[2] == "children")
            {
                return QueryChildDocuments(tail[1], projection, sortOrder);
            }

            if (segments.Count == 2 && segments[0] == "tree")
            {
                return QueryDocument(segments[1], projection);
            }

            throw new Java.Lang.UnsupportedOperationException("Unsupported Uri " + uri);
        }

        public sealed override string GetType(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (segments.Count == 2 && segments[0] == "root")
            {
                return DocumentsContract.Root.MimeTypeItem;
            }

            if (DocumentsContract.IsDocumentUri(Context, uri))
            {
                return GetDocumentType(DocumentsContract.GetDocumentId(uri));
            }

            return null;
        }

        public sealed override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode) => OpenFile(uri, mode, null);

        public sealed override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode, CancellationSignal signal) =>
            OpenDocument(DocumentsContract.GetDocumentId(uri), mode, signal);

        public sealed override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) =>
            throw new Java.Lang.UnsupportedOperationException("Insert not supported");

        public sealed override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) =>
            throw new Java.Lang.UnsupportedOperationException("Delete not supported");

        public sealed override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) =>
            throw new Java.Lang.UnsupportedOperationException("Update not supported");
    }
}
