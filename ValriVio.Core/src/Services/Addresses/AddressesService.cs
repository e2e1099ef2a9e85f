/*
 * Loads the address book (three kinds of address records fetched together in one multi-query) and,
 * for one selected record, its detail sections, turning backend responses into view models wrapped
 * in ApiClientResponse values that carry either data or an error text. Every backend call goes
 * through the cache service, which is handed a key, an optional parameter string and a delegate
 * that runs the query on the backend service. The list path is GetAllContactsAsync or
 * GetAllContactsFromCacheAsync into ProcessAllContactsAsync, which also reads the offline markers
 * from SQLite; after a successful online load those markers are refreshed. The details path builds
 * up to six sub-queries from the record's concrete type, sends them as one multi-query, then hands
 * each sub-response to a matching Get*FromQuery parser. Failures are caught per section where
 * possible, so one broken section does not hide the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.Repositories.Projects;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.Services.API;
using ValriVio.Core.Services.Storage;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;

namespace ValriVio.Core.Services.Addresses
{
    /// <summary>
    /// Registered against IAddressesService; it keeps no mutable state of its own beyond the
    /// injected collaborators, so its methods can run in parallel on thread-pool threads.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AddressesService : IAddressesService
    {
        /// <summary>
        /// Runs the actual queries; it is only ever called from the delegates handed to the cache
        /// service.
        /// </summary>
        private readonly ISeldenorBackendService _seldenorBackendService;
        /// <summary>
        /// Every backend fetch is routed through this service under a string key plus an optional
        /// parameter string, such as "GetAllContacts", "GetAddressDetails" or "GetAddressPicture".
        /// </summary>
        private readonly IApiCacheService _apiCacheService;
        /// <summary>
        /// Serializes the per-address cache parameter and deserializes downloaded picture
        /// documents.
        /// </summary>
        private readonly IJsonConverterService _jsonConverterService;
        /// <summary>
        /// Indexed by resource key to supply fallback labels when the backend field schema gives no
        /// title.
        /// </summary>
        private readonly LocalizedResources _resources;
        /// <summary>
        /// Creates the detail, person, main-contact and project row view models together with their
        /// init data.
        /// </summary>
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly ILocaleAdapter _localeAdapter;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        /// <summary>
        /// Supplies the list, detail, picture, note, person and project sub-queries; their UniqueId
        /// values are what the responses are matched by.
        /// </summary>
        private readonly IAddressesQueryFactory _addressesQueryFactory;
        private readonly IProjectsQueryFactory _projectsQueryFactory;
        private readonly IDocumentsQueryFactory _documentsQueryFactory;
        /// <summary>
        /// Holds the ApiCacheSettingModel rows that mark addresses as kept offline, scoped by the
        /// database user id and domain.
        /// </summary>
        private readonly ISQLiteDatabase _sqliteDatabase;
        /// <summary>
        /// Project list shared with the project features; GetProjectsFromQueryAsync fills it on
        /// demand when it is empty.
        /// </summary>
        private readonly IProjectsRepository _projectsRepository;
        private readonly ILogger<AddressesService> _logger;

        public AddressesService(
            ISeldenorBackendService seldenorBackendService,
            IApiCacheService apiCacheService,
            IJsonConverterService jsonConverterService,
            IDeviceInfoAdapter deviceInfoAdapter,
            IAddressesQueryFactory addressesQueryFactory,
            IProjectsQueryFactory projectsQueryFactory,
            IDocumentsQueryFactory documentsQueryFactory,
            IMvxViewModelLoader viewModelLoader,
            ILocaleAdapter localeAdapter,
            ISQLiteDatabase sqliteDatabase,
            IProjectsRepository projectsRepository,
            ILogger<AddressesService> logger)
        {
            _seldenorBackendService = seldenorBackendService;
            _apiCacheService = apiCacheService;
            _jsonConverterService = jsonConverterService;
            _addressesQueryFactory = addressesQueryFactory;
            _projectsQueryFactory = projectsQueryFactory;
            _documentsQueryFactory = documentsQueryFactory;
            _viewModelLoader = viewModelLoader;
            _logger = logger;
            // The same locale adapter is also kept in a field for the list item view models, while
            // the resources wrapper serves label lookups.
            _resources = new LocalizedResources(localeAdapter);
            _localeAdapter = localeAdapter;
            _deviceInfoAdapter = deviceInfoAdapter;
            _sqliteDatabase = sqliteDatabase;
            _projectsRepository = projectsRepository;
        }

        /// <summary>
        /// Fetches all contacts via the cache service and, on success, updates the stored offline
        /// markers with the fresh data before returning the list.
        /// </summary>
        public Task<ApiClientResponse<IList<AddressItemViewModel>, string>> GetAllContactsAsync(CancellationToken cancellationToken = default)
        {
            // The whole load runs on a thread-pool thread; every exception inside is turned into
            // an error response, so callers get a result rather than a faulted task.
            return Task.Run
            (
                async () =>
                {
                    try
                    {
                        // Three list queries, one per address source; their UniqueIds are later
                        // used to pick each sub-response back out of the combined reply.
                        var q1 = _addressesQueryFactory.GetQAddressDbfQuery();
                        var q2 = _addressesQueryFactory.GetQAddressAqbezQuery();
                        var q3 = _addressesQueryFactory.GetDomPersDbQuery();
                        // AddTask is chained, so all three sources travel in a single request and
                        // come back in one multi-response.
                        var query = new SeldenorDatabaseMultiQuery().AddTask(q1).AddTask(q2).AddTask(q3);
                        // The key has no parameter (null), so one cached entry covers the whole
                        // contact list; the delegate only builds the backend call, it is run by
                        // the cache service.
                        var apiResponse = await _apiCacheService.GetFromApiOrCacheAsync<SeldenorBackendMultiDatabaseQueryResponseModel>
                        (
                            "GetAllContacts",
                            null,
                            () => { return _seldenorBackendService.ExecuteQueryAsync<SeldenorBackendMultiDatabaseQueryResponseModel>(query, $"{nameof(AddressesService)}.{nameof(GetAllContactsAsync)}", cancellationToken); }
                        );

                        // Passing the same q1, q2 and q3 instances guarantees their UniqueIds
                        // match the sub-responses of the request just sent.
                        var rvalue = await ProcessAllContactsAsync(
                            apiResponse,
                            q1,
                            q2,
                            q3,
                            cancellationToken
                        );

                        // Offline markers are only touched when processing succeeded, so an error
                        // or partial response never overwrites stored marker data.
                        if (rvalue.IsOk)
                        {
                            await UpdateOfflineApiCacheSettingModelsAsync(rvalue.Data);
                        }

                        return rvalue;
                    }
                    catch (Exception e)
                    {
                        // Covers failures in the cache service, in processing (for example a
                        // missing sub-response making First throw) and in the SQLite update alike.
                        _logger.LogError(e, "Cannot get contacts");
                        return new ApiClientResponse<IList<AddressItemViewModel>, string>(e.Message);
                    }
                }
            );
        }

        /// <summary>
        /// Builds the contact list only from what the cache service holds under "GetAllContacts",
        /// without supplying any backend delegate.
        /// </summary>
        public Task<ApiClientResponse<IList<AddressItemViewModel>, string>> GetAllContactsFromCacheAsync(CancellationToken cancellationToken = default)
        {
            return Task.Run
            (
                async () =>
                {
                    try
                    {
                        // Same key and null parameter as the online path, so it reads back the
                        // entry that GetAllContactsAsync stores.
                        var apiResponse = await _apiCacheService.GetFromCacheAsync<SeldenorBackendMultiDatabaseQueryResponseModel>("GetAllContacts", null);
                        // New query objects are created only for their UniqueIds; the lookup in
                        // ProcessAllContactsAsync succeeds only if the factory yields the same ids
                        // as those in the cached reply, otherwise First throws and the catch below
                        // returns the message.
                        return await ProcessAllContactsAsync(
                            apiResponse,
                            _addressesQueryFactory.GetQAddressDbfQuery(),
                            _addressesQueryFactory.GetQAddressAqbezQuery(),
                            _addressesQueryFactory.GetDomPersDbQuery(),
                            cancellationToken
                        );
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Cannot get contacts");
                        return new ApiClientResponse<IList<AddressItemViewModel>, string>(e.Message);
                    }
                }
            );
        }

        /// <summary>
        /// Validates the combined reply, merges the active records of all three sources, sorts them
        /// and wraps each in an AddressItemViewModel flagged with whether it is stored offline.
        /// Errors are checked in order: cancellation, whole reply, then each source; the first
        /// failing one decides the error text.
        /// </summary>
        private async Task<ApiClientResponse<IList<AddressItemViewModel>, string>> ProcessAllContactsAsync(
            SeldenorBackendMultiDatabaseQueryResponseModel apiResponse,
            SeldenorDatabaseMultiItemQuery addressDbfQuery,
            SeldenorDatabaseMultiItemQuery addressAqbezQuery,
            SeldenorDatabaseMultiItemQuery persDbfQuery,
            CancellationToken cancellationToken)
        {
            // A cancelled call yields a response with null data rather than an error text.
            if (cancellationToken.IsCancellationRequested)
            {
                // The cast is needed because a bare null would match both the data and the error
                // constructor overloads; the cast selects the data overload.
                return new ApiClientResponse<IList<AddressItemViewModel>, string>((IList<AddressItemViewModel>)null);
            }

            if (apiResponse.HasError)
            {
                return new ApiClientResponse<IList<AddressItemViewModel>, string>(apiResponse.Error.Text);
            }

            // First throws if no sub-response carries this id; that exception reaches the caller's
            // catch block.
            var addressDbfResponse = apiResponse.Responses
                .First(next => next.Id == addressDbfQuery.UniqueId)
                .As<SeldenorBackendGenericResponseModel<QAddressDbfModel>>();

            if (addressDbfResponse.HasError)
            {
                return new ApiClientResponse<IList<AddressItemViewModel>, string>(addressDbfResponse.Error.Text);
            }

            var addressAqbezResponse = apiResponse.Responses
                .First(next => next.Id == addressAqbezQuery.UniqueId)
                .As<SeldenorBackendGenericResponseModel<QAddressAqbezModel>>();

            if (addressAqbezResponse.HasError)
            {
                return new ApiClientResponse<IList<AddressItemViewModel>, string>(addressAqbezResponse.Error.Text);
            }

            var domPersDbfResponse = apiResponse.Responses
                .First(next => next.Id == persDbfQuery.UniqueId)
                .As<SeldenorBackendGenericResponseModel<DomPersDbfModel>>();

            if (domPersDbfResponse.HasError)
            {
                return new ApiClientResponse<IList<AddressItemViewModel>, string>(domPersDbfResponse.Error.Text);
            }

            // Inactive records from each source are dropped; the sequence stays lazy until the
            // ToList at the end.
            IEnumerable<IAddressItemModel> rvalue = addressDbfResponse.Data
                .Where(next => next.IsActive());

            rvalue = rvalue.Concat(addressAqbezResponse.Data
                .Where(next => next.IsActive()));

            rvalue = rvalue.Concat(domPersDbfResponse.Data
                .Where(next => next.IsActive()));

            // All offline markers for the current user and domain are loaded once up front, so the
            // per-item check below only scans an in-memory list.
            var offlines = await _sqliteDatabase.RunInSQLiteContextAsync
            (
                (sqlite) =>
                {
                    return sqlite.Table<ApiCacheSettingModel>()
                        .QueryAddresses(_sqliteDatabase.DatabaseUserId, _sqliteDatabase.DatabaseDomain)
                        .ToListAsync();
                },
                nameof(ProcessAllContactsAsync)
            );

            // Sorting ignores leading spaces: a Name of " Meyer" sorts as "Meyer", after "Adam";
            // records with equal names are ordered by FirstName, and null names sort before any
            // text.
            return new ApiClientResponse<IList<AddressItemViewModel>, string>
            (
                rvalue
                    .OrderBy(next => next.Name?.TrimStart())
                    .ThenBy(next => next.FirstName?.TrimStart())
                    .Select
                    (
                        next =>
                        {
                            var item = new AddressItemViewModel(_localeAdapter, _deviceInfoAdapter);
                            // An item counts as offline when some marker has both the same cache
                            // model type and the same cache model id as the record; this is a
                            // linear scan per item.
                            var isOffline = offlines.Any(nextOffline => nextOffline.ModelType == next.GetModelTypeForCache() && nextOffline.ModelId == next.GetModelIdForCache());

                            item.Prepare(new AddressItemViewModel.InData(next, isOffline));

                            return item;
                        }
                    )
                    .ToList()
            );
        }

        /// <summary>
        /// Lets each stored offline marker refresh itself from the freshly loaded addresses and
        /// writes back only the markers that report a change.
        /// </summary>
        private async Task UpdateOfflineApiCacheSettingModelsAsync(IList<AddressItemViewModel> addresses)
        {
            await _sqliteDatabase.RunInSQLiteContextAsync
            (
                async (sqlite) =>
                {
                    // Same user and domain scope as the read in ProcessAllContactsAsync, so the
                    // same set of markers is considered.
                    var offlines = await sqlite.Table<ApiCacheSettingModel>()
                       .QueryAddresses(_sqliteDatabase.DatabaseUserId, _sqliteDatabase.DatabaseDomain)
                       .ToListAsync();

                    // TryUpdate both changes a marker and reports whether it did; ToList forces
                    // all those calls to run before the update is issued.
                    var willBeUpdated = offlines
                       .Where(next => next.TryUpdate(addresses))
                       .ToList();

                    // Only the changed markers are written; an empty list leaves the table as it
                    // was.
                    await sqlite.UpdateAllAsync(willBeUpdated);
                },
                nameof(UpdateOfflineApiCacheSettingModelsAsync)
            );
        }

        /// <summary>
        /// Gathers all detail sections of one address in one backend round trip and returns them as
        /// an AddressDetailsContainer. Which sections are queried depends on the record type, for
        /// example a QAddressDbfModel gets picture, details, note, persons and projects, while a
        /// QAddressAqbezModel gets details and main contact.
        /// </summary>
        public Task<ApiClientResponse<AddressDetailsContainer, string>> GetDetailsAsync(IAddressItemModel item, CancellationToken cancellationToken = default)
        {
            return Task.Run
            (
                async () =>
                {
                    try
                    {
                        // Each Create*Query returns null when the section does not apply to this
                        // record type; CreateDetailsQuery instead throws for an unknown type,
                        // which lands in the catch below.
                        var pictureQuery = CreatePictureQuery(item);
                        var detailsQuery = CreateDetailsQuery(item);
                        var noteQuery = CreateNoteQuery(item);
                        var personsQuery = CreatePersonsQuery(item);
                        var projectsQuery = CreateProjectsQuery(item);
                        var mainContactQuery = CreateMainContactQuery(item);

                        // Only the queries that apply are added, so the request carries between
                        // one and six sub-queries.
                        var query = new SeldenorDatabaseMultiQuery();

                        if (pictureQuery != null)
                        {
                            query.AddTask(pictureQuery);
                        }

                        if (detailsQuery != null)
                        {
                            query.AddTask(detailsQuery);
                        }

                        if (noteQuery != null)
                        {
                            query.AddTask(noteQuery);
                        }

                        if (personsQuery != null)
                        {
                            query.AddTask(personsQuery);
                        }

                        if (projectsQuery != null)
                        {
                            query.AddTask(projectsQuery);
                        }

                        if (mainContactQuery != null)
                        {
                            query.AddTask(mainContactQuery);
                        }

                        // The serialized AddressIdModel is the cache parameter, so each address
                        // has its own cached entry under the shared "GetAddressDetails" key.
                        var apiResponse = await _apiCacheService.GetFromApiOrCacheAsync<SeldenorBackendMultiDatabaseQueryResponseModel>
                        (
                            "GetAddressDetails",
                            _jsonConverterService.Serialize(new AddressIdModel(item)),
                            () => { return _seldenorBackendService.ExecuteQueryAsync<SeldenorBackendMultiDatabaseQueryResponseModel>(query, $"{nameof(AddressesService)}.{nameof(GetDetailsAsync)}", cancellationToken); }
                        );

                        // When the whole request fails, every section carries the same error text,
                        // so each part of the screen can show it separately.
                        if (apiResponse.HasError)
                        {
                            return new ApiClientResponse<AddressDetailsContainer, string>(new AddressDetailsContainer
                            (
                                new ApiClientResponse<string, string>(error: apiResponse.Error.Text),
                                new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(apiResponse.Error.Text),
                                new ApiClientResponse<string, string>(error: apiResponse.Error.Text),
                                new ApiClientResponse<IList<AddressDetailPersonViewModel>, string>(apiResponse.Error.Text),
                                new ApiClientResponse<IList<AddressDetailMainContactViewModel>, string>(apiResponse.Error.Text),
                                new ApiClientResponse<IList<RelatedProjectViewModel>, string>(apiResponse.Error.Text)
                            ));
                        }

                        // Each parser checks the record type before reading its sub-response, so
                        // the entries for sections that were never queried are not read.
                        var picture = await GetPictureFromQueryAsync(item, apiResponse.For(pictureQuery), cancellationToken);
                        var details = GetDetailsFromQueryAsync(item, apiResponse.For(detailsQuery));
                        var note = GetNoteFromQuery(item, apiResponse.For(noteQuery));
                        var persons = GetPersonsFromQuery(item, apiResponse.For(personsQuery));
                        var mainContact = GetMainContactFromQuery(item, apiResponse.For(mainContactQuery));
                        // Projects go last because their parser may run a second backend query to
                        // fill the project repository.
                        var projects = await GetProjectsFromQueryAsync(item, apiResponse.For(projectsQuery), cancellationToken);

                        return new ApiClientResponse<AddressDetailsContainer, string>
                        (
                            new AddressDetailsContainer
                            (
                                picture,
                                details,
                                note,
                                persons,
                                mainContact,
                                projects
                            )
                        );
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Cannot get the combined details");
                        return new ApiClientResponse<AddressDetailsContainer, string>(e.Message);
                    }
                }
            );
        }

        /// <summary>
        /// Only QAddressDbfModel and DomPersDbfModel records have a picture query; the first asks
        /// for one record's picture, the second for a listing of all person pictures, filtered
        /// later by file name.
        /// </summary>
        private SeldenorDatabaseMultiItemQuery CreatePictureQuery(IAddressItemModel item)
        {
            if (item is QAddressDbfModel)
            {
                return _addressesQueryFactory.GetQAddressDbfPictureQuery(item.RecordId);
            }

            if (item is DomPersDbfModel)
            {
                return _addressesQueryFactory.GetDomPersDbfPicturesQuery();
            }

            return null;
        }

        /// <summary>
        /// Returns picture data as a string, or null data when there is none. For QAddressDbfModel
        /// the picture comes inline in the sub-response; for DomPersDbfModel the matching file from
        /// the listing is downloaded in a second request.
        /// </summary>
        private async Task<ApiClientResponse<string, string>> GetPictureFromQueryAsync(IAddressItemModel item, SeldenorBackendTaskResponseModel response, CancellationToken cancellationToken)
        {
            try
            {
                if (item is QAddressDbfModel)
                {
                    // Takes the first picture entry; an empty list throws and becomes an error
                    // response in the catch below.
                    return new ApiClientResponse<string, string>(data: response.As<PictureResponseModel>().Pictures[0].Picture);
                }

                if (item is DomPersDbfModel)
                {
                    // Picture files are matched by name: a listed path ending in "\\4711.jpg"
                    // matches a record whose RecordId is 4711.
                    var itemName = item.RecordId.ToString();
                    var picturesResponse = response.As<SeldenorBackendGenericResponseModel<AddressDirectoryItemModel>>();

                    foreach (var next in picturesResponse.Data)
                    {
                        // Backslashes are turned into slashes first so that Path reads the file
                        // name correctly on platforms whose separator is '/'; entries with a null
                        // path never match.
                        if (Path.GetFileNameWithoutExtension(next.Path?.Replace('\\', '/')) == itemName)
                        {
                            // The download query receives the path in its double-backslash form as
                            // produced by SeldenorPath.
                            var query = _documentsQueryFactory.GetFileDownloadQuery(SeldenorPath.GetDoubleBackslashString(next.Path));

                            // Keyed by the file path, so each picture file is cached separately
                            // from the address details.
                            var queryResponse = await _apiCacheService.GetFromApiOrCacheAsync<SeldenorWebApiResponseModel>
                            (
                                "GetAddressPicture",
                                next.Path,
                                () => { return _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(query, $"{nameof(AddressesService)}.{nameof(GetPictureFromQueryAsync)}", cancellationToken); }
                            );

                            // A failed download returns the Result text as the error for the
                            // picture section only.
                            if (!queryResponse.IsSuccess)
                            {
                                return new ApiClientResponse<string, string>(error: queryResponse.Result);
                            }

                            var document = _jsonConverterService.Deserialize<AddressDocumentDownloadModel>(queryResponse.StrData);

                            if (document == null)
                            {
                                // A reply that deserializes to null is treated as no picture, not
                                // as an error.
                                return new ApiClientResponse<string, string>(data: null);
                            }

                            // The first matching listing entry ends the loop; later entries with
                            // the same name are ignored.
                            return new ApiClientResponse<string, string>(data: document.Base64Data);
                        }
                    }

                    // No listing entry matched, so the person has no picture.
                    return new ApiClientResponse<string, string>(data: null);
                }

                // Any other record type has no picture section.
                return new ApiClientResponse<string, string>(data: null);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get the picture");
                return new ApiClientResponse<string, string>(error: e.Message);
            }
        }

        /// <summary>
        /// Every supported record type has a details query; an unsupported type throws
        /// NotSupportedException, which GetDetailsAsync turns into an error response.
        /// </summary>
        private SeldenorDatabaseMultiItemQuery CreateDetailsQuery(IAddressItemModel item)
        {
            return item switch
            {
                QAddressDbfModel qAddressDbfModel => _addressesQueryFactory.GetQAddressDbfDetailsQuery(item.RecordId),
                QAddressAqbezModel qAddressAqbezModel => _addressesQueryFactory.GetQAddressAqbezDetailsQuery(item.RecordId),
                DomPersDbfModel domPersDbfModel => _addressesQueryFactory.GetDomPersDbfDetailsQuery(item.RecordId),
                _ => throw new NotSupportedException($"Type {item?.GetType()} is not supported")
            };
        }

        /// <summary>
        /// Chooses the details parser for the record type; each parser catches its own errors and
        /// returns them as an error response.
        /// </summary>
        private ApiClientResponse<IList<AddressDetailItemViewModel>, string> GetDetailsFromQueryAsync(IAddressItemModel item, SeldenorBackendTaskResponseModel response)
        {
            return item switch
            {
                QAddressDbfModel qAddressDbfModel => GetAddressDbfDetails(response),
                QAddressAqbezModel qAddressAqbezModel => GetAddressAqbezDetails(response),
                DomPersDbfModel domPersDbfModel => GetDomPersDbfDetailsAsync(response),
                _ => throw new NotSupportedException($"Type {item?.GetType()} is not supported")
            };
        }

        /// <summary>
        /// Reads a tabbed dialog reply and uses the field list and the first data row of the first
        /// tab.
        /// </summary>
        private ApiClientResponse<IList<AddressDetailItemViewModel>, string> GetAddressDbfDetails(SeldenorBackendTaskResponseModel response)
        {
            try
            {
                var dialogResponse = response.As<DialogTabbedLayoutResponseModel<AddressDetailsModel>>();

                if (dialogResponse.HasError)
                {
                    return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(dialogResponse.Error.Text);
                }

                // Index 0 on Tabs or Data throws if the reply is empty; the catch turns that into
                // an error response for this section.
                var fields = dialogResponse.Tabs[0].Dialog.Fields;
                var data = dialogResponse.Tabs[0].Dialog.Data[0];

                return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(CollectAddressDetails(fields, data));
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Cannot get details for {nameof(QAddressDbfModel)} instance");
                return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(e.Message);
            }
        }

        /// <summary>
        /// Same as the tabbed case, but this reply has a single dialog with no tabs.
        /// </summary>
        private ApiClientResponse<IList<AddressDetailItemViewModel>, string> GetAddressAqbezDetails(SeldenorBackendTaskResponseModel response)
        {
            try
            {
                var dialogResponse = response.As<DialogSingleLayoutResponseModel<AddressDetailsModel>>();

                if (dialogResponse.HasError)
                {
                    return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(dialogResponse.Error.Text);
                }

                var fields = dialogResponse.Dialog.Fields;
                var data = dialogResponse.Dialog.Data[0];

                return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(CollectAddressDetails(fields, data));
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Cannot get details for {nameof(QAddressDbfModel)} instance");
                return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(e.Message);
            }
        }

        /// <summary>
        /// Adds a detail row only when the value is non-empty, so blank phone numbers or addresses
        /// produce no row at all.
        /// </summary>
        private void TryAddDetails(IList<AddressDetailItemViewModel> rvalue, string title, AddressDetailItemType type, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                rvalue.Add
                (
                    (AddressDetailItemViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDetailItemViewModel>(), new AddressDetailItemViewModel.InData(title, type, value, null), null, null)
                );
            }
        }

        /// <summary>
        /// Builds the detail rows in a fixed order (three phones, fax, email, website, address),
        /// each titled by the backend field schema or, when it gives none, by a localized fallback
        /// label.
        /// </summary>
        private IList<AddressDetailItemViewModel> CollectAddressDetails(IList<FieldModel> fields, AddressDetailsModel data)
        {
            IList<AddressDetailItemViewModel> rvalue = new List<AddressDetailItemViewModel>();

            TryAddDetails(rvalue, AddressDetailsModelExtensions.GetAddressDetailFieldTitle(nameof(AddressDetailsModel.PhoneBusiness), fields) ?? _resources["AddressesPageLabelPhoneBusiness"], AddressDetailItemType.Phone, data.PhoneBusiness);
            TryAddDetails(rvalue, AddressDetailsModelExtensions.GetAddressDetailFieldTitle(nameof(AddressDetailsModel.PhoneMobile), fields) ?? _resources["AddressesPageLabelPhoneMobile"], AddressDetailItemType.Phone, data.PhoneMobile);
            TryAddDetails(rvalue, AddressDetailsModelExtensions.GetAddressDetailFieldTitle(nameof(AddressDetailsModel.PhonePrivate), fields) ?? _resources["AddressesPageLabelPhonePrivate"], AddressDetailItemType.Phone, data.PhonePrivate);
            TryAddDetails(rvalue, AddressDetailsModelExtensions.GetAddressDetailFieldTitle(nameof(AddressDetailsModel.PhoneFax), fields) ?? _resources["AddressesPageLabelFax"], AddressDetailItemType.Phone, data.PhoneFax);
            TryAddDetails(rvalue, AddressDetailsModelExtensions.GetAddressDetailFieldTitle(nameof(AddressDetailsModel.Email), fields) ?? _resources["AddressesPageLabelEmail"], AddressDetailItemType.Email, data.Email);
            TryAddDetails(rvalue, AddressDetailsModelExtensions.GetAddressDetailFieldTitle(nameof(AddressDetailsModel.Website), fields) ?? _resources["AddressesPageLabelWww"], AddressDetailItemType.Website, data.Website);
            // The address row always uses the localized label, since its value is composed by
            // GetDisplayedAddress rather than read from a single field.
            TryAddDetails(rvalue, _resources["AddressesPageLabelAddress"], AddressDetailItemType.Address, data.GetDisplayedAddress());

            return rvalue;
        }

        /// <summary>
        /// Person variant of the details parser: reads the first tab of a tabbed reply into
        /// PersonDetailsModel and adds phone, email, address, occupation and birthday rows in that
        /// order.
        /// </summary>
        private ApiClientResponse<IList<AddressDetailItemViewModel>, string> GetDomPersDbfDetailsAsync(SeldenorBackendTaskResponseModel response)
        {
            try
            {
                var dialogResponse = response.As<DialogTabbedLayoutResponseModel<PersonDetailsModel>>();

                if (dialogResponse.HasError)
                {
                    return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(dialogResponse.Error.Text);
                }

                var fields = dialogResponse.Tabs[0].Dialog.Fields;
                var data = dialogResponse.Tabs[0].Dialog.Data[0];

                IList<AddressDetailItemViewModel> rvalue = new List<AddressDetailItemViewModel>();

                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.Phone), fields) ?? _resources["AddressesPageLabelPhoneBusiness"], AddressDetailItemType.Phone, data.Phone);
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.PhonePrivate), fields) ?? _resources["AddressesPageLabelPhonePrivate"], AddressDetailItemType.Phone, data.PhonePrivate);
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.PhoneMobile), fields) ?? _resources["AddressesPageLabelPhoneMobile"], AddressDetailItemType.Phone, data.PhoneMobile);
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.PhoneMobilePrivate), fields) ?? _resources["AddressesPageLabelPhoneMobilePrivate"], AddressDetailItemType.Phone, data.PhoneMobilePrivate);
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.Email), fields) ?? _resources["AddressesPageLabelEmail"], AddressDetailItemType.Email, data.Email);
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.EmailPrivate), fields) ?? _resources["AddressesPageLabelEmailPrivate"], AddressDetailItemType.Email, data.EmailPrivate);
                TryAddDetails(rvalue, _resources["AddressesPageLabelAddress"], AddressDetailItemType.Address, data.GetDisplayedAddress());
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.Occupation), fields) ?? _resources["AddressesPageLabelOccupation"], AddressDetailItemType.Other, data.Occupation);
                // A missing birthday gives null and so no row; 5 March 1980 is shown as
                // "05.03.1980" by the fixed pattern.
                TryAddDetails(rvalue, PersonDetailsModelExtensions.GetPersonDetailFieldTitle(nameof(PersonDetailsModel.Birthday), fields) ?? _resources["AddressesPageLabelBirthday"], AddressDetailItemType.Other, data.Birthday?.ToString("dd.MM.yyyy"));

                return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(rvalue);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get address details");
                return new ApiClientResponse<IList<AddressDetailItemViewModel>, string>(e.Message);
            }
        }

        /// <summary>
        /// Only QAddressDbfModel records carry a note.
        /// </summary>
        private SeldenorDatabaseMultiItemQuery CreateNoteQuery(IAddressItemModel item)
        {
            if (item is QAddressDbfModel)
            {
                return _addressesQueryFactory.GetNoteQuery(item.RecordId);
            }

            return null;
        }

        /// <summary>
        /// Returns the memo text of the first note entry, or null data for record types without
        /// notes.
        /// </summary>
        private ApiClientResponse<string, string> GetNoteFromQuery(IAddressItemModel item, SeldenorBackendTaskResponseModel response)
        {
            try
            {
                if (!(item is QAddressDbfModel))
                {
                    return new ApiClientResponse<string, string>(data: null);
                }

                var noteResponse = response.As<AddressNoteResponseModel>();

                if (noteResponse.HasError)
                {
                    return new ApiClientResponse<string, string>(error: noteResponse.Error.Text);
                }

                // An empty Memo list throws here and becomes an error response for the note
                // section.
                return new ApiClientResponse<string, string>(data: noteResponse.Memo[0].Memo);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get the note");
                return new ApiClientResponse<string, string>(error: e.Message);
            }
        }

        /// <summary>
        /// For a QAddressDbfModel the related persons are looked up in the Aqbez source by the
        /// shared AddressNr.
        /// </summary>
        private SeldenorDatabaseMultiItemQuery CreatePersonsQuery(IAddressItemModel item)
        {
            if (item is QAddressDbfModel)
            {
                return _addressesQueryFactory.GetQAddressAqbezPersonsQuery(item.AddressNr);
            }

            return null;
        }

        /// <summary>
        /// Turns the related person records into view models, dropping entries that fail IsValid;
        /// other record types get null data.
        /// </summary>
        private ApiClientResponse<IList<AddressDetailPersonViewModel>, string> GetPersonsFromQuery(IAddressItemModel item, SeldenorBackendTaskResponseModel response)
        {
            try
            {
                if (!(item is QAddressDbfModel))
                {
                    return new ApiClientResponse<IList<AddressDetailPersonViewModel>, string>((IList<AddressDetailPersonViewModel>)null);
                }

                var persons = response.As<SeldenorBackendGenericResponseModel<AddressBezugspersonModel>>();

                if (persons.HasError)
                {
                    return new ApiClientResponse<IList<AddressDetailPersonViewModel>, string>(persons.Error.Text);
                }

                return new ApiClientResponse<IList<AddressDetailPersonViewModel>, string>
                (
                    persons.Data
                        .Where(next => next.IsValid())
                        .Select
                        (
                            next =>
                            {
                                // The raw AddressBezugspersonModel is passed directly as the view
                                // model's init data.
                                return (AddressDetailPersonViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDetailPersonViewModel>(), next, null, null);
                            }
                        )
                        .ToList()
                );
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get the persons");
                return new ApiClientResponse<IList<AddressDetailPersonViewModel>, string>(e.Message);
            }
        }

        /// <summary>
        /// The reverse link: a QAddressAqbezModel finds its main contacts in the Dbf source by the
        /// same AddressNr.
        /// </summary>
        private SeldenorDatabaseMultiItemQuery CreateMainContactQuery(IAddressItemModel item)
        {
            if (item is QAddressAqbezModel)
            {
                return _addressesQueryFactory.GetQAddressDbfPersonsQuery(item.AddressNr);
            }

            return null;
        }

        /// <summary>
        /// Mirrors GetPersonsFromQuery for main contacts: only QAddressAqbezModel records get data,
        /// invalid entries are dropped.
        /// </summary>
        private ApiClientResponse<IList<AddressDetailMainContactViewModel>, string> GetMainContactFromQuery(IAddressItemModel item, SeldenorBackendTaskResponseModel response)
        {
            try
            {
                if (!(item is QAddressAqbezModel))
                {
                    return new ApiClientResponse<IList<AddressDetailMainContactViewModel>, string>((IList<AddressDetailMainContactViewModel>)null);
                }

                var mainContacts = response.As<SeldenorBackendGenericResponseModel<AddressHauptkontaktModel>>();

                if (mainContacts.HasError)
                {
                    return new ApiClientResponse<IList<AddressDetailMainContactViewModel>, string>(mainContacts.Error.Text);
                }

                return new ApiClientResponse<IList<AddressDetailMainContactViewModel>, string>
                (
                    mainContacts.Data
                        .Where(next => next.IsValid())
                        .Select
                        (
                            next =>
                            {
                                return (AddressDetailMainContactViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDetailMainContactViewModel>(), next, null, null);
                            }
                        )
                        .ToList()
                );
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get the main contacts");
                return new ApiClientResponse<IList<AddressDetailMainContactViewModel>, string>(e.Message);
            }
        }

        /// <summary>
        /// Only QAddressDbfModel records have related projects; the query returns project keys
        /// linked to the AddressNr.
        /// </summary>
        private SeldenorDatabaseMultiItemQuery CreateProjectsQuery(IAddressItemModel item)
        {
            if (item is QAddressDbfModel)
            {
                return _addressesQueryFactory.GetProjectsPraQuery(item.AddressNr);
            }

            return null;
        }

        /// <summary>
        /// Resolves the project keys from the sub-response into full projects from the project
        /// repository, loading the repository from the backend first when it holds no projects.
        /// </summary>
        private async Task<ApiClientResponse<IList<RelatedProjectViewModel>, string>> GetProjectsFromQueryAsync(IAddressItemModel item, SeldenorBackendTaskResponseModel response, CancellationToken cancellationToken)
        {
            try
            {
                if (!(item is QAddressDbfModel))
                {
                    return new ApiClientResponse<IList<RelatedProjectViewModel>, string>((IList<RelatedProjectViewModel>)null);
                }

                var phasesResponse = response.As<SeldenorBackendGenericResponseModel<AddressProjectIntermediateModel>>();

                if (phasesResponse.HasError)
                {
                    return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(phasesResponse.Error.Text);
                }

                // The HashSet removes duplicate keys, for example several rows for one project,
                // and gives fast lookups in the filter below.
                var projectKeys = new HashSet<string>(phasesResponse.Data.Select(next => next.ProjectKey));

                // With no linked keys the result is an empty list, and the repository is neither
                // read nor loaded.
                if (projectKeys.Count == 0)
                {
                    return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(new List<RelatedProjectViewModel>());
                }

                // The repository is loaded once on demand; later calls reuse what it holds.
                if (!_projectsRepository.GetAll().Any())
                {
                    var projectsQuery = _projectsQueryFactory.GetProjectsWithDocpathsQuery();

                    // Fetched under a key with no parameter, so the full project list is one
                    // cached entry shared by all addresses.
                    var projectsResponse = await _apiCacheService.GetFromApiOrCacheAsync<SeldenorWebApiResponseModel>
                    (
                        "GetProjectsWithDocpaths",
                        null,
                        () => { return _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(projectsQuery, $"{nameof(AddressesService)}.{nameof(GetProjectsFromQueryAsync)}", cancellationToken); }
                    );

                    if (!projectsResponse.IsSuccess)
                    {
                        return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(projectsResponse.Result);
                    }

                    // If the reply cannot be parsed the section is shown empty rather than as an
                    // error.
                    if (!_projectsRepository.TryParseXml(projectsResponse.StrData))
                    {
                        return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(Array.Empty<RelatedProjectViewModel>());
                    }
                }

                // The three column titles come from the repository's schema, with localized labels
                // as fallbacks, and are computed once for all rows.
                var nameTitle = ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(ProjectModel.ProjectName), _projectsRepository.Schema) ?? _resources["AddressesPageLabelProjectNumber"];
                var officialInChargeTitle = ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(ProjectModel.OfficialInCharge), _projectsRepository.Schema) ?? _resources["AddressesPageLabelOfficialInCharge"];
                var controlNumberTitle = ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(ProjectModel.KCarrierNumber), _projectsRepository.Schema) ?? _resources["AddressesPageLabelControlNumber"];

                return new ApiClientResponse<IList<RelatedProjectViewModel>, string>
                (
                    _projectsRepository.GetAll()
                        .Where(next => projectKeys.Contains(next.ProjectKey))
                        .Where(next => next.IsValid())
                        .OrderBy(next => next.OrderNumber)
                        .Select
                        (
                            next =>
                            {
                                // Each row receives the project, the shared titles and a status
                                // value that is resolved against the same schema.
                                return (RelatedProjectViewModel)_viewModelLoader.LoadViewModel
                                (
                                    new MvxViewModelRequest<RelatedProjectViewModel>(),
                                    new RelatedProjectViewModel.InData
                                    (
                                        next,
                                        nameTitle,
                                        officialInChargeTitle,
                                        controlNumberTitle,
                                        next.GetStatusValue(_projectsRepository.Schema)
                                    ),
                                    null,
                                    null
                                );
                            }
                        )
                        .ToList()
                );
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get the projects");
                return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(e.Message);
            }
        }
    }
}
