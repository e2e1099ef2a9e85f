/*
 * Declares the async contract for listing, downloading, creating, updating, renaming and deleting
 * documents that are addressed by remote paths, and for replaying changes made offline. Every call
 * except CleanDownloadsCacheAsync takes an optional cancellation token that defaults to none. Each
 * of those calls also wraps its result in ApiClientResponse, with string as the second type
 * argument.
 */
using System.Threading;
using System.Threading.Tasks;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Addresses.Documents;
using MvvmCross;
using MvvmCross.Plugin;
using System.Collections.Generic;
using System.Net.Http;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public interface IAddressDocumentsService
    {
        Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> GetAddressDocumentsAsync(
            string remoteDirectoryPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the same listing type as GetAddressDocumentsAsync for the same directory path,
        /// so callers can handle both responses with one code path.
        /// </summary>
        Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> GetAddressDocumentsFromCacheAsync(
            string remoteDirectoryPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the remote document path together with a hash of the document, and yields a string
        /// on success.
        /// </summary>
        Task<ApiClientResponse<string, string>> DownloadDocumentAsync(
            string remoteDocumentPath, string remoteDocumentHash, CancellationToken cancellationToken = default);

        /// <summary>
        /// Has the same parameters and result shape as DownloadDocumentAsync, so the two calls can
        /// be swapped without changing the caller's handling.
        /// </summary>
        Task<ApiClientResponse<string, string>> GetDownloadedDocumentAsync(
            string remoteDocumentPath, string remoteDocumentHash, CancellationToken cancellationToken = default);

        Task CleanDownloadsCacheAsync();

        Task<ApiClientResponse<AddressDocumentViewModel, string>> CreateNewDirectoryAsync(string remoteParentDirectoryPath,
            string newDisplayName, CancellationToken cancellationToken = default);

        Task<ApiClientResponse<AddressDocumentViewModel, string>> CreateNewDocumentAsync(string remoteParentDirectoryPath,
            string newDisplayName, ILocalDocumentModel documentModel, CancellationToken cancellationToken = default);

        /// <summary>
        /// There are two overloads: this one takes only the remote path, and the next one also
        /// takes a local document model. Both report a SaveDocumentResult, which has a
        /// StoredOffline outcome as well as Success, Failed and Cancelled.
        /// </summary>
        Task<ApiClientResponse<SaveDocumentResult, string>> UpdateExistingDocument(
            string remoteDocumentPath, CancellationToken cancellationToken = default);

        Task<ApiClientResponse<SaveDocumentResult, string>> UpdateExistingDocument(string remoteDocumentPath,
            ILocalDocumentModel documentModel, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletion also reports through SaveDocumentResult, so the same outcome handling covers
        /// saves and deletes.
        /// </summary>
        Task<ApiClientResponse<SaveDocumentResult, string>> DeleteDocumentAsync(string remoteDocumentPath,
            CancellationToken cancellationToken = default);

        Task<ApiClientResponse<RenameDocumentResult, string>> RenameDocumentAsync(string remoteDocumentPath, string text,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes one offline item model and reports a bool inside the response.
        /// </summary>
        Task<ApiClientResponse<bool, string>> ApplyOfflineModificationAsync(OfflineDocumentItemModel model,
            CancellationToken cancellationToken = default);
    }
}
