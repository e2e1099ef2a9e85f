/*
 * Keeps a local offline cache of contacts, projects and their document trees in step with the
 * server API, and pushes locally modified offline documents back to it. Every sync and upload
 * entry point hands its work to RunInApiCacheSyncThreadAsync. That helper runs the work on the
 * thread pool behind a single-slot semaphore and raises start and finish events around it, so
 * those operations run one at a time. Which models are cached is recorded as ApiCacheSettingModel
 * rows, keyed by the database user, domain, model type and model id; the Models region inserts,
 * queries and deletes these rows. Results come back as ApiClientResponse values that carry the
 * first error met, while cancellation surfaces as an exception from the token checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross;

using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.Services.Storage;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Documents;
using ValriVio.Core.ViewModels.Addresses.Projects;

namespace ValriVio.Core.Services.Addresses.Cache
{
    /// <summary>
    /// Each public sync and export method queues behind the same semaphore, while the count, status
    /// and enable methods below run straight on the thread pool and do not wait for a running sync.
    /// </summary>
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ApiCacheSyncService : IApiCacheSyncService
    {
        #region Private members

        private readonly IAddressesService _addressesService;

        private readonly IProjectsService _projectsService;

        private readonly IAddressDocumentsService _documentsService;

        private readonly IDocumentStorageService _storageService;

        private readonly ISettingsAdapter _settingsAdapter;

        private readonly LocalizedResources _resources;

        /// <summary>
        /// Created with an initial count of one, so one wrapped operation holds it while any other
        /// call waits in WaitAsync. It is not reentrant: wrapped work that called another public
        /// sync or upload method would wait on itself forever.
        /// </summary>
        private readonly SemaphoreSlim _syncSemaphore;

        private readonly ISQLiteDatabase _database;

        #endregion

        #region Constructor

        public ApiCacheSyncService(
            IAddressesService addressesService,
            IProjectsService projectsService,
            IAddressDocumentsService addressDocumentsService,
            IDocumentStorageService storageService,
            ISettingsAdapter settingsAdapter,
            ILocaleAdapter localeAdapter,
            ISQLiteDatabase database)
        {
            _addressesService = addressesService;
            _projectsService = projectsService;
            _documentsService = addressDocumentsService;
            _storageService = storageService;
            _settingsAdapter = settingsAdapter;
            _database = database;
            // Supplies the localized message used when an upload fails without carrying an error
            // text.
            _resources = new LocalizedResources(localeAdapter);
            _syncSemaphore = new SemaphoreSlim(1);
        }

        #endregion

        #region Helpers

        public event EventHandler<EventArgs> SyncStarted;

        public event EventHandler<EventArgs> SyncFinished;

        public event EventHandler<ApiSyncProgressEventArgs> SyncProgressMade;

        private void RaiseSyncStarted()
        {
            SyncStarted?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseSyncFinished()
        {
            SyncFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reports how many cached models are done out of the total, for example 2 of 5 after the
        /// second matched model.
        /// </summary>
        private void RaiseSyncProgressMade(int made, int total)
        {
            SyncProgressMade?.Invoke(this, new ApiSyncProgressEventArgs(made, total));
        }

        /// <summary>
        /// Runs the delegate on the thread pool after taking the semaphore, raising SyncStarted
        /// before and SyncFinished after it. All three events are therefore raised from a pool
        /// thread, so handlers that touch the UI must marshal back themselves.
        /// </summary>
        private Task<T> RunInApiCacheSyncThreadAsync<T>(Func<Task<T>> task)
        {
            return Task.Run(async () =>
            {
                try
                {
                    // Waiting happens inside Task.Run, so the caller gets its task back at once
                    // even while another sync still holds the semaphore.
                    await _syncSemaphore.WaitAsync();
                    RaiseSyncStarted();
                    return await task();
                }
                finally
                {
                    // The finally block raises the finish event and frees the slot even when the
                    // work throws, for example the OperationCanceledException from a cancelled
                    // token.
                    RaiseSyncFinished();
                    _syncSemaphore.Release();
                }
            });
        }

        #endregion

        #region IApiCacheSyncService

        #region Cache

        /// <summary>
        /// Refreshes every cached contact and project, syncs their document trees, then uploads all
        /// offline edits. A failed contact or project list aborts at once, while failures on single
        /// models are collected and the remaining models are still processed.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> RunFullSyncAsync(CancellationToken token = default)
        {
            // Calls the private upload helper directly instead of the public export method,
            // because this runs while the semaphore is already held and the public method would
            // wait on it forever.
            async Task<ApiClientResponse<bool, string>> UploadAllModifiedDocumentsAsync()
            {
                IList<OfflineDocumentItemModel> documents = await _storageService.GetOfflineDocumentsAsync();
                return await UploadModifiedCachedDocumentsAsync(documents, token);
            }

            return RunInApiCacheSyncThreadAsync(async () =>
            {
                // Captured before any network call, then stored as the last sync time only on the
                // path where cache settings exist.
                DateTime now = DateTime.UtcNow;
                ApiClientResponse<IList<AddressItemViewModel>, string> contactsResponse = await _addressesService.GetAllContactsAsync(token);
                IList<AddressItemViewModel> contacts;

                token.ThrowIfCancellationRequested();

                // Without the full contact list no setting can be matched, so the whole sync stops
                // here before any download.
                if (contactsResponse.HasError)
                {
                    return new ApiClientResponse<bool, string>(contactsResponse.Error);
                }

                contacts = contactsResponse.Data;

                ApiClientResponse<IList<ProjectItemViewModel>, string> projectsResponse = await _projectsService.GetAllProjectsAsync(token);
                IList<ProjectItemViewModel> projects;

                token.ThrowIfCancellationRequested();

                if (projectsResponse.HasError)
                {
                    return new ApiClientResponse<bool, string>(projectsResponse.Error);
                }

                projects = projectsResponse.Data;

                // Reads the non-removed settings for the current database user and domain; the
                // string argument is the label passed along with the query.
                List<ApiCacheSettingModel> settings = await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    string userId = _database.DatabaseUserId;
                    string domain = _database.DatabaseDomain;

                    return sqlite
                        .Table<ApiCacheSettingModel>()
                        .Where(next => (
                            next.SeldenorUserId == userId &&
                            next.SeldenorDomain == domain &&
                            !next.IsRemoved))
                        .ToListAsync();
                }, "RunFullSyncAsync");

                token.ThrowIfCancellationRequested();

                // With no cached models only the upload pass runs: no progress events are raised
                // and LastCacheSyncUtc is left unchanged.
                if (!settings.Any())
                {
                    return await UploadAllModifiedDocumentsAsync();
                }
                else
                {
                    // Holds only the first error met; later errors are dropped. If contact A's
                    // details fail and then project B's upload fails, the result carries A's
                    // error, yet all models are still processed.
                    ApiClientResponse<bool, string> lastFailure = null;

                    int done = 0;
                    // The total is the number of settings, but done only grows for models found in
                    // the fetched lists. With three settings and one model no longer returned by
                    // the server, the last report is 2 of 3.
                    RaiseSyncProgressMade(done, settings.Count);

                    foreach (AddressItemViewModel address in contacts)
                    {
                        // A contact counts as cached when some setting has the same model type and
                        // id; this scans the settings list once per contact.
                        if (settings.Any((next) =>
                            next.ModelType == address.Model.GetModelTypeForCache() &&
                            next.ModelId == address.Model.GetModelIdForCache()))
                        {
                            // No token is passed here, so cancellation is only noticed after the
                            // call returns. The returned details are not used; only an error is
                            // recorded.
                            ApiClientResponse<AddressDetailsContainer, string> response = await _addressesService.GetDetailsAsync(address.Model);

                            token.ThrowIfCancellationRequested();

                            if (response.HasError && lastFailure == null)
                            {
                                lastFailure = new ApiClientResponse<bool, string>(response.Error);
                            }

                            // Only QAddressDbfModel contacts have a document tree to sync; other
                            // contacts count as done once their details are fetched.
                            if (address.Model is QAddressDbfModel dbfModel)
                            {
                                ApiClientResponse<bool, string> successful = await RunDocumentSynchronizationAsync(dbfModel, token);

                                token.ThrowIfCancellationRequested();

                                if (successful.HasError && lastFailure == null)
                                {
                                    lastFailure = new ApiClientResponse<bool, string>(successful.Error);
                                }
                            }

                            done += 1;
                            RaiseSyncProgressMade(done, settings.Count);
                        }
                    }

                    foreach (ProjectItemViewModel projectItem in projects)
                    {
                        if (settings.Any((next) =>
                            next.ModelType == projectItem.Model.GetModelTypeForCache() &&
                            next.ModelId == projectItem.Model.GetModelIdForCache()))
                        {
                            ApiClientResponse<ProjectDetailsContainer, string> response = await _projectsService.GetDetailsAsync(projectItem.Model);

                            token.ThrowIfCancellationRequested();

                            if (response.HasError && lastFailure == null)
                            {
                                lastFailure = new ApiClientResponse<bool, string>(response.Error);
                            }

                            // Documents are synced even if the project details failed just before.
                            ApiClientResponse<bool, string> successful = await RunDocumentSynchronizationAsync(projectItem.Model, token);

                            token.ThrowIfCancellationRequested();

                            if (successful.HasError && lastFailure == null)
                            {
                                lastFailure = new ApiClientResponse<bool, string>(successful.Error);
                            }

                            done += 1;
                            RaiseSyncProgressMade(done, settings.Count);
                        }
                    }

                    // The closing pass reads every offline document from storage, across all
                    // containers, and tries to upload each one.
                    ApiClientResponse<bool, string> uploadResponse = await UploadAllModifiedDocumentsAsync();
                    if (uploadResponse.HasError && lastFailure == null)
                    {
                        lastFailure = new ApiClientResponse<bool, string>(uploadResponse.Error);
                    }

                    // Stamped even when lastFailure is set, so a partly failed sync still updates
                    // the last sync time.
                    _settingsAdapter.LastCacheSyncUtc = now;

                    return lastFailure ?? new ApiClientResponse<bool, string>(true);
                }
            });
        }

        /// <summary>
        /// Syncs one contact. Unlike the full sync, it stops at the first error, and then the final
        /// 1 of 1 progress event is not raised.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> RunFullSyncAsync(IAddressItemModel model, CancellationToken token = default)
        {
            return RunInApiCacheSyncThreadAsync(async () =>
            {
                RaiseSyncProgressMade(0, 1);

                token.ThrowIfCancellationRequested();

                ApiClientResponse<AddressDetailsContainer, string> response = await _addressesService.GetDetailsAsync(model);

                token.ThrowIfCancellationRequested();

                if (response.HasError)
                {
                    return new ApiClientResponse<bool, string>(response.Error);
                }

                if (model is QAddressDbfModel dbfModel)
                {
                    ApiClientResponse<bool, string> cacheResponse = await RunDocumentSynchronizationAsync(dbfModel, token);

                    token.ThrowIfCancellationRequested();

                    if (cacheResponse.HasError)
                    {
                        return new ApiClientResponse<bool, string>(cacheResponse.Error);
                    }
                }

                RaiseSyncProgressMade(1, 1);
                return new ApiClientResponse<bool, string>(true);
            });
        }

        /// <summary>
        /// Project version of the single-model sync: details first, then the document tree and
        /// uploads, stopping at the first error.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> RunFullSyncAsync(ProjectModel model, CancellationToken token = default)
        {
            return RunInApiCacheSyncThreadAsync(async () =>
            {
                RaiseSyncProgressMade(0, 1);

                token.ThrowIfCancellationRequested();

                ApiClientResponse<ProjectDetailsContainer, string> response = await _projectsService.GetDetailsAsync(model);
                
                token.ThrowIfCancellationRequested();

                if (response.HasError)
                {
                    return new ApiClientResponse<bool, string>(response.Error);
                }

                ApiClientResponse<bool, string> cacheResponse = await RunDocumentSynchronizationAsync(model, token);

                token.ThrowIfCancellationRequested();

                if (cacheResponse.HasError)
                {
                    return new ApiClientResponse<bool, string>(cacheResponse.Error);
                }

                RaiseSyncProgressMade(1, 1);
                return new ApiClientResponse<bool, string>(true);
            });
        }

        #endregion

        #region Export

        /// <summary>
        /// Uploads offline edits from every container without downloading anything first.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> UploadModifiedOfflinedDocumentsAsync(CancellationToken token = default)
        {
            return RunInApiCacheSyncThreadAsync(async () =>
            {
                IList<OfflineDocumentItemModel> documents = await _storageService.GetOfflineDocumentsAsync();
                return await UploadModifiedCachedDocumentsAsync(documents, token);
            });
        }

        /// <summary>
        /// Contacts that are not QAddressDbfModel have no documents, so they report success without
        /// touching storage.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> UploadModifiedOfflineDocumentsAsync(IAddressItemModel model, CancellationToken token = default)
        {
            return RunInApiCacheSyncThreadAsync(async () =>
            {
                if (!(model is QAddressDbfModel contactModel))
                {
                    return new ApiClientResponse<bool, string>(true);
                }

                DocumentsContainer container = contactModel.CreateDocumentsContainer();
                IList<OfflineDocumentItemModel> documents = await _storageService.GetOfflineDocumentsAsync(container);

                return await UploadModifiedCachedDocumentsAsync(documents, token);
            });
        }

        /// <summary>
        /// Restricts the upload to the documents stored for this project's container.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> UploadModifiedOfflineDocumentsAsync(ProjectModel model, CancellationToken token = default)
        {
            return RunInApiCacheSyncThreadAsync(async () =>
            {
                DocumentsContainer container = model.CreateDocumentsContainer();
                IList<OfflineDocumentItemModel> documents = await _storageService.GetOfflineDocumentsAsync(container);

                return await UploadModifiedCachedDocumentsAsync(documents, token);
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The offline document list is read before the tree is downloaded, so the uploads work on
        /// the edits as they stood before the refresh. If the tree sync fails, those edits are not
        /// uploaded and the tree error is returned.
        /// </summary>
        private async Task<ApiClientResponse<bool, string>> RunDocumentSynchronizationAsync(DocumentsContainer container, CancellationToken token = default)
        {
            IList<OfflineDocumentItemModel> documents = await _storageService.GetOfflineDocumentsAsync(container);
            ApiClientResponse<bool, string> treeResponse = await SyncDocumentsTreeAsync(container, null, token);

            if (!treeResponse.IsOk)
            {
                return treeResponse;
            }

            return await UploadModifiedCachedDocumentsAsync(documents, token);
        }

        /// <summary>
        /// Non-QAddressDbfModel contacts have no document container, so they yield an already
        /// completed success.
        /// </summary>
        private Task<ApiClientResponse<bool, string>> RunDocumentSynchronizationAsync(IAddressItemModel model, CancellationToken token = default)
        {
            if (!(model is QAddressDbfModel contactModel))
            {
                return Task.FromResult(new ApiClientResponse<bool, string>(true));
            }

            return RunDocumentSynchronizationAsync(contactModel.CreateDocumentsContainer(), token);
        }

        private Task<ApiClientResponse<bool, string>> RunDocumentSynchronizationAsync(ProjectModel model, CancellationToken token = default)
        {
            return RunDocumentSynchronizationAsync(model.CreateDocumentsContainer(), token);
        }

        /// <summary>
        /// Applies each offline modification in turn and keeps going after failures. A response
        /// with an error contributes its message; a failed response without one contributes the
        /// localized unknown-failure text; only the first of either is kept. An empty list returns
        /// success.
        /// </summary>
        private async Task<ApiClientResponse<bool, string>> UploadModifiedCachedDocumentsAsync(IList<OfflineDocumentItemModel> documents, CancellationToken token = default)
        {
            ApiClientResponse<bool, string> rvalue = null;

            foreach (OfflineDocumentItemModel document in documents)
            {
                // Checked before each document, so a cancellation stops the loop between uploads
                // instead of during one.
                token.ThrowIfCancellationRequested();

                ApiClientResponse<bool, string> response = await _documentsService.ApplyOfflineModificationAsync(document, token);
                if (!response.IsOk)
                {
                    if (response.HasError)
                    {
                        if (rvalue == null)
                        {
                            rvalue = new ApiClientResponse<bool, string>(response.Error);
                        }
                    }
                    else if (rvalue == null)
                    {
                        rvalue = new ApiClientResponse<bool, string>(_resources["OfflineCacheSyncPageErrorUnknownFailure"]);
                    }
                }
            }

            token.ThrowIfCancellationRequested();
            return rvalue ?? new ApiClientResponse<bool, string>(true);
        }

        /// <summary>
        /// Walks the container's document tree depth first. Files are downloaded and directories
        /// are entered by recursion, with parents holding the directory path from the root; null
        /// means the root level. With root directory D holding file f, the first call sees D and
        /// recurses with parents [D]; that call lists D's children and downloads f. The first
        /// failed download or listing ends the whole walk.
        /// </summary>
        private async Task<ApiClientResponse<bool, string>> SyncDocumentsTreeAsync(
            DocumentsContainer container,
            IList<AddressDocumentViewModel> parents = null,
            CancellationToken token = default)
        {
            ApiClientResponse<IList<AddressDocumentViewModel>, string> documentsResponse = await _documentsService.GetAddressDocumentsAsync(container, parents);

            token.ThrowIfCancellationRequested();

            if (documentsResponse.HasError)
            {
                return new ApiClientResponse<bool, string>(documentsResponse.Error);
            }

            foreach (AddressDocumentViewModel item in documentsResponse.Data)
            {
                if (!item.IsDirectory)
                {
                    ApiClientResponse<string, string> response = await _documentsService.DownloadDocumentAsync(item.Model, token);

                    token.ThrowIfCancellationRequested();

                    // A successful download moves on to the next item; the first download error is
                    // returned at once, so the remaining siblings are skipped.
                    if (!response.HasError)
                    {
                        continue;
                    }

                    return new ApiClientResponse<bool, string>(response.Error);
                }

                // Append followed by ToList builds a new path list, so sibling directories each
                // extend the unchanged path of their parent.
                ApiClientResponse<bool, string> innerResponse = await SyncDocumentsTreeAsync(
                    container,
                    parents == null ? (IList<AddressDocumentViewModel>)new[] { item } : parents.Append(item).ToList(),
                    token);

                token.ThrowIfCancellationRequested();

                if (innerResponse.HasError)
                {
                    return new ApiClientResponse<bool, string>(innerResponse.Error);
                }
            }

            return new ApiClientResponse<bool, string>(true);
        }

        #endregion

        #region Database

        /// <summary>
        /// Counts every setting row for the current user and domain. Unlike the full sync, it does
        /// not filter out rows flagged IsRemoved.
        /// </summary>
        public Task<int> GetOfflineRecordsCountAsync()
        {
            return Task.Run(() =>
            {
                return _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    string userId = _database.DatabaseUserId;
                    string domain = _database.DatabaseDomain;

                    return sqlite
                        .Table<ApiCacheSettingModel>()
                        .Where((next) => (next.SeldenorUserId == userId && next.SeldenorDomain == domain))
                        .CountAsync();
                }, "GetOfflineRecordsCountAsync");
            });
        }

        /// <summary>
        /// Passes the count straight through from the storage service, only moving the call onto
        /// the thread pool.
        /// </summary>
        public Task<int> GetOfflineDocumentsCountAsync()
        {
            return Task.Run(() => _storageService.GetOfflineDocumentsCountAsync());
        }

        #endregion

        #region Models

        /// <summary>
        /// Delegates to the shared lookup with the contact's cache type and id.
        /// </summary>
        public Task<bool> IsOfflineEnabledAsync(IAddressItemModel model)
        {
            return Task.Run(() =>
            {
                return InternalIsOfflineEnabledAsync(model.GetModelTypeForCache(), model.GetModelIdForCache());
            });
        }

        /// <summary>
        /// Delegates to the shared lookup with the project's cache type and id.
        /// </summary>
        public Task<bool> IsOfflineEnabledAsync(ProjectModel model)
        {
            return Task.Run(() =>
            {
                return InternalIsOfflineEnabledAsync(model.GetModelTypeForCache(), model.GetModelIdForCache());
            });
        }

        /// <summary>
        /// True when any row matches user, domain, type and id. IsRemoved is not checked, so a row
        /// flagged removed still reports as enabled.
        /// </summary>
        private async Task<bool> InternalIsOfflineEnabledAsync(string modelType, string modelId)
        {
            string userId = _database.DatabaseUserId;
            string domain = _database.DatabaseDomain;

            ApiCacheSettingModel @object = await _database.RunInSQLiteContextAsync((sqlite) =>
            {
                return sqlite
                    .Table<ApiCacheSettingModel>()
                    .Where((next) => (
                        next.SeldenorUserId == userId &&
                        next.SeldenorDomain == domain &&
                        next.ModelType == modelType &&
                        next.ModelId == modelId))
                    .FirstOrDefaultAsync();
            }, "InternalIsOfflineEnabledAsync");

            return @object != null;
        }

        /// <summary>
        /// Passes the contact's cache type, id, name and documents path to the shared setter.
        /// </summary>
        public Task SetOfflineEnabledAsync(IAddressItemModel model, bool enabled)
        {
            return Task.Run(() =>
            {
                return InternalSetOfflineEnabledAsync(
                    model.GetModelTypeForCache(),
                    model.GetModelIdForCache(),
                    model.GetModelNameForCache(),
                    model.GetModelDocumentsPathForCache(),
                    enabled);
            });
        }

        /// <summary>
        /// Passes the project's cache type, id, name and documents path to the shared setter.
        /// </summary>
        public Task SetOfflineEnabledAsync(ProjectModel model, bool enabled)
        {
            return Task.Run(() =>
            {
                return InternalSetOfflineEnabledAsync(
                    model.GetModelTypeForCache(),
                    model.GetModelIdForCache(),
                    model.GetModelNameForCache(),
                    model.GetModelDocumentsPathForCache(),
                    enabled);
            });
        }

        /// <summary>
        /// Enabling inserts a row only when no row with the same user, domain, type and id exists,
        /// so enabling twice leaves a single row, and an existing IsRemoved row also blocks the
        /// insert. Disabling deletes every matching row, whatever its IsRemoved flag.
        /// </summary>
        private async Task InternalSetOfflineEnabledAsync(string type, string id, string name, string documentsPath, bool enabled)
        {
            string userId = _database.DatabaseUserId;
            string domain = _database.DatabaseDomain;

            if (enabled)
            {
                List<ApiCacheSettingModel> models = await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite
                        .Table<ApiCacheSettingModel>()
                        .Where(next => (
                            next.SeldenorUserId == userId &&
                            next.SeldenorDomain == domain &&
                            next.ModelType == type &&
                            next.ModelId == id))
                        .ToListAsync();
                }, "InternalSetOfflineEnabledAsync");

                if ((models == null) || (!models.Any()))
                {
                    ApiCacheSettingModel toBeInserted = new ApiCacheSettingModel
                    {
                        SeldenorUserId = userId,
                        SeldenorDomain = domain,
                        ModelType = type,
                        ModelId = id,
                        ModelDocumentsPath = documentsPath,
                        ModelName = name,
                        IsRemoved = false
                    };

                    await _database.RunInSQLiteContextAsync((sqlite) =>
                    {
                        return sqlite.InsertAsync(toBeInserted);
                    }, "InternalSetOfflineEnabledAsync");
                }
            }
            else
            {
                // Deletes the rows rather than setting IsRemoved, so a disabled model no longer
                // counts in GetOfflineRecordsCountAsync.
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.Table<ApiCacheSettingModel>()
                        .DeleteAsync(next => (
                            next.SeldenorUserId == userId &&
                            next.SeldenorDomain == domain &&
                            next.ModelType == type &&
                            next.ModelId == id));
                }, "InternalSetOfflineEnabledAsync");
            }
        }

        #endregion

        #endregion
    }
}
