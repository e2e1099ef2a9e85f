/*
 * Shows the details of one address entry and lets the user move between related entries without
 * leaving the view. Prepare stores the entry and the parent's domain command, and Initialize then
 * runs RefreshAsync. RefreshAsync loads the details and the documents browser in parallel and
 * publishes every section with one batch of change notifications. Opening a person or main contact
 * calls ReloadAsync, which swaps Model in place, clears the old sections and refreshes. Projects,
 * documents and the project list are reached through navigation instead. Offline caching is
 * toggled per entry through the cache service, and a domain change closes this view and hands the
 * new domain to the parent's command.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Extensions;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Services.Addresses;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Addresses.Documents;
using ValriVio.Core.ViewModels.Addresses.Projects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.ViewModels.Addresses
{
    [Preserve(AllMembers = true)]
    public class AddressDetailsViewModel : ViewModelBase<AddressDetailsViewModel.InData>, IDetailsHeaderViewModel
    {
        private readonly IUserAuthService _userAuthService;
        private readonly IAddressesService _addressesService;
        private readonly IAddressDocumentsService _addressDocumentService;
        private readonly IApiCacheSyncService _apiCacheService;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IConnectivity _connectivity;

        private IAddressItemModel _model;
        private string _title;
        private string _firstLetter;
        private System.Drawing.Color _initialsBackgroundColor;
        private System.Drawing.Color _initialsColor;
        private string _pictureBase64;
        private IList<AddressDetailItemViewModel> _details;
        private string _note;
        private IList<AddressDetailPersonViewModel> _persons;
        private ICommand _openPersonCommand;
        private ICommand _openProjectCommand;
        private IList<AddressDetailMainContactViewModel> _mainContacts;
        private ICommand _openMainContactCommand;
        private IList<RelatedProjectViewModel> _projects;
        private AddressDocumentsBrowserViewModel _documentsBrowserViewModel;
        private ICommand _openDocumentsCommand;
        private ICommand _refreshCommand;
        private bool _isShowDocuments;
        private ICommand _openProjectsCommand;
        private string _selectedDomain;
        private bool _isOfflineEnabled;
        private ICommand _toggleOfflineCommand;
        private ICommand _selectDomainCommand;

        public System.Globalization.CultureInfo CultureInfo => LocaleAdapter.CurrentCultureInfo;

        public IAddressItemModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string FirstLetter
        {
            get => _firstLetter;
            set => SetProperty(ref _firstLetter, value);
        }

        public System.Drawing.Color InitialsBackgroundColor
        {
            get => _initialsBackgroundColor;
            set => SetProperty(ref _initialsBackgroundColor, value);
        }

        public System.Drawing.Color InitialsColor
        {
            get => _initialsColor;
            set => SetProperty(ref _initialsColor, value);
        }

        public string PictureBase64
        {
            get => _pictureBase64;
            set => SetProperty(ref _pictureBase64, value);
        }

        public IList<AddressDetailItemViewModel> Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }

        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }

        public IList<AddressDetailPersonViewModel> Persons
        {
            get => _persons;
            set => SetProperty(ref _persons, value);
        }

        /// <summary>
        /// Does not navigate; it reloads this same view model with the chosen person's entry
        /// through ReloadAsync.
        /// </summary>
        public ICommand OpenPersonCommand
            => _openPersonCommand ?? (_openPersonCommand = new MvxAsyncCommand<AddressDetailPersonViewModel>(OpenPersonAsync));

        /// <summary>
        /// The command's type argument picks the OpenPersonAsync overload that takes a
        /// RelatedProjectViewModel. That overload navigates to ProjectsViewModel with the project
        /// key instead of reloading this view.
        /// </summary>
        public ICommand OpenProjectCommand
            => _openProjectCommand ?? (_openProjectCommand = new MvxAsyncCommand<RelatedProjectViewModel>(OpenPersonAsync));
        

        public IList<AddressDetailMainContactViewModel> MainContacts
        {
            get => _mainContacts;
            set => SetProperty(ref _mainContacts, value);
        }

        public ICommand OpenMainContactCommand
            => _openMainContactCommand ?? (_openMainContactCommand = new MvxAsyncCommand<AddressDetailMainContactViewModel>(OpenMainContactAsync));

        public IList<RelatedProjectViewModel> Projects
        {
            get => _projects;
            set => SetProperty(ref _projects, value);
        }

        public AddressDocumentsBrowserViewModel DocumentsBrowserViewModel
        {
            get => _documentsBrowserViewModel;
            set => SetProperty(ref _documentsBrowserViewModel, value);
        }

        /// <summary>
        /// Does nothing while DocumentsBrowserViewModel is null, which is the case until
        /// RefreshAsync gets documents data and again right after ReloadAsync clears it.
        /// </summary>
        public ICommand OpenDocumentsCommand
            => _openDocumentsCommand ?? (_openDocumentsCommand = new MvxAsyncCommand(OpenDocumentsAsync));

        public ICommand RefreshCommand
            => _refreshCommand ?? (_refreshCommand = new MvxAsyncCommand(RefreshAsync));

        public bool IsShowDocuments
        {
            get => _isShowDocuments;
            set => SetProperty(ref _isShowDocuments, value);
        }

        /// <summary>
        /// Opens the project list with no input data, unlike OpenProjectCommand, which passes one
        /// project key.
        /// </summary>
        public ICommand OpenProjectsCommand
            => _openProjectsCommand ?? (_openProjectsCommand = new ExtendedMvxAsyncCommand(async () =>
            {
                await NavigateAsync<Projects.ProjectsViewModel>();
            }));

        public string SelectedDomain
        {
            get => _selectedDomain;
            private set => SetProperty(ref _selectedDomain, value);
        }

        public bool IsOfflineEnabled
        {
            get => _isOfflineEnabled;
            private set => SetProperty(ref _isOfflineEnabled, value);
        }

        /// <summary>
        /// Flips the current value; SetOfflineEnabledAsync updates the property, stores the flag
        /// and, when turning it on, starts the cache sync.
        /// </summary>
        public ICommand ToggleOfflineCommand
            => _toggleOfflineCommand ?? (_toggleOfflineCommand = new ExtendedMvxAsyncCommand(async () =>
            {
                await SetOfflineEnabledAsync(enabled: !IsOfflineEnabled);
            }));

        /// <summary>
        /// Comes from InData in Prepare. SelectDomainAsync executes it with the new domain string
        /// after this view has closed.
        /// </summary>
        public ICommand ParentSelectDomainCommand { get; private set; }

        public ICommand SelectDomainCommand
            => _selectDomainCommand ?? (_selectDomainCommand = new ExtendedMvxAsyncCommand(SelectDomainAsync));

        public AddressDetailsViewModel(
            IUserAuthService userAuthService,
            IAddressesService addressesService,
            IAddressDocumentsService addressDocumentService,
            IApiCacheSyncService apiCacheService,
            ILocaleAdapter localeAdapter,
            ISettingsAdapter settingsAdapter,
            IConnectivity connectivity,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            IMvxViewModelLoader viewModelLoader,
            Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _userAuthService = userAuthService;
            _addressesService = addressesService;
            _addressDocumentService = addressDocumentService;
            _apiCacheService = apiCacheService;
            _viewModelLoader = viewModelLoader;
            _settingsAdapter = settingsAdapter;
            _connectivity = connectivity;
            
            // Read once at construction, and nothing here updates it later, so a settings change
            // only shows after a new instance is created.
            _isShowDocuments = _settingsAdapter.IsDocumentsAllowed;
            // Taken from settings at construction; the setter is private and nothing in this class
            // assigns it again.
            _selectedDomain = _settingsAdapter.SeldenorDomain;
        }

        /// <summary>
        /// Runs before Initialize, so Model and the title are in place before the first
        /// RefreshAsync reads them. A null parameter throws.
        /// </summary>
        public override void Prepare(InData parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            Model = parameter.Model;
            ParentSelectDomainCommand = parameter.SelectDomainCommand;

            UpdateTitle();
        }

        public async override Task Initialize()
        {
            await base.Initialize();
            // The first load happens here, after base initialization, using the Model set in
            // Prepare.
            await RefreshAsync();
        }

        /// <summary>
        /// Shows a different entry in this same view model. Every section is nulled first because
        /// RefreshAsync only overwrites a section when the new response has data for it; without
        /// this, the previous entry's note or persons could stay on screen. Setting Model raises a
        /// change that a listener on PropertyChanged can use to follow the new entry.
        /// </summary>
        private Task ReloadAsync([DisallowNull] IAddressItemModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            Model = model;

            UpdateTitle();

            PictureBase64 = null;
            Details = null;
            Note = null;
            Persons = null;
            MainContacts = null;
            Projects = null;
            DocumentsBrowserViewModel = null;

            return RefreshAsync();
        }

        /// <summary>
        /// Model must already be set. The background color is derived from the title text, so the
        /// same displayed name always gets the same color. The initials text color is the contrast
        /// of that background.
        /// </summary>
        private void UpdateTitle()
        {
            Title = Model.GetDisplayedName();
            FirstLetter = Model.GetCharacterGroup().ToString();

            InitialsBackgroundColor = Title.GetUniqueColor();
            InitialsColor = InitialsBackgroundColor.GetContrastColor();
        }

        /// <summary>
        /// The offline flag is awaited first. Details and documents are then requested together,
        /// and both finish before the .Result reads below, so those reads do not block.
        /// </summary>
        private async Task RefreshAsync()
        {
            IsBusy = true;
            IsOfflineEnabled = await _apiCacheService.IsOfflineEnabledAsync(Model);

            var detailsTask = _addressesService.GetDetailsAsync(Model);
            var documentsTask = _addressDocumentService.LoadDocumentsViewModelAsync(Model, _viewModelLoader, Title);

            await Task.WhenAll(detailsTask, documentsTask);

            var detailsResponse = detailsTask.Result;
            var documentsResponse = documentsTask.Result;

            // Only the first error is kept, because each failure uses ??=. The checks run in the
            // order picture, note, persons, projects, main contacts, details, then documents. For
            // example, if both the note and the documents fail, the toast shows the note's error.
            string errorMessage = null;

            // Values go straight into backing fields without raising notifications. A section that
            // has neither data nor error keeps whatever value it had before.
            if (detailsResponse.HasData)
            {
                if (detailsResponse.Data.Picture.HasData)
                    _pictureBase64 = detailsResponse.Data.Picture.Data;
                else if (detailsResponse.Data.Picture.HasError)
                    errorMessage ??= detailsResponse.Data.Picture.Error;

                if (detailsResponse.Data.Note.HasData)
                    _note = detailsResponse.Data.Note.Data;
                else if (detailsResponse.Data.Note.HasError)
                    errorMessage ??= detailsResponse.Data.Note.Error;

                if (detailsResponse.Data.Persons.HasData)
                    _persons = detailsResponse.Data.Persons.Data;
                else if (detailsResponse.Data.Persons.HasError)
                    errorMessage ??= detailsResponse.Data.Persons.Error;

                if (detailsResponse.Data.Projects.HasData)
                    _projects = detailsResponse.Data.Projects.Data;
                else if (detailsResponse.Data.Projects.HasError)
                    errorMessage ??= detailsResponse.Data.Projects.Error;

                if (detailsResponse.Data.MainContacts.HasData)
                    _mainContacts = detailsResponse.Data.MainContacts.Data;
                else if (detailsResponse.Data.MainContacts.HasError)
                    errorMessage ??= detailsResponse.Data.MainContacts.Error;

                if (detailsResponse.Data.Details.HasData)
                    _details = detailsResponse.Data.Details.Data;
                else if (detailsResponse.Data.Details.HasError)
                    errorMessage ??= detailsResponse.Data.Details.Error;
            }
            else if (detailsResponse.HasError)
                errorMessage ??= detailsResponse.Error;

            if (documentsResponse.HasData)
                _documentsBrowserViewModel = documentsResponse.Data;
            else if (documentsResponse.HasError)
                errorMessage ??= documentsResponse.Error;

            // At most one toast per refresh, however many sections failed.
            if (errorMessage != null)
                Dialogs.ErrorToast(string.Format(Resources["AddressesPageErrorLoadDetails"], errorMessage));

            // A single batch of notifications after every field is written, so bindings read a
            // complete state rather than one section at a time.
            RaisePropertiesChanged(nameof(PictureBase64),
                                   nameof(Details),
                                   nameof(Note),
                                   nameof(Persons),
                                   nameof(MainContacts),
                                   nameof(Projects),
                                   nameof(DocumentsBrowserViewModel));
            IsBusy = false;
        }

        /// <summary>
        /// Stays in this view; the selected person's entry replaces the current one.
        /// </summary>
        private Task OpenPersonAsync(AddressDetailPersonViewModel item)
        {
            return ReloadAsync(item.Model);
        }

        private Task OpenMainContactAsync(AddressDetailMainContactViewModel item)
        {
            return ReloadAsync(item.Model);
        }

        private Task OpenPersonAsync(RelatedProjectViewModel item)
        {
            return NavigationService.Navigate<ProjectsViewModel, ProjectsViewModel.InData>(new ProjectsViewModel.InData(item.ProjectKey));
        }

        private Task OpenDocumentsAsync()
        {
            var documentsBrowserVM = DocumentsBrowserViewModel;
            if (documentsBrowserVM == null)
                return Task.CompletedTask;

            return NavigationService.Navigate(documentsBrowserVM);
        }

        /// <summary>
        /// IsOfflineEnabled changes before the service call, so listeners such as the parent list
        /// row see the new state at once. The cache sync starts only when enabling; disabling just
        /// stores the flag.
        /// </summary>
        private async Task SetOfflineEnabledAsync(bool enabled)
        {
            IsOfflineEnabled = enabled;

            await _apiCacheService.SetOfflineEnabledAsync(Model, enabled);

            if (enabled == true)
                await NavigationService.StartCacheSyncAsync(_settingsAdapter, _connectivity, Model);
        }

        /// <summary>
        /// A null or empty result leaves this view open and changes nothing. Otherwise this view
        /// closes first, and then the parent's command runs with the new domain.
        /// </summary>
        private async Task SelectDomainAsync()
        {
            var newDomain = await this.UpdateDomainAsync(_userAuthService);

            if (!string.IsNullOrEmpty(newDomain))
            {
                await CloseAsync();
                ParentSelectDomainCommand.Execute(newDomain);
            }
        }

        /// <summary>
        /// Both values are required, and the constructor throws on null. The command is how the
        /// parent receives a domain picked from within the details.
        /// </summary>
        public class InData
        {
            public IAddressItemModel Model { get; }
            public ICommand SelectDomainCommand { get; }

            public InData([DisallowNull] IAddressItemModel model, [DisallowNull] ICommand selectDomainCommand)
            {
                Model = model ?? throw new ArgumentNullException(nameof(model));
                SelectDomainCommand = selectDomainCommand ?? throw new ArgumentNullException(nameof(selectDomainCommand));
            }
        }
    }
}
