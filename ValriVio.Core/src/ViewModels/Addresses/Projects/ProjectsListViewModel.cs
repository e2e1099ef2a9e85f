/*
 * Loads every project into a list and narrows it with a predicate built from the search text and a
 * list mode (all, active, main active). RefreshAsync fetches the list, cancelling any earlier
 * fetch, and reselects the last opened project. Any change to the list, the text or the mode
 * rebuilds FilterFunction, a predicate over list items. SetOfflineEnabledAsync is public so a
 * single project's offline flag can be toggled and a cache sync started.
 */
using Acr.UserDialogs;
using Xamarin.Essentials.Interfaces;
using Microsoft.Extensions.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.Models.API;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
  [MvvmCross.Preserve(AllMembers = true)]
  public class ProjectsListViewModel : ViewModelBase
  {
    private readonly IProjectsService _projectsService;
    private readonly IApiCacheSyncService _apiCacheSyncService;
    private readonly ISettingsAdapter _settingsAdapter;
    private readonly IConnectivity _connectivity;
    /// <summary>
    /// Belongs to the latest refresh and is replaced on each call, so an older refresh can detect
    /// that it was superseded.
    /// </summary>
    private CancellationTokenSource _refreshCancellationSource;
    private IList<ProjectItemViewModel> _displayedProjects;
    private ProjectItemViewModel _selectedItem;
    private ICommand _refreshCommand;
    private Func<object, bool> _filterFunction;
    private string _filterText;
    private ProjectsListMode _selectedMode;
    private string _selectedModeName;
    private ICommand _selectModeCommand;

    public ProjectsListViewModel(
      IProjectsService projectsService,
      IApiCacheSyncService apiCacheSyncService,
      ILocaleAdapter localeAdapter,
      ISettingsAdapter settingsAdapter,
      IConnectivity connectivity,
      IDeviceInfoAdapter deviceInfoAdapter,
      IExtendedUserDialogs dialogs,
      IMvxNavigationService navigationService,
      ILoggerFactory loggerFactory)
      : base(
          localeAdapter,
          deviceInfoAdapter,
          dialogs,
          navigationService,
          loggerFactory)
    {
      _projectsService = projectsService;
      _apiCacheSyncService = apiCacheSyncService;
      _settingsAdapter = settingsAdapter;
      _connectivity = connectivity;
      // The default mode and its label start in step, matching the "all projects" option in the
      // mode picker.
      _selectedMode = ProjectsListMode.Default;
      _selectedModeName = Resources["ProjectsPageDialogSelectModeAllProjects"];
    }

    public IList<ProjectItemViewModel> DisplayedProjects
    {
      get => _displayedProjects;
      // A new list also rebuilds the predicate, so filtering is recomputed for the new items.
      set
      {
        if (SetProperty(ref _displayedProjects, value))
        {
          InvalidateFilterFunction();
        }
      }
    }

    public ProjectItemViewModel SelectedItem
    {
      get => _selectedItem;
      set => SetProperty(ref _selectedItem, value);
    }

    public ICommand RefreshCommand => _refreshCommand
      ?? (_refreshCommand = new MvxAsyncCommand<bool>(RefreshAsync));

    public Func<object, bool> FilterFunction
    {
      get => _filterFunction;
      set => SetProperty(ref _filterFunction, value);
    }

    public string FilterText
    {
      get => _filterText;
      set
      {
        if (SetProperty(ref _filterText, value))
        {
          InvalidateFilterFunction();
        }
      }
    }

    public ProjectsListMode SelectedMode
    {
      get => _selectedMode;
      set
      {
        if (SetProperty(ref _selectedMode, value))
        {
          InvalidateFilterFunction();
        }
      }
    }

    public string SelectedModeName
    {
      get => _selectedModeName;
      private set => SetProperty(ref _selectedModeName, value);
    }

    public ICommand SelectModeCommand => _selectModeCommand
      ?? (_selectModeCommand = new MvxAsyncCommand(SelectListModeAsync));

    /// <summary>
    /// The item's flag changes first so the row updates at once. A sync is started only when
    /// enabling.
    /// </summary>
    public async Task SetOfflineEnabledAsync(ProjectItemViewModel item, bool enabled)
    {
      item.IsOfflineEnabled = enabled;
      await _apiCacheSyncService.SetOfflineEnabledAsync(item.Model, enabled);

      if (enabled)
      {
        await NavigationService.StartCacheSyncAsync(_settingsAdapter, _connectivity, item.Model);
      }
    }

    private async Task RefreshAsync(bool clearList = false)
    {
      // Cancels any refresh still in flight; its token is passed to the service and checked again
      // after the await.
      _refreshCancellationSource?.Cancel();
      _refreshCancellationSource = new CancellationTokenSource();
      var token = _refreshCancellationSource.Token;

      IsBusy = true;

      if (clearList)
      {
        DisplayedProjects = null;
      }

      var response = await _projectsService.GetAllProjectsAsync(token);

      // A superseded refresh returns without touching IsBusy or the list, leaving both to the
      // newer refresh.
      if (token.IsCancellationRequested)
      {
        return;
      }

      IsBusy = false;

      if (response.IsOk)
      {
        DisplayedProjects = response.Data;
        var lastProject = _settingsAdapter.LastOpenedProject;
        if (lastProject != null)
        {
          // Reselects the item whose ProjectKey equals the stored last-opened key; if none
          // matches, SelectedItem becomes null.
          SelectedItem = DisplayedProjects?.FirstOrDefault(x => x.Model.ProjectKey == lastProject);
        }
      }
      else if (response.HasError)
      {
        // A response that is neither OK nor carrying an error changes nothing and shows no
        // message.
        ShowError(string.Format(Resources["ProjectsPageErrorGettingList"], response.Error));
      }
    }

    private async Task SelectListModeAsync()
    {
      var all = Resources["ProjectsPageDialogSelectModeAllProjects"];
      var active = Resources["ProjectsPageDialogSelectModeActive"];
      var activeMain = Resources["ProjectsPageDialogSelectModeActiveMain"];
      var selected = await Dialogs.ActionSheetAsync(Resources["ProjectsPageDialogSelectModeTitle"]
        , Resources["ProjectsPageDialogSelectModeCancel"]
        , null
        , null
        , all, active, activeMain);
      // The action sheet returns the chosen label, so matching is by string; the cancel label
      // matches none and leaves mode and name unchanged. The name is set before the mode, so the
      // label is already current when the mode change rebuilds the filter.
      if (selected == all)
      {
        SelectedModeName = all;
        SelectedMode = ProjectsListMode.Default;
      }
      else if (selected == active)
      {
        SelectedModeName = active;
        SelectedMode = ProjectsListMode.Active;
      }
      else if (selected == activeMain)
      {
        SelectedModeName = activeMain;
        SelectedMode = ProjectsListMode.ActiveMain;
      }
    }

    /// <summary>
    /// Picks one of four predicates so no unneeded check runs per item. Text and mode are copied
    /// into locals and captured, so each predicate keeps the values it was built with. Example:
    /// empty text with mode Active gives a predicate returning IsActive alone, while "ab" with
    /// ActiveMain needs both IsMainActive and Apply("ab").
    /// </summary>
    private void InvalidateFilterFunction()
    {
      var filter = FilterText;
      var mode = SelectedMode;
      if (string.IsNullOrEmpty(filter) && mode == ProjectsListMode.Default)
      {
        FilterFunction = (arg) =>
        {
          return true;
        };
        return;
      }

      if (mode == ProjectsListMode.Default)
      {
        FilterFunction = (arg) =>
        {
          // Items must implement IFilterable; any other object throws InvalidCastException.
          return ((IFilterable)arg).Apply(filter);
        };
        return;
      }

      if (string.IsNullOrEmpty(filter))
      {
        FilterFunction = (arg) =>
        {
          // Needs ProjectItemViewModel items, and returns false for any mode other than the two
          // handled here.
          switch (mode)
          {
            case ProjectsListMode.Active:
              return ((ProjectItemViewModel)arg).IsActive;
            case ProjectsListMode.ActiveMain:
              return ((ProjectItemViewModel)arg).IsMainActive;
            default:
              return false;
          }
        };
        return;
      }

      FilterFunction = (arg) =>
      {
        switch (mode)
        {
          case ProjectsListMode.Active:
            return ((ProjectItemViewModel)arg).IsActive && ((IFilterable)arg).Apply(filter);
          case ProjectsListMode.ActiveMain:
            return ((ProjectItemViewModel)arg).IsMainActive && ((IFilterable)arg).Apply(filter);
          default:
            return false;
        }
      };
    }
  }
}
