/*
 * Builds the project screens' data: the project list with offline flags, and per-project details
 * that combine project fields, the project's addresses and related projects. Backend calls go
 * through the API cache service under fixed cache keys, so the same methods can serve from cache.
 * Parsed projects are kept in the shared projects repository; its GetAll and Schema are read later
 * by the details and related-project code. Offline state is read from ApiCacheSettingModel rows in
 * SQLite, filtered by the database's current user id and domain. Public methods run on the thread
 * pool via Task.Run, log any exception, and return it as an error response rather than throwing.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Models.Repositories.Projects;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Storage;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses.Projects
{
    /// <summary>
    /// Marks every member to be kept, so a linker that strips unused code on mobile builds does not
    /// remove members reached only through dependency injection or reflection.
    /// </summary>
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ProjectsService : IProjectsService
    {
        private readonly ISeldenorBackendService _seldenorBackendService;
        private readonly IApiCacheService _apiCacheService;
        /// <summary>
        /// Built from the locale adapter in the constructor rather than injected, and used as the
        /// fallback source of labels whenever the repository schema supplies no field title.
        /// </summary>
        private readonly LocalizedResources _resources;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly ILocaleAdapter _localeAdapter;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly IProjectsQueryFactory _queryFactory;
        private readonly INetworkStatsAdapter _networkStatsAdapter;
        private readonly ISQLiteDatabase _sqliteDatabase;
        /// <summary>
        /// Shared between the list and details paths: TryParseXml feeds it, and GetAll and Schema
        /// read from it, so later calls depend on what an earlier parse left there.
        /// </summary>
        private readonly Models.Repositories.Projects.IProjectsRepository _projectsRepository;
        private readonly ILogger<ProjectsService> _logger;

        public ProjectsService(
            ISeldenorBackendService seldenorBackendService,
            IApiCacheService apiCacheService,
            IDeviceInfoAdapter deviceInfoAdapter,
            IProjectsQueryFactory queryFactory,
            INetworkStatsAdapter networkStatsAdapter,
            IMvxViewModelLoader viewModelLoader,
            ILocaleAdapter localeAdapter,
            ISQLiteDatabase sqliteDatabase,
            Models.Repositories.Projects.IProjectsRepository projectsRepository,
            ILogger<ProjectsService> logger)
        {
            _seldenorBackendService = seldenorBackendService;
            _apiCacheService = apiCacheService;
            _queryFactory = queryFactory;
            _networkStatsAdapter = networkStatsAdapter;
            _viewModelLoader = viewModelLoader;
            _logger = logger;
            // The localized resources depend on the locale adapter, which is also stored itself
            // because each ProjectItemViewModel is constructed with it.
            _resources = new LocalizedResources(localeAdapter);
            _localeAdapter = localeAdapter;
            _deviceInfoAdapter = deviceInfoAdapter;
            _sqliteDatabase = sqliteDatabase;
            _projectsRepository = projectsRepository;
        }

        public Task<ApiClientResponse<IList<ProjectItemViewModel>, string>> GetAllProjectsAsync(CancellationToken cancellationToken = default)
        {
            // Task.Run moves the query, parsing and SQLite work off the caller's thread;
            // exceptions inside the lambda are caught there and turned into an error response, so
            // the returned task does not fault from them.
            return Task.Run(async () => 
            {
                try
                {
                    var query = _queryFactory.GetProjectsWithDocpathsQuery();
                    // The key "GetAllProjects" with a null second key is the same one
                    // GetAllProjectsFromCacheAsync reads, so a successful online load is what the
                    // cache-only path can later return.
                    var apiResponse = await _apiCacheService.GetFromApiOrCacheAsync("GetAllProjects", null, 
                        () => _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(query, $"{nameof(ProjectsService)}.{nameof(GetAllProjectsAsync)}", cancellationToken));
                    var rvalue = await ProcessAllProjectsAsync(apiResponse, cancellationToken);

                    //in case all gone well and user downloaded all resources (list) we store each resource downloaded above for offline usage
                    if (rvalue.IsOk)
                    {
                        // Runs only after a successful list build, passing the freshly built view
                        // models so stored offline settings can be matched against the current
                        // project list.
                        await UpdateOfflineApiCacheSettingModelsAsync(rvalue.Data);
                    }

                    return rvalue;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Cannot get projects");
                    // The string constructor carries the exception message as the error; the log
                    // keeps the full exception.
                    return new ApiClientResponse<IList<ProjectItemViewModel>, string>(e.Message);
                }
            });
        }

        public Task<ApiClientResponse<IList<ProjectItemViewModel>, string>> GetAllProjectsFromCacheAsync(CancellationToken cancellationToken = default)
        {
            // Same processing as the online path, but it never calls the backend and relies only
            // on what the cache service already holds under "GetAllProjects".
            return Task.Run(async () =>
            {
                try
                {
                    var apiResponse = 
                        await _apiCacheService.GetFromCacheAsync<SeldenorWebApiResponseModel>("GetAllProjects", null);
                    return await ProcessAllProjectsAsync(apiResponse, cancellationToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Cannot get projects");
                    return new ApiClientResponse<IList<ProjectItemViewModel>, string>(e.Message);
                }
            });
        }

        /// <summary>
        /// Turns a raw backend response into project view models in four steps: honour
        /// cancellation, pass through a backend failure, parse XML into the repository, then attach
        /// each project's offline flag from SQLite.
        /// </summary>
        private async Task<ApiClientResponse<IList<ProjectItemViewModel>, string>> ProcessAllProjectsAsync(SeldenorWebApiResponseModel apiResponse, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // The explicit cast picks the data constructor instead of the string-error one,
                // which a bare null would make ambiguous; the result therefore carries no data and
                // no error text.
                return new ApiClientResponse<IList<ProjectItemViewModel>, string>((IList<ProjectItemViewModel>)null);
            }
            
            if (!apiResponse.IsSuccess)
            {
                // The backend's Result value becomes the error text of the response.
                return new ApiClientResponse<IList<ProjectItemViewModel>, string>(apiResponse.Result);
            }

            if (!_projectsRepository.TryParseXml(apiResponse.StrData))
            {
                // A parse failure is not reported as an error; the caller receives a successful
                // but empty list.
                return new ApiClientResponse<IList<ProjectItemViewModel>, string>(Array.Empty<ProjectItemViewModel>());
            }
            
            // Loads every ApiCacheSettingModel row that QueryProjects selects for the current user
            // id and domain once, so the per-project lookup below does not hit the database again.
            var offlines =
                await _sqliteDatabase.RunInSQLiteContextAsync((sqlite) =>
                    sqlite
                        .Table<ApiCacheSettingModel>()
                        .QueryProjects(_sqliteDatabase.DatabaseUserId, 
                            _sqliteDatabase.DatabaseDomain)
                        .ToListAsync(), 
                nameof(ProcessAllProjectsAsync));
            
            var rvalue = 
                _projectsRepository
                    .GetAll()
                    .Select(next =>
                    {   
                        var rvalue = new ProjectItemViewModel(_localeAdapter, _deviceInfoAdapter);
                        // A project counts as offline when any loaded row has the same model type
                        // and model id as the project's cache identifiers; with 200 projects and
                        // 10 rows this is at most 2,000 in-memory comparisons.
                        var inData = new ProjectItemViewModel.InData(next, offlines.Any(nextOffline => nextOffline.ModelType == next.GetModelTypeForCache() && nextOffline.ModelId == next.GetModelIdForCache()));
                        // Prepare is called directly on the new instance here, unlike the other
                        // view models in this class, which come from the MvvmCross loader.
                        rvalue.Prepare(inData);

                        return rvalue;
                    })
                    .ToList();
            
            return new ApiClientResponse<IList<ProjectItemViewModel>, string>(rvalue);
        }

        /// <summary>
        /// Reloads the same user and domain rows, keeps only those whose TryUpdate reports a change
        /// against the new project list, and writes just those back inside one SQLite context call.
        /// </summary>
        private Task UpdateOfflineApiCacheSettingModelsAsync(IList<ProjectItemViewModel> projects)
        {
            return _sqliteDatabase.RunInSQLiteContextAsync(async (sqlite) =>
            {
                var models =
                (await sqlite
                    .Table<ApiCacheSettingModel>()
                    .QueryProjects(_sqliteDatabase.DatabaseUserId,
                        _sqliteDatabase.DatabaseDomain)
                    .ToListAsync())
                    .Where(next => next.TryUpdate(projects))
                    .ToList();

                // Only rows that TryUpdate accepted are passed, so an unchanged cache writes an
                // empty set.
                await sqlite.UpdateAllAsync(models, true);
            }, nameof(UpdateOfflineApiCacheSettingModelsAsync));
        }

        /// <summary>
        /// Starts three lookups concurrently (addresses through the cache and backend, project
        /// fields, related projects) and packs their results into one ProjectDetailsContainer.
        /// </summary>
        public Task<ApiClientResponse<ProjectDetailsContainer, string>> GetDetailsAsync(ProjectModel item, CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    // The factory can return null; in that case no task is added and the
                    // multi-query is sent empty.
                    var qAddresses = _queryFactory.GetStandardPraQuery(item.ProjectKey);
                    var query = new SeldenorDatabaseMultiQuery();

                    if (qAddresses != null)
                    {
                        query.AddTask(qAddresses);
                    }
                    
                    // The cache key is "GetProjectAddresses" plus the project key, so each
                    // project's addresses are cached separately.
                    var queryTask =
                        _apiCacheService.GetFromApiOrCacheAsync("GetProjectAddresses", item.ProjectKey,
                            () => _seldenorBackendService.ExecuteQueryAsync<SeldenorBackendMultiDatabaseQueryResponseModel>(
                                query, $"{nameof(ProjectsService)}.{nameof(GetDetailsAsync)}", cancellationToken));
                    // This call is synchronous and returns an already completed task; it sits
                    // beside the other two only so all three can be awaited together.
                    var detailsTask =
                        GetProjectDetailsAsync(item);
                    var relatedProjectsTask = 
                        GetRelatedProjectsAsync(item, cancellationToken);
                    
                    // An exception from the address query surfaces here and falls into the catch,
                    // so the whole result becomes an error; the other two methods catch their own
                    // exceptions and return errors inside the container instead.
                    await Task.WhenAll(queryTask, detailsTask, relatedProjectsTask);

                    ApiClientResponse<IList<ProjectAddressesViewModel>, string> vmAddresses;
                    // Result does not block here because WhenAll has already completed every task.
                    var response = queryTask.Result;
                    
                    if (response.HasError)
                    {
                        vmAddresses = new ApiClientResponse<IList<ProjectAddressesViewModel>, string>(response.Error.Text);
                    }
                    else
                    {
                        // For(qAddresses) picks this query's part out of the multi-query response,
                        // and the address builder handles that part's own error state.
                        vmAddresses = GetProjectAddressesFromQuery(item, response.For(qAddresses));
                    }

                    var details = detailsTask.Result;
                    var relatedProjects = relatedProjectsTask.Result;

                    return new ApiClientResponse<ProjectDetailsContainer, string>(new ProjectDetailsContainer(details, vmAddresses, relatedProjects));
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Cannot get projects");
                    return new ApiClientResponse<ProjectDetailsContainer, string>(e.Message);
                }
            });
        }
        
        /// <summary>
        /// Adds a row only for a non-empty text value, so missing fields leave no blank rows; the
        /// loader result is cast to ProjectDetailItemViewModel, and a different type would throw
        /// and be caught by the caller.
        /// </summary>
        private void TryAddDetails(IList<ProjectDetailItemViewModel> rvalue, string title, AddressDetailItemType type, string? value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                rvalue.Add(
                    (ProjectDetailItemViewModel)_viewModelLoader
                        .LoadViewModel<AddressDetailItemViewModel.InData>(
                            new MvxViewModelRequest<ProjectDetailItemViewModel>(),
                            new AddressDetailItemViewModel.InData(title, type, value, null),
                            null,
                            null));
            }
        }

        /// <summary>
        /// Treats zero as missing; for example 0 adds nothing, while 42 is added as the text "42".
        /// </summary>
        private void TryAddDetails(IList<ProjectDetailItemViewModel> rvalue, string title, AddressDetailItemType type, long value)
        {
            if (value != 0)
            {
                TryAddDetails(rvalue, title, type, value.ToString());
            }
        }

        /// <summary>
        /// Treats both null and DateTime.MinValue as missing; other values are shown as two-digit
        /// day, two-digit month and four-digit year separated by dots.
        /// </summary>
        private void TryAddDetails(IList<ProjectDetailItemViewModel> rvalue, string title, AddressDetailItemType type, DateTime? value)
        {
            if (value is not null && value != DateTime.MinValue)
            {
                TryAddDetails(rvalue, title, type, value.Value.ToString("dd.MM.yyyy"));
            }
        }

        /// <summary>
        /// Row order on screen follows the order of these calls. Each title comes from the
        /// repository schema when it has one for the field, otherwise from the localized label.
        /// </summary>
        private Task<ApiClientResponse<IList<ProjectDetailItemViewModel>, string>> GetProjectDetailsAsync(ProjectModel model)
        {
            try
            {
                IList<ProjectDetailItemViewModel> rvalue =
                    new List<ProjectDetailItemViewModel>();

                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.ProjectId), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelProject)], AddressDetailItemType.Other,
                    model.ProjectId);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.FilialId), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelFolder)], AddressDetailItemType.Other,
                    model.FilialId);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.ProjectGroup), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelSubfolder)], AddressDetailItemType.Other,
                    model.ProjectGroup);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.ProjectName), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelProjectName)], AddressDetailItemType.Other,
                    model.ProjectName);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.KCarrierNumber), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelKCarrierNumber)], AddressDetailItemType.Other,
                    model.KCarrierNumber);
                // Status always uses the localized label, and its value is resolved through the
                // repository schema.
                TryAddDetails(rvalue, _resources[nameof(AppStrings.ProjectsPageLabelStatus)], AddressDetailItemType.Other,
                    model.GetStatusValue(_projectsRepository.Schema));
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.BuildingStart), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelBuildingStart)], AddressDetailItemType.Other,
                    model.BuildingStart);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.BuildingEnd), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelBuildingEnd)], AddressDetailItemType.Other,
                    model.BuildingEnd);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.OfficialInCharge), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelOfficialInCharge)], AddressDetailItemType.Other,
                    model.OfficialInCharge);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.ConstructionHead), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelConstructionHead)], AddressDetailItemType.Other,
                    model.ConstructionHead);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.Responsible), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelResponsible)], AddressDetailItemType.Other,
                    model.Responsible);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.Delegate), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelDelegate)], AddressDetailItemType.Other,
                    model.Delegate);
                TryAddDetails(rvalue, ProjectModelExtensions.GetProjectDetailsFieldTitle(nameof(model.Polisher), _projectsRepository.Schema) ?? _resources[nameof(AppStrings.ProjectsPageLabelPolisher)], AddressDetailItemType.Other,
                    model.Polisher);
                // Marked as Address, unlike the other rows, so the item can treat it as an
                // address; its title always comes from the localized label.
                TryAddDetails(rvalue, _resources[nameof(AppStrings.ProjectsPageLabelAddress)], 
                    AddressDetailItemType.Address, model.GetDisplayedAddress());
                
                // Wrapped in a completed task to match the awaited signature in GetDetailsAsync.
                return Task.FromResult(new ApiClientResponse<IList<ProjectDetailItemViewModel>, string>(rvalue));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get projects");
                return Task.FromResult(new ApiClientResponse<IList<ProjectDetailItemViewModel>, string>(e.Message));
            }
        }
        
        /// <summary>
        /// Like TryAddDetails, but with an optional action value that the item may use instead of
        /// the displayed text, such as the full address behind a street line.
        /// </summary>
        private void TryAddAddressDetails(IList<ProjectAddressItemViewModel> rvalue, string title, AddressDetailItemType type, string? value, string? actionValue = null)
        {
            if (!string.IsNullOrEmpty(value))
            {
                rvalue.Add(
                    (ProjectAddressItemViewModel)_viewModelLoader
                        .LoadViewModel<AddressDetailItemViewModel.InData>(
                            new MvxViewModelRequest<ProjectAddressItemViewModel>(),
                            new AddressDetailItemViewModel.InData(title, type, value, actionValue),
                            null,
                            null));
            }
        }

        /// <summary>
        /// Converts the address part of the multi-query response into one group view model per
        /// address record, each holding that record's non-empty detail rows.
        /// </summary>
        private ApiClientResponse<IList<ProjectAddressesViewModel>, string> GetProjectAddressesFromQuery(ProjectModel item, SeldenorBackendTaskResponseModel response)
        {
            try
            {
                // Reads the part as address records together with field metadata; the metadata
                // supplies the schema titles used below.
                var data = response.As<SeldenorBackendResponseWithFieldsModel<ProjectAddressModel>>();

                if (data.HasError)
                {
                    // The response's own error text is returned, so an address failure reaches the
                    // container as an error response instead of an exception.
                    return new ApiClientResponse<IList<ProjectAddressesViewModel>, string>(data.Error.Text);
                }

                IList<ProjectAddressesViewModel> rvalue = new List<ProjectAddressesViewModel>();
                foreach (var next in data.Data)
                {
                    IList<ProjectAddressItemViewModel> addresses = new List<ProjectAddressItemViewModel>();

                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.Title), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressTitle)], 
                                         AddressDetailItemType.Other, next.Title);
                    
                    TryAddAddressDetails(addresses, _resources[nameof(AppStrings.ProjectsPageLabelAddressName)], 
                                         AddressDetailItemType.Other, next.GetDisplayedName());
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.RespPerson), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressRespPerson)], 
                                         AddressDetailItemType.Other, next.RespPerson);
                    
                    // Computed once per record and passed as the action value of both the street
                    // row and the zip/place row, so both act on the same full address.
                    var completeAddress = next.GetDisplayedAddress();
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.PostOfficeBox), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressPostOfficeBox)], 
                                         AddressDetailItemType.Other, next.PostOfficeBox);
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.Street), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressStreet)], 
                                         AddressDetailItemType.Address, next.Street, completeAddress);
                    
                    TryAddAddressDetails(addresses, _resources[nameof(AppStrings.ProjectsPageLabelAddressZipCodePlace)], 
                                        AddressDetailItemType.Address, next.GetDisplayedShortAddress(), completeAddress);
                    
                    // Business phone is typed MainPhone while mobile, fax and private numbers are
                    // plain Phone, so the item can treat the business number separately.
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.PhoneBusiness), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressPhoneBusiness)], 
                                         AddressDetailItemType.MainPhone, next.PhoneBusiness);
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.PhoneMobile), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressPhoneMobile)], 
                                         AddressDetailItemType.Phone, next.PhoneMobile);
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.PhoneFax), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressPhoneFax)], 
                                         AddressDetailItemType.Phone, next.PhoneFax);
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.PhonePrivate), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressPhonePrivate)], 
                                         AddressDetailItemType.Phone, next.PhonePrivate);
                    
                    TryAddAddressDetails(addresses, ProjectAddressModelExtensions.GetProjectAddressDetailsFieldTitle(nameof(next.Email), data.Fields) ?? _resources[nameof(AppStrings.ProjectsPageLabelAddressEmail)], 
                                         AddressDetailItemType.Email, next.Email);

                    // A record with no non-empty fields produces no group, so the result can hold
                    // fewer groups than there are records.
                    if (addresses.Any())
                    {
                        var addr = 
                            (ProjectAddressesViewModel)_viewModelLoader
                                .LoadViewModel<ProjectAddressesViewModel.InData>(
                                    new MvxViewModelRequest<ProjectAddressesViewModel>(),
                                    new ProjectAddressesViewModel.InData(next.AddressNr, next.AddressType, addresses),
                                    null,
                                    null);

                        rvalue.Add(addr);
                    }
                }

                return new ApiClientResponse<IList<ProjectAddressesViewModel>, string>(rvalue);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get project addresses");
                return new ApiClientResponse<IList<ProjectAddressesViewModel>, string>(e.Message);
            }
        }

        /// <summary>
        /// Lists repository projects that share the item's ProjectId, loading and parsing the
        /// project list first if the repository is still empty.
        /// </summary>
        private async Task<ApiClientResponse<IList<RelatedProjectViewModel>, string>> GetRelatedProjectsAsync(ProjectModel item, CancellationToken cancellationToken)
        {
            try
            {
                //if no projectId is present right not we can do nothing else
                if (string.IsNullOrEmpty(item.ProjectId))
                {
                    // A project without a ProjectId gets a response with neither data nor error;
                    // the cast picks the data constructor over the string one.
                    return new ApiClientResponse<IList<RelatedProjectViewModel>, string>((IList<RelatedProjectViewModel>)null);
                }
                
                //if the repository holds no projects yet, get them from the webservice or the cache
                if (!(_projectsRepository.GetAll().Any()))
                {
                    //load list if not yet present
                    var query = _queryFactory.GetProjectsWithDocpathsQuery();
                    // Uses the same query as the project list but under the key
                    // "GetProjectsWithDocpaths", not "GetAllProjects".
                    var response = await _apiCacheService.GetFromApiOrCacheAsync("GetProjectsWithDocpaths", null, 
                        () => _seldenorBackendService.ExecuteQueryAsync<SeldenorWebApiResponseModel>(query, $"{nameof(ProjectsService)}.{nameof(GetRelatedProjectsAsync)}", cancellationToken));

                    if (!response.IsSuccess)
                    {
                        return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(response.Result);
                    }
                    else if (!_projectsRepository.TryParseXml(response.StrData))
                    {
                        // As in ProcessAllProjectsAsync, a parse failure gives an empty successful
                        // list, not an error.
                        return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(Array.Empty<RelatedProjectViewModel>());
                    }
                }

                // The three column titles are resolved once, through reflection on ProjectModel
                // properties and the repository schema, before the loop instead of once per
                // project; each falls back to a localized label.
                var nameTitle = typeof(ProjectModel).GetProperty(nameof(ProjectModel.ProjectName)).GetXmlAttributeTitle(_projectsRepository.Schema) ?? _resources[nameof(AppStrings.AddressesPageLabelProjectNumber)];
                var officialInChargeTitle = typeof(ProjectModel).GetProperty(nameof(ProjectModel.OfficialInCharge)).GetXmlAttributeTitle(_projectsRepository.Schema) ?? _resources[nameof(AppStrings.AddressesPageLabelOfficialInCharge)];
                var controlNumberTitle = typeof(ProjectModel).GetProperty(nameof(ProjectModel.KCarrierNumber)).GetXmlAttributeTitle(_projectsRepository.Schema) ?? _resources[nameof(AppStrings.AddressesPageLabelControlNumber)];

                //finally make a result containing all following projects
                return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(_projectsRepository.GetAll()
                    .Where(next => next.ProjectId == item.ProjectId && next.IsValid())
                    .OrderBy(next => next.OrderNumber)
                    .Select(next => 
                        (RelatedProjectViewModel)_viewModelLoader
                            .LoadViewModel<RelatedProjectViewModel.InData>(
                                new MvxViewModelRequest<RelatedProjectViewModel>(),
                                new RelatedProjectViewModel.InData(next, nameTitle, officialInChargeTitle, controlNumberTitle, next.GetStatusValue(_projectsRepository.Schema)),
                                null,
                                null))
                    .ToList());
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot get projects");
                return new ApiClientResponse<IList<RelatedProjectViewModel>, string>(e.Message);
            }
        }
    }
}
