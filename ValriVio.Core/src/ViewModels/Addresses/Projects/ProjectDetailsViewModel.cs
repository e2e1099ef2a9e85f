/*
 * Drives a project's detail screen. Prepare takes the project and two parent commands from InData
 * and derives the header title, initial letter and colours. Initialize then runs RefreshAsync,
 * which loads the project details and the documents browser in parallel and fills the lists.
 * ReloadAsync switches to another project by clearing the lists before refreshing, so the screen
 * does not mix two projects' data. The offline toggle stores the flag through the cache service
 * and starts a cache sync only when it is turned on, and choosing a new domain closes this screen
 * and hands the domain to the parent's command.
 */
using Acr.UserDialogs;
using Xamarin.Essentials.Interfaces;
using Microsoft.Extensions.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.ViewModels.Addresses.Documents;
using ValriVio.Core.Services.UserAuth;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
  [MvvmCross.Preserve(AllMembers = true)]
  public class ProjectDetailsViewModel : ViewModelBase<ProjectDetailsViewModel.InData>, IDetailsHeaderViewModel
  {
    private readonly IUserAuthService _userAuthService;
    private readonly IProjectsService _projectsService;
    private readonly IAddressDocumentsService _addressDocumentsService;
    private readonly IApiCacheSyncService _apiCacheService;
    private readonly IMvxViewModelLoader _viewModelLoader;
    private readonly ISettingsAdapter _settingsAdapter;
    private readonly IConnectivity _connectivity;

    private ProjectModel _model;
    private string _title;
    private string _firstLetter;
    private Color _initialsBackgroundColor;
    private Color _initialsColor;
    private IList<ProjectDetailItemViewModel> _details;
    private IList<ProjectAddressesViewModel> _addresses;
    private IList<RelatedProjectViewModel> _objects;
    private AddressDocumentsBrowserViewModel _documentsBrowserViewModel;
    private ICommand _openAddressCommand;
    private ICommand _openProjectCommand;
    private ICommand _openDocumentsCommand;
    private ICommand _refreshCommand;
    private ICommand _openAddressesCommand;
    private string _selectedDomain;
    private bool _isOfflineEnabled;
    private ICommand _toggleOfflineCommand;
    private ICommand _selectDomainCommand;

    public ProjectDetailsViewModel(IUserAuthService userAuthService,
      IProjectsService projectsService,
      IAddressDocumentsService addressDocumentsService,
      IApiCacheSyncService apiCacheService,
      ILocaleAdapter localeAdapter,
      IDeviceInfoAdapter deviceInfoAdapter,
      IExtendedUserDialogs dialogs,
      ISettingsAdapter settingsAdapter,
      IConnectivity connectivity,
      IMvxNavigationService navigationService,
      IMvxViewModelLoader viewModelLoader,
      ILoggerFactory loggerFactory)
      : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
    {
      _userAuthService = userAuthService;
      _projectsService = projectsService;
      _addressDocumentsService = addressDocumentsService;
      _apiCacheService = apiCacheService;
      _settingsAdapter = settingsAdapter;
      _connectivity = connectivity;
      _viewModelLoader = viewModelLoader;
      // Starts from the domain held in settings at construction time.
      _selectedDomain = settingsAdapter.SeldenorDomain;
    }

    public CultureInfo CultureInfo => LocaleAdapter.CurrentCultureInfo;

    public ProjectModel Model
    {
      get => _model;
      set => SetProperty(ref _model, value);
    }

    public bool IsShowDocuments { get; } = true;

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

    public Color InitialsBackgroundColor
    {
      get => _initialsBackgroundColor;
      set => SetProperty(ref _initialsBackgroundColor, value);
    }

    public Color InitialsColor
    {
      get => _initialsColor;
      set => SetProperty(ref _initialsColor, value);
    }

    public string? PictureBase64 { get; }

    public IList<ProjectDetailItemViewModel> Details
    {
      get => _details;
      set => SetProperty(ref _details, value);
    }

    public IList<ProjectAddressesViewModel> Addresses
    {
      get => _addresses;
      set => SetProperty(ref _addresses, value);
    }

    public IList<RelatedProjectViewModel> Objects
    {
      get => _objects;
      set => SetProperty(ref _objects, value);
    }

    public AddressDocumentsBrowserViewModel DocumentsBrowserViewModel
    {
      get => _documentsBrowserViewModel;
      set => SetProperty(ref _documentsBrowserViewModel, value);
    }

    /// <summary>
    /// Commands are created on first access and cached in their fields, so every later read returns
    /// the same instance.
    /// </summary>
    public ICommand OpenAddressCommand => _openAddressCommand
        ?? (_openAddressCommand = new MvxAsyncCommand<ProjectAddressesViewModel>(OpenAddressAsync));

    public ICommand OpenProjectCommand => _openProjectCommand
        ?? (_openProjectCommand = new MvxCommand<RelatedProjectViewModel>(OpenRelatedProject));

    /// <summary>
    /// Copied from InData in Prepare and null until then; the parent uses it to receive a
    /// replacement model.
    /// </summary>
    public ICommand? ParentReplaceModelCommand { get; private set; }

    public ICommand OpenDocumentsCommand => _openDocumentsCommand
        ?? (_openDocumentsCommand = new MvxAsyncCommand(OpenDocumentsAsync));

    public ICommand RefreshCommand => _refreshCommand
        ?? (_refreshCommand = new MvxAsyncCommand(RefreshAsync));

    public ICommand OpenAddressesCommand => _openAddressesCommand
      ??= new ExtendedMvxAsyncCommand(async () =>
      {
        await NavigateAsync<AddressesViewModel>();
      });

    public string? SelectedDomain
    {
      get => _selectedDomain;
      private set => SetProperty(ref _selectedDomain, value);
    }

    public bool IsOfflineEnabled
    {
      get => _isOfflineEnabled;
      private set => SetProperty(ref _isOfflineEnabled, value);
    }

    public ICommand ToggleOfflineCommand => _toggleOfflineCommand
      ??= new ExtendedMvxAsyncCommand(async () =>
      {
        await SetOfflineEnabledAsync(!IsOfflineEnabled);
      });

    public ICommand? ParentSelectDomainCommand { get; private set; }

    public ICommand SelectDomainCommand => _selectDomainCommand
      ??= new ExtendedMvxAsyncCommand(SelectDomainAsync);

    /// <summary>
    /// Must run before Initialize, because RefreshAsync and UpdateTitle both read Model.
    /// </summary>
    public override void Prepare(InData parameter)
    {
      if (parameter is null)
      {
        throw new ArgumentNullException(nameof(parameter));
      }

      // Model is assigned before UpdateTitle, which reads it.
      Model = parameter.Model;

      ParentReplaceModelCommand = parameter.ReplaceModelCommand;
      ParentSelectDomainCommand = parameter.SelectDomainCommand;

      UpdateTitle();
    }

    public override async Task Initialize()
    {
      await base.Initialize();

      // Skips the first load if another refresh has already set IsBusy.
      if (!IsBusy)
      {
        await RefreshAsync();
      }
    }

    public Task ReloadAsync([DisallowNull] ProjectModel model)
    {
      // A null model throws before any state changes, so the old project stays on screen.
      Model = model ?? throw new ArgumentNullException(nameof(model));

      UpdateTitle();

      // Clearing first keeps the previous project's lists from showing. RefreshAsync assigns only
      // the parts that come back with data, so a part that fails for the new project stays null.
      Details = null;
      Addresses = null;
      Objects = null;
      DocumentsBrowserViewModel = null;
      return RefreshAsync();
    }

    /// <summary>
    /// Each value feeds the next: the background colour is derived from Title, and the text colour
    /// is the contrast of that background, so these assignments must stay in this order.
    /// </summary>
    private void UpdateTitle()
    {
      Title = Model.GetDisplayedName();
      FirstLetter = Model.GetCharacterGroup().ToString();
      InitialsBackgroundColor = Title.GetUniqueColor();
      InitialsColor = InitialsBackgroundColor.GetContrastColor();
    }

    private async Task RefreshAsync()
    {
      IsBusy = true;

      // The offline flag is read before the loads start, so the toggle shows its state while
      // details are still loading.
      IsOfflineEnabled = await _apiCacheService.IsOfflineEnabledAsync(Model);

      // Both requests start before either is awaited, so the wait is the slower of the two; the
      // .Result reads below do not block because WhenAll has already completed both tasks.
      var detailsTask = _projectsService.GetDetailsAsync(Model, default);
      var documentsTask = _addressDocumentsService.LoadDocumentsViewModelAsync(Model, _viewModelLoader, Title);
      await Task.WhenAll(detailsTask, documentsTask);
      var detailsResponse = detailsTask.Result;
      var documentsResponse = documentsTask.Result;
      // Only the first error is kept, checked in the order details, addresses, related projects,
      // whole-details response, documents, so a refresh shows at most one toast.
      string? error = null;
      if (detailsResponse.HasData)
      {
        if (detailsResponse.Data!.Details.HasData)
        {
          // Backing fields are written without change notifications. A part without data keeps its
          // earlier value, and the single RaisePropertiesChanged below notifies all four at once.
          _details = detailsResponse.Data.Details.Data;
        }
        else if (detailsResponse.Data.Details.HasError && error == null)
        {
          error = detailsResponse.Data.Details.Error;
        }

        if (detailsResponse.Data.Addresses.HasData)
        {
          _addresses = detailsResponse.Data.Addresses.Data;
        }
        else if (detailsResponse.Data.Addresses.HasError && error == null)
        {
          error = detailsResponse.Data.Addresses.Error;
        }

        if (detailsResponse.Data.RelatedProjects.HasData)
        {
          _objects = detailsResponse.Data.RelatedProjects.Data;
        }
        else if (detailsResponse.Data.RelatedProjects.HasError && error == null)
        {
          error = detailsResponse.Data.RelatedProjects.Error;
        }
      }
      else if (detailsResponse.HasError && error == null)
      {
        error = detailsResponse.Error;
      }

      if (documentsResponse.HasData)
      {
        _documentsBrowserViewModel = documentsResponse.Data;
      }
      else if (documentsResponse.HasError && error == null)
      {
        error = documentsResponse.Error;
      }

      if (error != null)
      {
        // The error text is the only format argument passed to the localized message.
        Dialogs.ErrorToast(string.Format(Resources["ProjectsPageErrorLoadDetails"], error));
      }

      RaisePropertiesChanged(nameof(Details)
        , nameof(Addresses)
        , nameof(Objects)
        , nameof(DocumentsBrowserViewModel));

      // IsBusy is cleared only after the notifications have been raised.
      IsBusy = false;
    }

    private void OpenRelatedProject([DisallowNull] RelatedProjectViewModel item)
    {
    }

    private Task OpenAddressAsync(ProjectAddressesViewModel item)
    {
      // The address screen is opened with just the address number from the selected row.
      return NavigationService.Navigate<AddressesViewModel, AddressesViewModel.InData>(
        new AddressesViewModel.InData(item.AddressNr));
    }

    private Task OpenDocumentsAsync()
    {
      // Does nothing until a refresh has produced a documents browser.
      return DocumentsBrowserViewModel is null
        ? Task.CompletedTask
        : NavigationService.Navigate(DocumentsBrowserViewModel);
    }

    /// <summary>
    /// The flag is set before the cache call so the toggle changes at once. Enabling also starts a
    /// cache sync for this project; disabling only stores the flag.
    /// </summary>
    private async Task SetOfflineEnabledAsync(bool enabled)
    {
      IsOfflineEnabled = enabled;
      await _apiCacheService.SetOfflineEnabledAsync(Model, enabled);

      if (enabled)
      {
        await NavigationService.StartCacheSyncAsync(_settingsAdapter, _connectivity, Model);
      }
    }

    private async Task SelectDomainAsync()
    {
      // A null or empty result means no new domain was picked, and the screen stays open.
      var newDomain = await this.UpdateDomainAsync(_userAuthService);
      if (!string.IsNullOrEmpty(newDomain))
      {
        // This screen closes first, then the parent's command receives the domain. The command is
        // non-null here because InData rejects null commands and Prepare copies it.
        await CloseAsync();
        ParentSelectDomainCommand!.Execute(newDomain);
      }
    }

    /// <summary>
    /// Navigation parameter. Its constructor rejects every null argument with
    /// ArgumentNullException, which lets the view model use the model and commands without null
    /// checks.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class InData
    {
      public InData([DisallowNull] ProjectModel model,
        [DisallowNull] ICommand replaceModelCommand,
        [DisallowNull] ICommand selectDomainCommand)
      {
        Model = model ?? throw new ArgumentNullException(nameof(model));
        ReplaceModelCommand = replaceModelCommand ?? throw new ArgumentNullException(nameof(replaceModelCommand));
        SelectDomainCommand = selectDomainCommand ?? throw new ArgumentNullException(nameof(selectDomainCommand));
      }

      [NotNull]
      public ProjectModel Model { get; }

      [NotNull]
      public ICommand ReplaceModelCommand { get; }

      [NotNull]
      public ICommand SelectDomainCommand { get; }
    }
  }
}
