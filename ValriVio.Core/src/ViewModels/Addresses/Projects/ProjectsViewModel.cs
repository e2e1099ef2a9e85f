using Acr.UserDialogs;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Services.UserAuth;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ProjectsViewModel : ViewModelBase<ProjectsViewModel.InData>
    {
        private readonly IUserAuthService _userAuthService;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IMvxViewModelLoader _viewModelLoader;

        private ProjectDetailsViewModel _detailsViewModel;
        private string _selectedDomain;
        private ICommand _selectDomainCommand;
        private ICommand _openAddressesCommand;
        private ICommand _replaceProjectModelCommand;

        public ProjectsListViewModel ListViewModel { get; }

        private string DesiredProjectKey { get; set; }

        public ProjectDetailsViewModel DetailsViewModel
        {
            get => _detailsViewModel;
            set
            {
                var oldValue = _detailsViewModel;
                if (SetProperty(ref _detailsViewModel, value))
                {
                    if (oldValue != null)
                    {
                        oldValue.PropertyChanged -= Handle_DetailsPropertyChanged;
                    }

                    if (_detailsViewModel != null)
                    {
                        _detailsViewModel.PropertyChanged += Handle_DetailsPropertyChanged;
                    }
                }
            }
        }

        public string SelectedDomain
        {
            get => _selectedDomain;
            set => SetProperty(ref _selectedDomain, value);
        }

        public ICommand SelectDomainCommand =>
            _selectDomainCommand ??= new ExtendedMvxAsyncCommand<string>(async newDomain =>
            {
                await SelectDomainAsync(newDomain);
            });

        public ICommand OpenAddressesCommand =>
            _openAddressesCommand ??= new ExtendedMvxAsyncCommand(async () =>
            {
                await this.NavigateAsync<AddressesViewModel>();
            });

        public ICommand ReplaceProjectModelCommand
        {
            [return: NotNull]
            get => _replaceProjectModelCommand ??= new ExtendedMvxAsyncCommand<ProjectModel>(async item =>
            {
                await ReplaceDetailsModelAsync(item);
            });
        }

        public ProjectsViewModel(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter, IExtendedUserDialogs dialogs, IUserAuthService userAuthService, ISettingsAdapter settingsAdapter, IMvxNavigationService navigationService, IMvxViewModelLoader viewModelLoader, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory) : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _userAuthService = userAuthService;
            _settingsAdapter = settingsAdapter;
            _viewModelLoader = viewModelLoader;

            _selectedDomain = _settingsAdapter.SeldenorDomain;

            ListViewModel = (ProjectsListViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectsListViewModel>(), null, null);
            ListViewModel.PropertyChanged += Handle_ListPropertyChanged;
        }

        public override void Prepare(InData parameter)
        {
            DesiredProjectKey = parameter?.ProjectKey;
        }

        public override Task Initialize()
        {
            ListViewModel.RefreshCommand.Execute(false);

            return base.Initialize();
        }

        private async Task SelectDomainAsync(string newDomain = null)
        {
            IsBusy = true;

            if (newDomain == null)
            {
                newDomain = await this.UpdateDomainAsync(_userAuthService);
            }

            if (!string.IsNullOrEmpty(newDomain) && SelectedDomain != newDomain)
            {
                SelectedDomain = newDomain;

                DetailsViewModel = null;
                ListViewModel.RefreshCommand.Execute(true);
            }

            IsBusy = false;
        }

        private void OpenDetails(ProjectItemViewModel item)
        {
            DetailsViewModel = (ProjectDetailsViewModel)_viewModelLoader.LoadViewModel(
                new MvxViewModelRequest<ProjectDetailsViewModel>(),
                new ProjectDetailsViewModel.InData(item.Model, ReplaceProjectModelCommand, SelectDomainCommand),
                null,
                null);
        }

        private Task ReplaceDetailsModelAsync(
#if NETCOREAPP || NET5_0 || NETSTANDARD2_1_OR_GREATER
            [DisallowNull]
#endif
            ProjectModel item)
        {
            var itemToSelect = ListViewModel.DisplayedProjects?.FirstOrDefault(next => next.Model.IsProjectEqual(item))?.Model;

            return DetailsViewModel?.ReloadAsync(itemToSelect ?? item);
        }

        private void Handle_ListPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ListViewModel.SelectedItem))
            {
                if (ListViewModel.SelectedItem != null)
                {
                    if (DetailsViewModel?.Model.IsProjectEqual(ListViewModel.SelectedItem.Model) == true)
                    {
                        return;
                    }

                    OpenDetails(ListViewModel.SelectedItem);
                }
                else
                {
                    DetailsViewModel = null;
                }

                SaveLastOpenedProject(ListViewModel.SelectedItem);
            }
            else if (e.PropertyName == nameof(ListViewModel.DisplayedProjects) && DesiredProjectKey != null)
            {
                var desiredItem = ListViewModel.DisplayedProjects?.FirstOrDefault(next => next.Model.ProjectKey == DesiredProjectKey);

                if (desiredItem != null)
                {
                    ListViewModel.SelectedItem = desiredItem;
                }

                DesiredProjectKey = null;
            }
        }

        private void Handle_DetailsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DetailsViewModel.Model))
            {
                if (DetailsViewModel.Model == null)
                {
                    return;
                }

                if (ListViewModel.DisplayedProjects == null)
                {
                    return;
                }

                var selectedListItem = ListViewModel.DisplayedProjects.FirstOrDefault(next => next.Model.IsProjectEqual(DetailsViewModel.Model));

                ListViewModel.SelectedItem = selectedListItem;
            }
            else if (e.PropertyName == nameof(DetailsViewModel.IsOfflineEnabled))
            {
                var selectedListItem = ListViewModel.DisplayedProjects.FirstOrDefault(next => next.Model.IsProjectEqual(DetailsViewModel.Model));

                if (selectedListItem != null)
                {
                    selectedListItem.IsOfflineEnabled = DetailsViewModel.IsOfflineEnabled;
                }
            }
        }

        private void SaveLastOpenedProject(ProjectItemViewModel item)
        {
            _settingsAdapter.LastOpenedProject = item?.Model.ProjectKey;
        }

        [MvvmCross.Preserve(AllMembers = true)]
        public class InData
        {
            public string ProjectKey { get; }

            public InData(string projectKey)
            {
                ProjectKey = projectKey;
            }
        }
    }
}
