/*
 * Declares local storage for document content keyed by remote path, along with bookkeeping of
 * offline changes. Creation, modification, upload, renaming and deletion each have their own call.
 * Content can be written from a local document model or from a base64 string, and read back as a
 * Stream. Offline items can be listed in full, listed for one DocumentsContainer, or just counted.
 */
using ValriVio.Core.Models;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.UserAuth;
using MvvmCross;
using MvvmCross.Plugin;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public interface IDocumentStorageService
    {
        Task CleanDownloadsCacheAsync();
        Task DeleteDocumentContentAsync(string remotePath);
        Task<bool> IsModifiedAsync(string remotePath);
        Task<IList<AddressDocumentModel>> GetDocumentsCreatedOfflineAsync(string remoteDirectoryPath);
        Task<int> GetOfflineDocumentsCountAsync();
        Task<IList<OfflineDocumentItemModel>> GetOfflineDocumentsAsync();
        /// <summary>
        /// This overload narrows the offline list to a single DocumentsContainer.
        /// </summary>
        Task<IList<OfflineDocumentItemModel>> GetOfflineDocumentsAsync(DocumentsContainer container);

        Task<AddressDocumentModel> CreateOfflineDocumentAsync(string remotePath, ILocalDocumentModel documentModel,
            CancellationToken cancellationToken = default);

        Task<AddressDocumentModel> WriteDocumentContentAsync(string remotePath, ILocalDocumentModel documentModel,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the content as a base64-encoded string. Like the model overload, it returns the
        /// AddressDocumentModel for the written remote path.
        /// </summary>
        Task<AddressDocumentModel> WriteDocumentContentAsync(string remotePath, string base64,
            CancellationToken cancellationToken = default);

        Task<Stream> OpenDocumentAsync(string remotePath);
        /// <summary>
        /// Each Mark call returns a bool for the change it records. The upload call takes the
        /// offline item model instead of a path, and the rename call also carries the new display
        /// name.
        /// </summary>
        Task<bool> MarkAsModifiedOfflineAsync(string remotePath);
        Task<bool> MarkAsUploadedOfflineAsync(OfflineDocumentItemModel model);
        Task<bool> MarkAsRenamedOfflineAsync(string remotePath, string newDisplayName);
        Task<bool> MarkAsDeletedOfflineAsync(string remotePath);
        /// <summary>
        /// Three overloads check for local content: by remote path, by address document model or by
        /// offline item model.
        /// </summary>
        Task<bool> HasLocalFileAsync(string remotePath);
        Task<bool> HasLocalFileAsync(AddressDocumentModel model);
        Task<bool> HasLocalFileAsync(OfflineDocumentItemModel model);
        Task<Stream> ReadLocalFileAsync(OfflineDocumentItemModel model);
        Task<AddressDocumentModel> GetAddressDocumentModelAsync(OfflineDocumentItemModel model);
        Task<OfflineDocumentItemModel> GetOfflineDocumentAsync(string remotePath);
        Task<bool> MarkLocalFileRenamedAsync(string remotePath, string renamed);
        Task UpdateOfflineProviderDocumentsAsync(string remotePath, IList<OfflineDocumentProviderItemModel> documents);

        /// <summary>
        /// Returns, as a string, the local path that belongs to a given remote path.
        /// </summary>
        Task<string> GetLocalPathAsync(string remotePath);
    }
}
