/*
 * Loads the contents of remote document folders from the backend or its response cache, merges
 * them with locally recorded offline changes into view models, downloads file contents into local
 * storage, and sends creates, updates, deletes and renames to the server. When there is no
 * connection or the server rejects a change, the change is recorded in local storage instead, and
 * ApplyOfflineModificationAsync later replays one such record. Most public methods run on the
 * thread pool and turn exceptions into an error response. A cancellation counts as cancelled only
 * when the caller's own token was cancelled. Two pieces of state are shared across calls: a global
 * semaphore that limits how many downloads run at once, and a per-path semaphore that keeps file
 * reads and writes for the same document apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.API;
using ValriVio.Core.ViewModels.Addresses.Documents;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Preserve with AllMembers asks the Xamarin linker to keep every member of this class. The
    /// class is resolved through dependency injection rather than referenced directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AddressDocumentsService : IAddressDocumentsService
    {
        /// <summary>
        /// Executes the query, stream and post requests against the backend. Every server operation
        /// in this class goes through it.
        /// </summary>
        private readonly ISeldenorBackendService _seldenorBackendService;
        /// <summary>
        /// Wraps the folder-listing request so a response can be served from the cache. The cache
        /// entry is keyed by an operation name plus the path.
        /// </summary>
        private readonly IApiCacheService _apiCacheService;
        /// <summary>
        /// Owns the local copies of documents and their offline status records, such as created,
        /// modified, deleted or renamed.
        /// </summary>
        private readonly IDocumentStorageService _storageService;
        private readonly IDocumentHashService _hashService;
        private readonly IJsonConverterService _jsonConverterService;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IDocumentsQueryFactory _queryFactory;
        private readonly ISeldenorWebApiClientIdProvider _clientIdProvider;
        private readonly ISeldenorBackendConfigurationProvider _configurationProvider;
        private readonly LocalizedResources _resources;
        private readonly IConnectivity _connectivity;
        private readonly ILogger<AddressDocumentsService> _logger;
        /// <summary>
        /// Global cap of two concurrent network downloads across all paths. DownloadDocumentAsync
        /// takes it only after the per-path lock and the local-copy check, so requests answered
        /// from disk never wait for it.
        /// </summary>
        private SemaphoreSlim DownloaderSemaphore { get; } = new SemaphoreSlim(2);
        /// <summary>
        /// Keys are interned strings, and the runtime's intern pool keeps those alive. An entry
        /// therefore stays for as long as the pool holds its string, so each path keeps reusing the
        /// same semaphore.
        /// </summary>
        private ConditionalWeakTable<string, SemaphoreSlim> DocumentSemaphores { get; } = new ConditionalWeakTable<string, SemaphoreSlim>();
            

        /// <summary>
        /// Stores the injected services. Only localeAdapter is transformed: it is wrapped in
        /// LocalizedResources, which supplies the user-facing error texts looked up by key in the
        /// delete, rename and offline-sync paths.
        /// </summary>
        public AddressDocumentsService(ISeldenorBackendService seldenorBackendService, IApiCacheService apiCacheService, 
            IDocumentStorageService storageService, IDocumentHashService hashService, IJsonConverterService jsonConverterService,
            IDocumentsQueryFactory queryFactory, ISeldenorWebApiClientIdProvider clientIdProvider, ISeldenorBackendConfigurationProvider configurationProvider,
            ILocaleAdapter localeAdapter, IConnectivity connectivity, IMvxViewModelLoader viewModelLoader, ILogger<AddressDocumentsService> logger)
        {
            _seldenorBackendService = seldenorBackendService;
            _apiCacheService = apiCacheService;
            _storageService = storageService;
            _hashService = hashService;
            _jsonConverterService = jsonConverterService;
            _queryFactory = queryFactory;
            _clientIdProvider = clientIdProvider;
            _configurationProvider = configurationProvider;
            _resources = new LocalizedResources(localeAdapter);
            _connectivity = connectivity;
            _viewModelLoader = viewModelLoader;
            _logger = logger;
        }

        /// <summary>
        /// Fetches one folder listing, preferring a fresh backend answer and falling back to the
        /// cache when the cache service decides so. The listing is turned into view models, and
        /// only a freshly fetched result is written back as the stored offline directory tree.
        /// </summary>
        public Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> GetAddressDocumentsAsync(string remoteDirectoryPath, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    // Set only inside the factory delegate, and only after the backend call
                    // returns. It stays false whenever the cache answered, which keeps cached data
                    // from rewriting the stored tree.
                    var apiInvoked = false;
                    // The cache key, "GetAddressDocuments" plus the double-backslash form of the
                    // path, must match the key read by GetAddressDocumentsFromCacheAsync so both
                    // methods share entries.
                    var apiResponse = await _apiCacheService.GetFromApiOrCacheAsync(
                        "GetAddressDocuments",
                        remoteDirectoryPath.GetDoubleBackslashString(),
                        async () =>
                        {
                            var rvalue = await _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(
                                _queryFactory.GetFileListQuery(remoteDirectoryPath.GetDoubleBackslashString()),
                                "AddressDocumentsService.GetAddressDocumentsAsync",
                                cancellationToken);
                            apiInvoked = true;
                            return rvalue;
                        });
                    // Runs for both cached and fresh responses. This step is also where
                    // offline-created documents and offline deletions are merged in.
                    var processedDocuments = await ProcessDocumentEntriesAsync(remoteDirectoryPath, apiResponse, cancellationToken);
                    // A failed or empty processing result skips the tree update. Note that
                    // StoreOfflineDirectoryTreeAsync writes nothing for an empty list as well.
                    if (apiInvoked && processedDocuments.HasData)
                    {
                        await StoreOfflineDirectoryTreeAsync(remoteDirectoryPath, processedDocuments.Data);
                    }
                    return processedDocuments;
                }
                catch (Exception ex)
                {
                    // Only the caller's token counts. A task cancellation caused by something
                    // else, for example a timeout inside the backend service, falls through and is
                    // reported as an error with its message.
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        // Cancellation yields neither data nor error text, so callers can tell it
                        // apart from a failure.
                        return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(data: null);
                    }
                    _logger.LogError(ex, "Cannot get documents");
                    return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(ex.Message);
                }
            });
        }
        
        /// <summary>
        /// Reads the listing only from the cache, with no backend call and no tree update. A cache
        /// miss returns null data and no error.
        /// </summary>
        public Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> GetAddressDocumentsFromCacheAsync(string remoteDirectoryPath, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var rawResponse = await _apiCacheService.GetFromCacheAsync<SeldenorWebApiResponseModel>(
                        "GetAddressDocuments",
                        remoteDirectoryPath.GetDoubleBackslashString());
                    if (rawResponse == null)
                    {
                        return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(data: null);
                    }
                    return await ProcessDocumentEntriesAsync(remoteDirectoryPath, rawResponse, cancellationToken);
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(data: null);
                    }
                    _logger.LogError(ex, "Cannot get documents");
                    return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(ex.Message);
                }
            });
        }

        /// <summary>
        /// Converts a raw backend response into view models. Server entries come first, filtered
        /// and mapped against local offline state. After them come the documents created offline
        /// under the same path.
        /// </summary>
        private async Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> ProcessDocumentEntriesAsync(string remoteDirectoryPath, 
            SeldenorWebApiResponseModel apiResponse, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // When the request failed, apiResponse.Result holds the error text, which is handed on
            // as the response error.
            if (!apiResponse.IsSuccess) 
            {
                return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(apiResponse.Result);
            }
            // StrData is the JSON of the folder itself; its Items list holds the child files and
            // folders.
            var dirDataModel = _jsonConverterService.Deserialize<AddressDocumentModel>(apiResponse.StrData);
            // A missing body or a missing item list is treated as an empty folder. In that case
            // the offline-created documents for this path are not appended either.
            if (dirDataModel == null || dirDataModel.Items == null) 
            {
                return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(Array.Empty<AddressDocumentViewModel>());
            }
            cancellationToken.ThrowIfCancellationRequested();

            // The server count is only a capacity hint. Filtering can shrink the final list, and
            // the offline-created items can grow it.
            IList<AddressDocumentViewModel> rvalue = new List<AddressDocumentViewModel>(dirDataModel.Items.Count);
            foreach (var item in dirDataModel.Items)
            {
                // Entries rejected here never reach ProcessDocumentEntryAsync, so they produce
                // neither a view model nor an offline lookup.
                if (!IsValidDocumentEntry(item)) continue;
                // A null result means the file is marked deleted offline, and it is hidden from
                // the listing.
                var viewModel = await ProcessDocumentEntryAsync(item);
                if (viewModel != null) 
                {
                    rvalue.Add(viewModel);
                }
            }
            
            cancellationToken.ThrowIfCancellationRequested();
            // These records are not checked by IsValidDocumentEntry; each one goes straight to
            // ProcessDocumentEntryAsync.
            var offlineItems = await _storageService.GetDocumentsCreatedOfflineAsync(remoteDirectoryPath);
            foreach (var modelItem in offlineItems)
            {
                var viewModel = await ProcessDocumentEntryAsync(modelItem);
                if (viewModel != null) 
                {
                    rvalue.Add(viewModel);
                }
            }

            return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(rvalue);
        }

        /// <summary>
        /// An entry with a non-null Items list is validated as a directory; one with a null list is
        /// validated as a file. Null entries and entries whose Access equals 1 are rejected before
        /// that check.
        /// </summary>
        private bool IsValidDocumentEntry(AddressDocumentModel model)
        {
            if (model == null) return false;
            if (model.Access == 1) return false;
            return model.Items == null ? model.IsValidFile() : model.IsValidDirectory();
        }
        
        /// <summary>
        /// Picks the view-model input for one entry. Directories are used as they are. Files are
        /// matched by path against the offline records: with no record the file is online only;
        /// with a Deleted record it is hidden (null); with any other status the server model is
        /// combined with the local record.
        /// </summary>
        private async Task<AddressDocumentViewModel> ProcessDocumentEntryAsync(AddressDocumentModel model)
        {
            AddressDocumentViewModel.InData data;
            
            if (model.Items != null)
            {
                data = AddressDocumentViewModel.InData.Directory(model);
            }
            else
            {
                var localItem = await _storageService.GetOfflineDocumentAsync(model.Path);
                if (localItem == null)
                {
                    data = AddressDocumentViewModel.InData.OnlineFile(model);
                }
                else if (localItem.Status == OfflineDocumentItemStatus.Deleted)
                {
                    data = null;
                }
                else
                {
                    data = AddressDocumentViewModel.InData.OfflineModifiedFile(model, localItem);
                }
            }
                    
            // Callers skip null, so a file deleted offline disappears from the list while the
            // server still has it.
            if (data == null) return null;
    
            // Each entry gets its own view model built through the MvvmCross loader, with data as
            // the init parameter. No saved state or navigation arguments are passed.
            return (AddressDocumentViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDocumentViewModel>(), data, null, null);
        }

        /// <summary>
        /// Flattens the merged listing into provider records under remoteDocumentPath and stores
        /// them. Because the list already contains offline-created documents, those are stored
        /// alongside the server entries.
        /// </summary>
        private async Task StoreOfflineDirectoryTreeAsync(string remoteDirectoryPath, IList<AddressDocumentViewModel> documentsData)
        {
            var documentsTree = new List<OfflineDocumentProviderItemModel>();
            foreach (var documentsDataItem in documentsData)
            {
                documentsTree.Add(new OfflineDocumentProviderItemModel
                {
                    ParentPath = remoteDirectoryPath,
                    IsDirectory = documentsDataItem.IsDirectory,
                    DisplayName = documentsDataItem.Name,
                    RemotePath = documentsDataItem.Model.Path,
                    Size = documentsDataItem.Model.Size
                });
            }
            // An empty listing leaves whatever was stored earlier for this path untouched.
            if (documentsTree.Count > 0)
            {
                await _storageService.UpdateOfflineProviderDocumentsAsync(remoteDirectoryPath, documentsTree);
            }
        }
        
        /// <summary>
        /// Returns a local file path for a remote document. It reuses an existing local copy when
        /// FindExistingLocalFileAsync accepts it, and otherwise downloads the content under the
        /// global download limit.
        /// </summary>
        public Task<ApiClientResponse<string, string>> DownloadDocumentAsync(string remoteDocumentPath, string remoteDocumentHash, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    _logger.LogInformation("Downloading '{0}', hash is '{1}'", remoteDocumentPath, remoteDocumentHash);
                    // Each remote path gets its own single-slot semaphore, so two downloads or
                    // hash checks of the same file never touch its local copy at once. The table
                    // compares keys by reference, so the path is interned first and equal text
                    // always maps to the same semaphore.
                    var semaphore = DocumentSemaphores.GetValue(string.Intern(remoteDocumentPath), _ => new SemaphoreSlim(1));
                    // The wait takes no token, so waiting for another operation on the same path
                    // cannot be cancelled. The token only reaches the network request.
                    await semaphore.WaitAsync();
                    try
                    {
                        // Runs inside the per-path lock, so no concurrent download for this path
                        // can replace the file during the hash check.
                        var existingLocalFilePath = await FindExistingLocalFileAsync(remoteDocumentPath, remoteDocumentHash);
                        if (existingLocalFilePath != null)
                        {
                            return new ApiClientResponse<string, string>(data: existingLocalFilePath);
                        }
                        
                        await DownloaderSemaphore.WaitAsync();
                        try
                        {
                            // The content comes back as base64 in a JSON response and is written
                            // to storage before the path is returned.
                            return await PerformDownloadViaJsonAsync(remoteDocumentPath, cancellationToken);
                        }
                        finally
                        {
                            // Released in finally so that a failed or cancelled download does not
                            // permanently use up one of the two slots.
                            DownloaderSemaphore.Release();
                        }
                    }
                    finally
                    {
                        // Released even on exceptions; otherwise every later call for this path
                        // would wait forever.
                        semaphore.Release();
                    }
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        return new ApiClientResponse<string, string>(data: null);
                    }
                    _logger.LogError(ex, "Cannot get the document path");
                    return new ApiClientResponse<string, string>(error: ex.Message);
                }
            });
        }

        /// <summary>
        /// Decides whether the local copy can be used. A copy that exists and is modified locally
        /// is always returned without a hash check, so local edits are not overwritten by a
        /// download. An unmodified copy is returned when its hash matches or the device is offline.
        /// In every other case it returns null, which triggers a download.
        /// </summary>
        private async Task<string> FindExistingLocalFileAsync(string remoteDocumentPath, string remoteDocumentHash)
        {
            var hasLocalFile = await _storageService.HasLocalFileAsync(remoteDocumentPath);
            var isModifiedLocally = await _storageService.IsModifiedAsync(remoteDocumentPath);
            if (hasLocalFile && isModifiedLocally)
            {
                _logger.LogDebug("Requested remote file '{0}' but it already exists and has been modified locally", remoteDocumentPath);
                return await _storageService.GetLocalPathAsync(remoteDocumentPath);
            }
            if (hasLocalFile)
            {
                var localFilePath = await _storageService.GetLocalPathAsync(remoteDocumentPath);
                // Offline, a stale copy is still returned. For example, a local hash "A" against a
                // remote hash "B" with no connection yields the local path and no download.
                if (CheckDocumentHash(localFilePath, remoteDocumentHash) || 
                    !_connectivity.IsConnected())
                {
                    return localFilePath;
                }
            }
            else if (isModifiedLocally)
            {
                // A file flagged as modified locally but missing on disk is logged. Returning null
                // then lets the server version be downloaded in its place.
                _logger.LogError("Requested an offline document file but it's missing in the cache: {0}", remoteDocumentPath);
            }
            return null;    
        }

        /// <summary>
        /// Streams the download instead of deserializing it: the response stream and the storage
        /// stream go to ParseDocumentBase64Json, which writes the decoded content. Both streams are
        /// disposed before the local path is read.
        /// </summary>
        private async Task<ApiClientResponse<string, string>> PerformDownloadViaStreamAsync(string remoteDocumentPath, CancellationToken cancellationToken)
        {
            var query = _queryFactory.GetFileDownloadQuery(remoteDocumentPath.GetDoubleBackslashString());
            using (var jsonStream = await _seldenorBackendService.ExecuteStreamQueryAsync(query,
                "AddressDocumentsService.GetAddressDocumentsAsync",
                cancellationToken))
            {
                using (var saveStream = await _storageService.OpenDocumentAsync(remoteDocumentPath))
                {
                    AddressDocumentsStreamExtensions.ParseDocumentBase64Json(jsonStream, saveStream, cancellationToken);
                }
            }
            return new ApiClientResponse<string, string>(data: await _storageService.GetLocalPathAsync(remoteDocumentPath));
        }
        
        /// <summary>
        /// Downloads the whole response as one JSON model, then has storage write its Base64Data
        /// for the path and returns the resulting local path.
        /// </summary>
        private async Task<ApiClientResponse<string, string>> PerformDownloadViaJsonAsync(string remoteDocumentPath, CancellationToken cancellationToken)
        {
            var query = _queryFactory.GetFileDownloadQuery(remoteDocumentPath.GetDoubleBackslashString());
            var apiResponse = await _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(query,
                "AddressDocumentsService.GetAddressDocumentsAsync",
                cancellationToken);
            // Checked after the request, so a response that arrives after cancellation is
            // discarded and nothing is written.
            cancellationToken.ThrowIfCancellationRequested();

            if (apiResponse.IsSuccess == false) 
            {
                return new ApiClientResponse<string, string>(error: apiResponse.Result);
            }

            var resultModel = _jsonConverterService.Deserialize<AddressDocumentDownloadModel>(apiResponse.StrData);
            cancellationToken.ThrowIfCancellationRequested();

            // An empty or unreadable body returns null data without an error, and local storage is
            // left unchanged.
            if (resultModel == null) 
            {
                return new ApiClientResponse<string, string>(data: null);
            }

            // The write must finish before GetLocalPathAsync so that the returned path points at
            // the new content.
            await _storageService.WriteDocumentContentAsync(remoteDocumentPath, resultModel.Base64Data);
            return new ApiClientResponse<string, string>(data: await _storageService.GetLocalPathAsync(remoteDocumentPath));
        }

        /// <summary>
        /// Reports a local copy only when it exists and its hash matches; it never downloads. It
        /// takes the same per-path lock as DownloadDocumentAsync so it never hashes a file while a
        /// download writes it. Unlike FindExistingLocalFileAsync, it ignores local modifications
        /// and connectivity.
        /// </summary>
        public Task<ApiClientResponse<string, string>> GetDownloadedDocumentAsync(string remoteDocumentPath, string remoteDocumentHash, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var semaphore = DocumentSemaphores.GetValue(string.Intern(remoteDocumentPath), _ => new SemaphoreSlim(1));
                    await semaphore.WaitAsync();
                    try
                    {
                        var hasLocalFile = await _storageService.HasLocalFileAsync(remoteDocumentPath);
                        if (!hasLocalFile)
                        {
                            return new ApiClientResponse<string, string>(data: null);    
                        }
                        var localFile = await _storageService.GetLocalPathAsync(remoteDocumentPath);
                        // A mismatching hash gives null data with no error, the same result as
                        // having no file at all.
                        return new ApiClientResponse<string, string>(data: CheckDocumentHash(localFile, remoteDocumentHash) ? localFile : null);   
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        return new ApiClientResponse<string, string>(data: null);
                    }
                    _logger.LogError(ex, "Cannot check if the document exists");
                    return new ApiClientResponse<string, string>(error: ex.Message);
                }
            });
        }

        /// <summary>
        /// Compares the computed local hash with the remote one as an exact, case-sensitive string
        /// comparison. An empty remote hash accepts any file. A null path or an empty computed hash
        /// rejects it. For example, "ab12" against "AB12" returns false.
        /// </summary>
        private bool CheckDocumentHash(string localFile, string remoteDocumentHash)
        {
            if (string.IsNullOrEmpty(remoteDocumentHash))
            {
                return true;
            }
            var localHash = localFile != null ? _hashService.GetFileHash(localFile) : null;
            if (string.IsNullOrEmpty(localHash))
            {
                _logger.LogDebug("Cannot calculate hash code for '{0}'", localFile);
                return false;
            }
            if (localHash == remoteDocumentHash) 
            {
                _logger.LogDebug("A file already exist at '{0}' and hash codes are equal", localFile);
                return true;
            }
            _logger.LogDebug("A file already exist at '{0}' but hash codes are different", localFile);
            return false;
        }

        /// <summary>
        /// Clears the local downloads cache. Any exception is logged and swallowed, so the returned
        /// task completes without error.
        /// </summary>
        public Task CleanDownloadsCacheAsync()
        {
            return Task.Run(async () =>
            {
                try
                {
                    await _storageService.CleanDownloadsCacheAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Cannot clean up the local documents cache");
                }
            });
        }
        
        /// <summary>
        /// Builds a view model for a new directory in memory only. Nothing is sent to the server or
        /// stored, and the work runs synchronously inside a completed task. The empty, non-null
        /// Items list is what makes the view model treat the entry as a directory.
        /// </summary>
        public Task<ApiClientResponse<AddressDocumentViewModel, string>> CreateNewDirectoryAsync(string remoteParentDirectoryPath, string newDisplayName, CancellationToken cancellationToken = default)
        {
            try
            {
                return Task.FromResult(new ApiClientResponse<AddressDocumentViewModel, string>(
                    (AddressDocumentViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDocumentViewModel>(),
                    AddressDocumentViewModel.InData.Directory(new AddressDocumentModel
                    {
                        DisplayName = newDisplayName,
                        Path = SeldenorPath.GetRemotePath(remoteParentDirectoryPath, newDisplayName),
                        Size = 0,
                        ChangeDateTime = DateTime.Now,
                        Hash = null,
                        Access = AccessType.Modify,
                        Items = new List<AddressDocumentModel>(0)
                    }), null, null)));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cannot create new directory");
                return Task.FromResult(new ApiClientResponse<AddressDocumentViewModel, string>(ex.Message));
            }
        }
        
        /// <summary>
        /// Creates a document at parent plus name. Offline, or after a failed upload, the document
        /// is saved as created-offline, and the response carries both the offline view model and
        /// the upload error. A cancelled upload returns neither data nor error and saves nothing.
        /// </summary>
        public Task<ApiClientResponse<AddressDocumentViewModel, string>> CreateNewDocumentAsync(
            string remoteParentDirectoryPath, string newDisplayName, ILocalDocumentModel documentModel, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                var remotePath = SeldenorPath.GetRemotePath(remoteParentDirectoryPath, newDisplayName);
                // Creates the offline record, then reads it back by the saved path so the view
                // model combines the stored model with its offline status. Any failure yields null
                // rather than an exception.
                async Task<AddressDocumentViewModel> SaveOfflineAsync()
                {
                    try
                    {
                        var saved = await _storageService.CreateOfflineDocumentAsync(remotePath, documentModel, cancellationToken);
                        if (saved == null) return null;
                        var offlineItem = await _storageService.GetOfflineDocumentAsync(saved.Path);
                        return (AddressDocumentViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDocumentViewModel>(), 
                            AddressDocumentViewModel.InData.OfflineModifiedFile(saved, offlineItem), null, null);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Cannot mark the local file as to-be-uploaded");
                        return null;
                    }
                }
                
                if (!_connectivity.IsConnected()) 
                {
                    // Offline there is no error text, so a failed offline save shows up only as
                    // null data.
                    return new ApiClientResponse<AddressDocumentViewModel, string>(await SaveOfflineAsync(), null);
                }
                
                // On success UploadNewFileAsync also stores the content locally, so the later
                // offline fallback is only reached when the server rejected the upload.
                var uploadResult = await UploadNewFileAsync(remotePath, documentModel, cancellationToken);
                if (uploadResult.HasData)
                {
                    return new ApiClientResponse<AddressDocumentViewModel, string>(uploadResult.Data, null);
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    return new ApiClientResponse<AddressDocumentViewModel, string>(null, null);
                }
                // The offline save runs after the server failure, and the upload error is still
                // passed back so the caller can report why the save was only local.
                return new ApiClientResponse<AddressDocumentViewModel, string>(await SaveOfflineAsync(), uploadResult.Error);
            });
        }
        
        /// <summary>
        /// Uploads the content already stored locally for the path. Offline, or after a failed
        /// upload, the document is only marked as modified for later sync. The result distinguishes
        /// Success, StoredOffline, Cancelled and Failed.
        /// </summary>
        public Task<ApiClientResponse<SaveDocumentResult, string>> UpdateExistingDocument(string remoteDocumentPath, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                if (!_connectivity.IsConnected())
                {
                    var success = await MarkDocumentAsModifiedOfflineAsync(remoteDocumentPath, cancellationToken);
                    return new ApiClientResponse<SaveDocumentResult, string>(success);
                }
                else 
                {
                    // The path is opened with File.OpenRead inside UpdateFileAsync, so a missing
                    // file ends up as an upload error and the document is then marked modified
                    // offline.
                    var filePath = await _storageService.GetLocalPathAsync(remoteDocumentPath);
                    var updateResult = await UpdateFileAsync(remoteDocumentPath, filePath, cancellationToken);
                    // Data is true only when the server accepted the upload.
                    if (updateResult.Data)
                    {
                        return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Success);
                    }
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Cancelled);
                    }
                    var success = await MarkDocumentAsModifiedOfflineAsync(remoteDocumentPath, cancellationToken);
                    return new ApiClientResponse<SaveDocumentResult, string>(success, updateResult.Error);
                }
            });
        }
        
        /// <summary>
        /// Writes the new content into local storage first, then follows the same
        /// upload-or-mark-offline steps as the single-argument overload. Because the write comes
        /// first, the edit survives even when nothing reaches the server.
        /// </summary>
        public Task<ApiClientResponse<SaveDocumentResult, string>> UpdateExistingDocument(string remoteDocumentPath, ILocalDocumentModel documentModel, 
            CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                async Task<SaveDocumentResult> MarkAsEdited()
                {
                    try
                    {
                        // Any non-null result from the write counts as a stored edit, which
                        // becomes StoredOffline.
                        return (await _storageService.WriteDocumentContentAsync(remoteDocumentPath, documentModel, cancellationToken) != null) 
                            ? SaveDocumentResult.StoredOffline : SaveDocumentResult.Failed;
                    }
                    catch (Exception ex)
                    {
                        if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                        {
                            _logger.LogDebug(ex, "Request has been cancelled");
                            return SaveDocumentResult.Cancelled;
                        }
                        _logger.LogError(ex, "Cannot write the new file content into the cache storage");
                        return SaveDocumentResult.Failed;
                    }
                }
                var editResult = await MarkAsEdited();
                // If the local write failed or was cancelled, nothing is uploaded or marked, and
                // that status is returned as it is.
                if (editResult == SaveDocumentResult.Failed || editResult == SaveDocumentResult.Cancelled)
                {
                    return new ApiClientResponse<SaveDocumentResult, string>(editResult);
                }
                // Offline, the document is flagged as modified, and the local write is what the
                // later sync will upload.
                if (!_connectivity.IsConnected()) 
                {
                    var offlineResult = await MarkDocumentAsModifiedOfflineAsync(remoteDocumentPath, cancellationToken);
                    return new ApiClientResponse<SaveDocumentResult, string>(offlineResult);
                }
                // Reads back the storage path of the content that was just written, so the upload
                // sends the new version.
                var modifiedFilePath = await _storageService.GetLocalPathAsync(remoteDocumentPath);
                var updateResult = await UpdateFileAsync(remoteDocumentPath, modifiedFilePath, cancellationToken);
                if (updateResult.Data)
                {
                    return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Success);
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Cancelled);
                }
                var success = await MarkDocumentAsModifiedOfflineAsync(remoteDocumentPath, cancellationToken);
                return new ApiClientResponse<SaveDocumentResult, string>(success, updateResult.Error);
            });
        }
        
        /// <summary>
        /// Flags the document as modified so a later offline sync uploads it. The storage result
        /// maps to StoredOffline or Failed. Cancellation is checked first and maps to Cancelled
        /// rather than Failed.
        /// </summary>
        private async Task<SaveDocumentResult> MarkDocumentAsModifiedOfflineAsync(string remoteDocumentPath, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return (await _storageService.MarkAsModifiedOfflineAsync(remoteDocumentPath)
                        ? SaveDocumentResult.StoredOffline : SaveDocumentResult.Failed);
            }
            catch (Exception ex)
            {
                if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                {
                    _logger.LogDebug(ex, "Request has been cancelled");
                    return SaveDocumentResult.Cancelled;
                }
                _logger.LogError(ex, "Cannot mark the local file as to-be-uploaded");
                return SaveDocumentResult.Failed;
            }
        }
        
        /// <summary>
        /// Uploads a brand-new document from its own stream. Only after the server accepts it is
        /// the content written into local storage, and the returned model becomes an online-file
        /// view model. A rejected upload therefore leaves no local copy from this method.
        /// </summary>
        private async Task<ApiClientResponse<AddressDocumentViewModel, string>> UploadNewFileAsync(string remotePath, ILocalDocumentModel documentModel, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogDebug("New file requested: {0}", remotePath);
                using (var stream = await documentModel.OpenAsync())
                {
                    var apiResponse = await UploadContentToServerAsync(stream, remotePath, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!apiResponse.IsSuccess)
                    {
                        return new ApiClientResponse<AddressDocumentViewModel, string>(apiResponse.Result);
                    }
                    var uploadModel = await _storageService.WriteDocumentContentAsync(remotePath, documentModel, cancellationToken);
                    
                    return new ApiClientResponse<AddressDocumentViewModel, string>((AddressDocumentViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDocumentViewModel>(),
                        AddressDocumentViewModel.InData.OnlineFile(uploadModel), null, null));    
                }
            }
            catch (Exception ex)
            {
                if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                {
                    _logger.LogDebug(ex, "Request has been cancelled");
                    // The explicit cast selects the data constructor, so cancellation produces
                    // null data and no error.
                    return new ApiClientResponse<AddressDocumentViewModel, string>((AddressDocumentViewModel)null);
                }
                _logger.LogError(ex, "Cannot upload new document");
                return new ApiClientResponse<AddressDocumentViewModel, string>(ex.Message);
            }
        }
        
        /// <summary>
        /// Uploads an existing local file over its remote path. Data is true only on server
        /// success. A cancellation returns false without error text, and every other failure
        /// returns the exception or server message as the error.
        /// </summary>
        private async Task<ApiClientResponse<bool, string>> UpdateFileAsync(string remoteDocumentPath, string filePath, CancellationToken cancellationToken)
        {
            try
            {
                using (var sourceStream = File.OpenRead(filePath))
                {
                    var apiResponse = await UploadContentToServerAsync(sourceStream, remoteDocumentPath, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!apiResponse.IsSuccess)
                    {
                        return new ApiClientResponse<bool, string>(apiResponse.Result);
                    }
                    return new ApiClientResponse<bool, string>(true);
                }
            }
            catch (Exception ex)
            {
                if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                {
                    _logger.LogDebug(ex, "Request has been cancelled");
                    return new ApiClientResponse<bool, string>(false);
                }
                _logger.LogError(ex, "Cannot update the document content");
                return new ApiClientResponse<bool, string>(ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole stream into memory, base64-encodes it, and nests it as a JSON string
        /// inside a second JSON post model. For example, 3,000,000 bytes become 4,000,000 base64
        /// characters, so the whole payload is held in memory several times during one upload.
        /// </summary>
        private async Task<SeldenorWebApiResponseModel> UploadContentToServerAsync(
            Stream stream, 
            string path,
            CancellationToken cancellationToken)
        {
            using (var ms = new MemoryStream())
            {
                // The copy takes no token, so cancellation is only noticed once the full content
                // has been read.
                await stream.CopyToAsync(ms);
                cancellationToken.ThrowIfCancellationRequested();
                var content = ms.ToArray();
                // Looked up on every upload, so each post carries whatever client id the provider
                // returns at that moment.
                var clientId = await _clientIdProvider.GetClientIdAsync();
                var postContent = new StringContent(JsonConvert.SerializeObject(
                    new SeldenorWebApiPostModel
                {
                    AppName = _configurationProvider.AppName, 
                    ClientId = clientId, 
                    Language = _configurationProvider.LanguageInt, 
                    PostGuid = Guid.NewGuid(),
                    IgnoreShareHands = true, 
                    Compressed = false, 
                    FunctionName = "DOCS_FILE_UPLOAD",
                    InputData = JsonConvert.SerializeObject(new AddressDocumentUploadModel
                    { 
                        Path = path, 
                        Data = Convert.ToBase64String(content) ,
                    }), 
                    ByInputData = null, 
                    WaitMinutes = 0, 
                    KeepProcessAlive = true, 
                }), Encoding.UTF8, "application/json");
                var apiResponse = await _seldenorBackendService.ExecutePostQueryAsync<SeldenorWebApiResponseModel>(
                    _queryFactory.GetFileUploadQuery(),
                    postContent, 
                    "AddressDocumentsService.UploadFileContentAsync", 
                    cancellationToken);
                return apiResponse;   
            }
            
        }

        /// <summary>
        /// Deletes a document, taking its offline state into account. An item already marked
        /// deleted is reported as StoredOffline without any work. An item created offline never
        /// reached the server, so marking it deleted completes the deletion. Otherwise the server
        /// delete is tried, and offline or on failure the deletion is recorded for later sync.
        /// </summary>
        public Task<ApiClientResponse<SaveDocumentResult, string>> DeleteDocumentAsync(string remoteDocumentPath, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                async Task<bool> MarkAsDeleted()
                {
                    return await _storageService.MarkAsDeletedOfflineAsync(remoteDocumentPath);
                }

                try
                {
                    var existingOfflineItem = await _storageService.GetOfflineDocumentAsync(remoteDocumentPath);
                    if (existingOfflineItem != null)
                    {
                        // A repeated delete of the same pending item returns StoredOffline again
                        // and does not call the server.
                        if (existingOfflineItem.Status == OfflineDocumentItemStatus.Deleted)
                        {
                            return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.StoredOffline);
                        }
                        if (existingOfflineItem.Status == OfflineDocumentItemStatus.Created)
                        {
                            // Success rather than StoredOffline, because nothing needs to be
                            // synced for an item the server never had.
                            return (await MarkAsDeleted())
                                ? new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Success)
                                : new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Failed,
                                    _resources["AddressesDocumentsPageErrorDeletionDatabaseFailure"]);
                        }
                    }
                    if (!_connectivity.IsConnected())
                    {
                        return (await MarkAsDeleted())
                            ? new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.StoredOffline)
                            : new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Failed,
                                _resources["AddressesDocumentsPageErrorDeletionDatabaseFailure"]);
                    }
                    var result = await DeleteOnServerAsync(remoteDocumentPath, cancellationToken);
                    if (!result.IsSuccess)
                    {
                        // The server error is kept alongside StoredOffline, so the caller learns
                        // why the delete is pending.
                        return (await MarkAsDeleted())
                            ? new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.StoredOffline, result.Result)
                            : new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Failed,
                                _resources["AddressesDocumentsPageErrorDeletionDatabaseFailure"]);
                    }
                    // Local content is removed only after the server confirmed the delete; every
                    // fallback path only marks it.
                    await _storageService.DeleteDocumentContentAsync(remoteDocumentPath);
                    return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Success);
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Cancelled);
                    }
                    _logger.LogError(ex, "Cannot delete the document");
                    return new ApiClientResponse<SaveDocumentResult, string>(SaveDocumentResult.Failed, ex.Message);
                }
            });
        }
        
        /// <summary>
        /// Returns the backend task directly, so any exception surfaces at the caller's await and
        /// is handled by that caller's try block.
        /// </summary>
        private Task<SeldenorWebApiResponseModel> DeleteOnServerAsync(string path, CancellationToken cancellationToken)
        {
            return _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(
                _queryFactory.GetFileDeleteQuery(path.GetDoubleBackslashString()),
                "AddressDocumentsService.GetAddressDocumentsAsync",
                cancellationToken);
        }
        
        /// <summary>
        /// Renames a document to the given text. The new path is computed from the old one.
        /// Offline, or when the server refuses, the rename is recorded locally and the original
        /// path is returned, because the server still knows the document under that path. On
        /// success the local record is updated and the new path is returned.
        /// </summary>
        public Task<ApiClientResponse<RenameDocumentResult, string>> RenameDocumentAsync(string remoteDocumentPath, string text,
            CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                async Task<bool> MarkAsEdited()
                {
                    return await _storageService.MarkAsRenamedOfflineAsync(remoteDocumentPath, text);
                }

                try
                {
                    var newRemotePath = SeldenorPath.GetRemotePathRenamed(remoteDocumentPath, text);

                    if (!_connectivity.IsConnected())
                    {
                        return (await MarkAsEdited())
                            ? new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(SaveDocumentResult
                                .StoredOffline, remoteDocumentPath))
                            : new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(
                                SaveDocumentResult.Failed, null), _resources["AddressesDocumentsPageErrorRenamingDatabaseFailure"]);
                    }

                    // The server call comes before any local change, so a refused rename never
                    // leaves a local record claiming the new name was applied.
                    var apiResponse = await RenameOnServerAsync(remoteDocumentPath, newRemotePath, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!apiResponse.IsSuccess)
                    {
                        return (await MarkAsEdited())
                            ? new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(SaveDocumentResult
                                .StoredOffline, remoteDocumentPath), apiResponse.Result)
                            : new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(
                                SaveDocumentResult.Failed, null), _resources["AddressesDocumentsPageErrorRenamingDatabaseFailure"]);
                    }

                    // Only after the server accepted the rename is the local file record moved to
                    // the new name.
                    await _storageService.MarkLocalFileRenamedAsync(remoteDocumentPath, text);
                    return new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(SaveDocumentResult.Success, newRemotePath));
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        return new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(SaveDocumentResult.Cancelled, null));
                    }
                    _logger.LogError(ex, "Cannot rename the document");
                    return new ApiClientResponse<RenameDocumentResult, string>(new RenameDocumentResult(SaveDocumentResult.Failed, null), ex.Message);
                }
            });
        }
        
        /// <summary>
        /// Both the old and the new path are converted to the double-backslash form expected in the
        /// query.
        /// </summary>
        private Task<SeldenorWebApiResponseModel> RenameOnServerAsync(string path, string newPath, CancellationToken cancellationToken)
        {
            return _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(
                _queryFactory.GetFileRenameQuery(path.GetDoubleBackslashString(), newPath.GetDoubleBackslashString()),
                "AddressDocumentsService.GetAddressDocumentsAsync",
                cancellationToken);
        }

        /// <summary>
        /// Replays one offline record against the server according to its status, then marks it
        /// uploaded locally. Offline it returns the no-network error at once without touching the
        /// record. The record is marked uploaded only after the server accepted the change.
        /// </summary>
        public Task<ApiClientResponse<bool, string>> ApplyOfflineModificationAsync(OfflineDocumentItemModel model, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                if(!_connectivity.IsConnected())
                {
                    return new ApiClientResponse<bool, string>(_resources["SeldenorBackendServiceErrorNoNetwork"]);
                }
                async Task<SeldenorWebApiResponseModel> TrySubmitFileContentAsync()
                {
                    // For a Modified record the content goes straight to the renamed path when a
                    // rename is pending; no separate rename request is sent.
                    var remotePath = model.IsRenamed() ? model.GetRemotePathRenamed() : model.RemotePath;
                    
                    using (var fileStream = await _storageService.ReadLocalFileAsync(model))
                    {
                        return await UploadContentToServerAsync(fileStream, remotePath, cancellationToken);
                    }
                }
                // For a Created record the content is uploaded under the original path first, and
                // only after that succeeds is a pending rename sent. A failed upload returns its
                // error and skips the rename.
                async Task<SeldenorWebApiResponseModel> TrySubmitFileContentWithRenameAsync()
                {
                    SeldenorWebApiResponseModel result;
                    using (var fileStream = await _storageService.ReadLocalFileAsync(model))
                    {
                        result = await UploadContentToServerAsync(fileStream, model.RemotePath, cancellationToken);
                    }
                    if (result.IsSuccess && model.IsRenamed())
                    {
                        result = await RenameOnServerAsync(model.RemotePath, model.GetRemotePathRenamed(), cancellationToken);
                    }
                    return result;
                }
                async Task<SeldenorWebApiResponseModel> DeleteAsync()
                {
                    return await DeleteOnServerAsync(model.RemotePath, cancellationToken);
                }
                // An Unmodified record can only carry a pending rename, so only the rename request
                // is sent.
                async Task<SeldenorWebApiResponseModel> RenameAsync()
                {
                    var path = model.RemotePath;
                    var newPath = model.GetRemotePathRenamed();
                    return await RenameOnServerAsync(path, newPath, cancellationToken);
                }

                try
                {
                    SeldenorWebApiResponseModel apiResponse;
                    switch (model.Status)
                    {
                        case OfflineDocumentItemStatus.Deleted:
                            apiResponse = await DeleteAsync();
                            break;
                        case OfflineDocumentItemStatus.Created:
                            apiResponse = await TrySubmitFileContentWithRenameAsync();
                            break;
                        case OfflineDocumentItemStatus.Modified:
                            apiResponse = await TrySubmitFileContentAsync();
                            break;
                        case OfflineDocumentItemStatus.Unmodified:
                            apiResponse = await RenameAsync();
                            break;
                        default: 
                            // The exception is caught below and returned as an error response, so
                            // an unknown status never escapes the task.
                            throw new ArgumentException($"{model.Status} status is not supported.");
                    }
                    
                    if (apiResponse.IsSuccess)
                    {
                        // If the server applied the change but the local record cannot be marked,
                        // the database error is returned even though the server is already up to
                        // date.
                        return (await _storageService.MarkAsUploadedOfflineAsync(model))
                            ? new ApiClientResponse<bool, string>(true)
                            : new ApiClientResponse<bool, string>(_resources["AddressesDocumentsPageErrorUploadingDatabaseFailure"]);
                    }
                    // The record is not marked, so a later sync will try the same change again.
                    return new ApiClientResponse<bool, string>(apiResponse.Result);
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogDebug(ex, "Request has been cancelled");
                        return new ApiClientResponse<bool, string>(false);
                    }
                    _logger.LogError(ex, "Cannot upload new document");
                    return new ApiClientResponse<bool, string>(ex.Message);
                }
                
            });
        }
    }
}
