/*
 * Builds SeldenorWebApiQuery objects for the remote document functions: listing, download, upload,
 * delete, and file or directory rename. Each query uses EscapedDataString encoding and sets Action
 * to WebAPICALL. All but the upload query also name a DOCS_ function and pass its arguments as a
 * JSON string in sInputData. That JSON is built by string concatenation, and only the file-rename
 * query runs its values through JsonEscape.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses.Queries;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class DocumentsQueryFactory : IDocumentsQueryFactory
    {
        public SeldenorWebApiQuery GetFileListQuery(string pathPrefix)
        {
            // Lists a single level of pathPrefix (pattern "*", no subdirectories) and asks for a
            // hierarchical result with attributes and hashes.
            return new SeldenorWebApiQuery(UrlEncodeMode.EscapedDataString)
            {
                {"Action", "WebAPICALL"},
                {"sFunctionName", "DOCS_GET_FILELIST"},
                {"sInputData", "{\"path\":\"" + pathPrefix + "\",\"pattern\":\"*\",\"subdirs\":false,\"hierarchicalresult\":true,\"withattributes\":true,\"withhash\":true}"}
            };
        }

        public SeldenorWebApiQuery GetFileDownloadQuery(string path)
        {
            // Unlike the listing, the download asks the server not to include a hash.
            return new SeldenorWebApiQuery(UrlEncodeMode.EscapedDataString)
            {
                {"Action", "WebAPICALL"},
                {"sFunctionName", "DOCS_FILE_DOWNLOAD"},
                {"sInputData", "{\"path\":\"" + path + "\",\"withhash\":false}" }
            };
        }

        public SeldenorWebApiQuery GetFileUploadQuery()
        {
            // Only Action is set; this method adds no function name and no input data.
            return new SeldenorWebApiQuery(UrlEncodeMode.EscapedDataString)
            {
                {"Action", "WebAPICALL"}
            };
        }

        public SeldenorWebApiQuery GetFileDeleteQuery(string path)
        {
            return new SeldenorWebApiQuery(UrlEncodeMode.EscapedDataString)
            {
                {"Action", "WebAPICALL"},
                {"sFunctionName", "DOCS_FILE_DELETE"},
                {"sInputData", "{\"path\":\"" + path + "\"}" }
            };
        }

        public SeldenorWebApiQuery GetFileRenameQuery(string fromPath, string toPath)
        {
            var query = new SeldenorWebApiQuery(UrlEncodeMode.EscapedDataString)
            {
                {"Action", "WebAPICALL"},
                {"sFunctionName", "DOCS_FILE_RENAME"},
                {"sInputData", "{\"fromfile\":\"" + JsonEscape(fromPath) + "\",\"tofile\":\"" + JsonEscape(toPath) + "\"}" }
            };

            return query;
        }

        /// <summary>
        /// Callers already double the backslashes (GetDoubleBackslashString), so only quotes are
        /// escaped here.
        /// </summary>
        private static string JsonEscape(string value)
        {
            // A null value stays null, and concatenation then leaves the JSON field empty. For
            // example, a"b becomes a\"b.
            return value?.Replace("\"", "\\\"");
        }

        public SeldenorWebApiQuery GetDirectoryRenameQuery(string fromPath, string toPath)
        {
            // Both paths go into the JSON exactly as they are passed in.
            var query = new SeldenorWebApiQuery(UrlEncodeMode.EscapedDataString)
            {
                {"Action", "WebAPICALL"},
                {"sFunctionName", "DOCS_DIRECTORY_RENAME"},
                {"sInputData", "{\"frompath\":\"" + fromPath + "\",\"topath\":\"" + toPath + "\"}" }
            };

            return query;
        }
    }
}
