/*
 * Builds SeldenorWebApiQuery objects for listing, downloading, uploading, deleting and renaming
 * remote files and directories.
 */
using MvvmCross;
using MvvmCross.Plugin;
using ValriVio.Core.Models.API.Addresses.Queries;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public interface IDocumentsQueryFactory
    {
        SeldenorWebApiQuery GetFileListQuery(string pathPrefix);

        SeldenorWebApiQuery GetFileDownloadQuery(string path);

        /// <summary>
        /// Unlike every other query here, the upload query takes no path.
        /// </summary>
        SeldenorWebApiQuery GetFileUploadQuery();

        SeldenorWebApiQuery GetFileDeleteQuery(string path);

        /// <summary>
        /// File renames and directory renames use separate queries, and each takes the source and
        /// target paths.
        /// </summary>
        SeldenorWebApiQuery GetFileRenameQuery(string fromPath, string toPath);

        SeldenorWebApiQuery GetDirectoryRenameQuery(
            string fromPath,
            string toPath
        );
    }
}
