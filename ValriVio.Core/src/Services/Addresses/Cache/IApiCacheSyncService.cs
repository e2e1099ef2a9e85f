/*
 * Runs offline synchronization for everything, for one address or for one project. It also uploads
 * modified offline documents, counts offline records and documents, and switches offline mode per
 * address or project. Progress is raised through SyncStarted, SyncProgressMade and SyncFinished.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Projects;
using MvvmCross;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses.Cache
{
    [Preserve(AllMembers = true)]
    public interface IApiCacheSyncService
    {
        event EventHandler<EventArgs> SyncStarted;

        event EventHandler<EventArgs> SyncFinished;

        event EventHandler<ApiSyncProgressEventArgs> SyncProgressMade;

        /// <summary>
        /// Every sync and upload returns an ApiClientResponse of bool and string, and takes an
        /// optional CancellationToken.
        /// </summary>
        Task<ApiClientResponse<bool, string>> RunFullSyncAsync(CancellationToken token = default);

        Task<ApiClientResponse<bool, string>> RunFullSyncAsync(IAddressItemModel model, CancellationToken token = default);

        Task<ApiClientResponse<bool, string>> RunFullSyncAsync(ProjectModel model, CancellationToken token = default);

        /// <summary>
        /// This name is spelled Offlined, unlike the per-item methods, so it is not an overload of
        /// them.
        /// </summary>
        Task<ApiClientResponse<bool, string>> UploadModifiedOfflinedDocumentsAsync(CancellationToken token = default);

        Task<ApiClientResponse<bool, string>> UploadModifiedOfflineDocumentsAsync(IAddressItemModel model, CancellationToken token = default);

        Task<ApiClientResponse<bool, string>> UploadModifiedOfflineDocumentsAsync(ProjectModel model, CancellationToken token = default);

        Task<int> GetOfflineRecordsCountAsync();

        Task<int> GetOfflineDocumentsCountAsync();

        Task<bool> IsOfflineEnabledAsync(IAddressItemModel model);

        Task<bool> IsOfflineEnabledAsync(ProjectModel model);

        Task SetOfflineEnabledAsync(IAddressItemModel model, bool enabled);

        Task SetOfflineEnabledAsync(ProjectModel model, bool enabled);
    }
}
