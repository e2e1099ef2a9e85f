/*
 * Coordinates the address list and the detail pane on one screen. The list view model is loaded in
 * the constructor, and changes to its SelectedItem decide which AddressDetailsViewModel is shown.
 * The detail view model's Model and IsOfflineEnabled changes are pushed back into the list's
 * selection and rows. An optional address number from InData selects a row the first time the
 * displayed contacts arrive. The selected domain is held here, and changing it drops the detail
 * pane and forces the list to reload.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Extensions;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Services.UserAuth;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.Addresses
{
    [Preserve(AllMembers = true)]
    public class AddressesViewModel : ViewModelBase<AddressesViewModel.InData>
    {
        private readonly IUserAuthService _userAuthService;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IMvxViewModelLoader _viewModelLoader;

        private AddressDetailsViewModel _detailsViewModel;
        private string _selectedDomain;
        private ICommand _selectDomainCommand;
        private ICommand _openProjectsCommand;

        public AdressesListViewModel ListViewModel { get; }
        private long? DesiredAddressNr { get; set; }

        /// <summary>
        /// The PropertyChanged subscription moves from the old detail view model to the new one
        /// only when SetProperty reports a real change, so the handler always follows the current
        /// detail view model.
        /// </summary>
        public AddressDetailsViewModel DetailsViewModel
        {
            get => _detailsViewModel;
            set
            {
                var oldValue = _detailsViewModel;
                if (SetProperty(ref _detailsViewModel, value))
                {
                    if (oldValue != null)
                        oldValue.PropertyChanged -= Handle_DetailsPropertyChanged;

                    if (_detailsViewModel != null)
                        _detailsViewModel.PropertyChanged += Handle_DetailsPropertyChanged;
                }
            }
        }

        public string SelectedDomain
        {
            get => _selectedDomain;
            set => SetProperty(ref _selectedDomain, value);
        }

        public ICommand SelectDomainCommand
            => _selectDomainCommand ?? (_selectDomainCommand = new ExtendedMvxAsyncCommand<string>(async newDomain => await SelectDomainAsync(newDomain)));

        public ICommand OpenProjectsCommand
        => _openProjectsCommand ?? (_openProjectsCommand = new ExtendedMvxAsyncCommand(async () =>
        {
            await NavigateAsync<Projects.ProjectsViewModel>();
        }));

        public AddressesViewModel(ILocaleAdapter localeAdapter,
                                  IDeviceInfoAdapter deviceInfoAdapter,
                                  IExtendedUserDialogs dialogs,
                                  IUserAuthService userAuthService,
                                  ISettingsAdapter settingsAdapter,
                                  IMvxNavigationService navigationService,
                                  IMvxViewModelLoader viewModelLoader,
                                  Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _userAuthService = userAuthService;
            _settingsAdapter = settingsAdapter;
            _viewModelLoader = viewModelLoader;

            _selectedDomain = _settingsAdapter.SeldenorDomain;

            // Loaded directly with no parameters rather than through navigation, and subscribed
            // for the lifetime of this view model.
            ListViewModel = (AdressesListViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AdressesListViewModel>(), null, null);
            ListViewModel.PropertyChanged += Handle_ListPropertyChanged;
        }

        public override void Prepare(InData parameter)
        {
            // A null parameter is allowed and means no address is preselected.
            DesiredAddressNr = parameter?.AddressNr;
        }

        public override Task Initialize()
        {
            // Starts loading the list before base initialization. It passes false here, while a
            // domain change passes true.
            ListViewModel.RefreshCommand.Execute(false);

            return base.Initialize();
        }

        private void OpenDetails(AddressItemViewModel item)
        {
            // Every new selection builds a fresh detail view model. It gets SelectDomainCommand,
            // so a domain picked inside the details comes back to SelectDomainAsync here.
            DetailsViewModel = (AddressDetailsViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDetailsViewModel>(), new AddressDetailsViewModel.InData(item.Model, SelectDomainCommand), null, null);
        }

        /// <summary>
        /// Receives the domain picked in the details, or null to ask through UpdateDomainAsync. An
        /// empty result or an unchanged domain leaves everything as it is. Otherwise the detail
        /// pane is dropped because it belongs to the old domain's list.
        /// </summary>
        private async Task SelectDomainAsync(string newDomain = null)
        {
            IsBusy = true;

            if (newDomain == null)
                newDomain = await this.UpdateDomainAsync(_userAuthService);

            if (!string.IsNullOrEmpty(newDomain) && SelectedDomain != newDomain)
            {
                SelectedDomain = newDomain;
                DetailsViewModel = null;

                // Force reload the list
                ListViewModel.RefreshCommand.Execute(true);
            }

            IsBusy = false;
        }

        private void Handle_ListPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ListViewModel.SelectedItem))
            {
                if (ListViewModel.SelectedItem != null)
                {
                    // The same address is already shown, as happens after the details reload
                    // themselves and the selection follows. The current view model is kept, and
                    // this return also skips SaveLastOpenedAddress.
                    if (DetailsViewModel != null && DetailsViewModel.Model.IsAddressEqual(ListViewModel.SelectedItem.Model))
                        return;

                    OpenDetails(ListViewModel.SelectedItem);
                }
                else
                    DetailsViewModel = null;

                // Stores the new selection, or clears the stored address when nothing is selected.
                SaveLastOpenedAddress(ListViewModel.SelectedItem);
                return;
            }

            if (e.PropertyName == nameof(ListViewModel.DisplayedContacts))
            {
                // The desired number is used only once: it is cleared after the first
                // DisplayedContacts change, whether or not a row matched.
                if (DesiredAddressNr != null && ListViewModel.DisplayedContacts != null)
                {
                    // Contact persons (QAdressAqbez) carry their company's number too, so only an address row matches.
                    var item = ListViewModel.DisplayedContacts.FirstOrDefault(next => next.Model.TableType == AddressItemTable.QAdressDbf && next.Model.AddressNr == DesiredAddressNr.Value);
                    if (item != null)
                        ListViewModel.SelectedItem = item;
                }

                DesiredAddressNr = null;
            }
        }

        private void Handle_DetailsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(DetailsViewModel.Model))
            {
                if (DetailsViewModel.Model == null)
                    return;

                if (ListViewModel.DisplayedContacts == null)
                    return;

                // If no displayed row matches, item is null and the selection is cleared. If that
                // raises a SelectedItem change, Handle_ListPropertyChanged then drops
                // DetailsViewModel.
                var item = ListViewModel.DisplayedContacts.FirstOrDefault(next => next.Model.IsAddressEqual(DetailsViewModel.Model));

                ListViewModel.SelectedItem = item;
            }
            else if (e.PropertyName == nameof(DetailsViewModel.IsOfflineEnabled))
            {
                if (ListViewModel.DisplayedContacts == null)
                    return;

                // Mirrors the detail pane's offline flag onto the matching list row, so the list
                // shows the new state without a reload.
                var item = ListViewModel.DisplayedContacts.FirstOrDefault(next => next.Model.IsAddressEqual(DetailsViewModel.Model));
                if (item != null)
                    item.IsOfflineEnabled = DetailsViewModel.IsOfflineEnabled;
            }
        }

        private void SaveLastOpenedAddress(AddressItemViewModel item)
        {
            if(item == null)
            {
                _settingsAdapter.LastOpenedAddress = null;
            }
            else
            {
                // Stores the record id and the table type, not the AddressNr that InData uses for
                // preselection.
                _settingsAdapter.LastOpenedAddress = new Models.Storage.AddressIdModel(item.Model.RecordId, item.TableType);
            }
        }


        [Preserve(AllMembers = true)]
        public class InData
        {
            public long AddressNr { get; }

            public InData(long addressNr)
            {
                AddressNr = addressNr;
            }
        }
    }
}
