/*
 * Loads contacts through IAddressesService into DisplayedContacts, restores the selection of the
 * last opened address from settings, and lets the user pick a list mode from an action sheet.
 * Refreshes can overlap: each one cancels the token of the one before, and only the latest applies
 * its result and clears IsBusy. The three filter inputs feed InvalidateFilterFunction, which
 * publishes a new predicate over rows instead of filtering DisplayedContacts itself.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Services.Addresses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.Addresses
{
    /// <summary>
    /// Contact list screen, the address counterpart of the project list. The service already drops
    /// inactive and nameless records and sorts by name; the view groups the rows by
    /// CharacterGroup. The visible rows come from FilterFunction, which is rebuilt whenever the
    /// list, the filter text or the mode changes.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AdressesListViewModel : ViewModelBase
    {
        private readonly IAddressesService _addressesService;
        private readonly ISettingsAdapter _settingsAdapter;
        /// <summary>
        /// Token source of the newest refresh. It is replaced and cancelled only in RefreshAsync,
        /// so a cancelled token always means a later refresh has started.
        /// </summary>
        private CancellationTokenSource _refreshCancellationSource;
        private IList<AddressItemViewModel> _displayedContacts;
        private AddressItemViewModel _selectedItem;
        private ICommand _refreshCommand;
        private Func<object, bool> _filterFunction;
        private string _filterText;
        /// <summary>
        /// Kept in step with _selectedModeName by SelectListModeAsync; assigning SelectedMode from
        /// elsewhere changes the filter but leaves the shown mode name as it was.
        /// </summary>
        private AddressesListMode _selectedMode;
        private string _selectedModeName;
        private ICommand _selectModeCommand;

        public AdressesListViewModel(
            IAddressesService addressesService,
            ILocaleAdapter localeAdapter,
            ISettingsAdapter settingsAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            ILoggerFactory loggerFactory)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _addressesService = addressesService;
            _settingsAdapter = settingsAdapter;
            // Default mode with its matching "all" label. FilterFunction stays null until the
            // first list, text or mode change builds it.
            _selectedMode = AddressesListMode.Default;
            _selectedModeName = Resources["AddressesPageDialogSelectModeAll"];
        }

        public IList<AddressItemViewModel> DisplayedContacts
        {
            get => _displayedContacts;
            set
            {
                // SetProperty reports whether the value changed, so assigning the same list
                // instance again builds no new filter; a different list, null included, does.
                if (SetProperty(ref _displayedContacts, value))
                {
                    InvalidateFilterFunction();
                }
            }
        }

        public AddressItemViewModel SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// Executed with false for a normal refresh and with true to empty the list first, as after
        /// a domain change.
        /// </summary>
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

        public AddressesListMode SelectedMode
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

        private async Task RefreshAsync(bool clearList = false)
        {
            // Cancelling first makes an earlier refresh that is still awaiting the service stop at
            // the token check below. Example: refresh A starts, then B; A's response arrives, A
            // sees its token cancelled and returns, leaving IsBusy and the list to B.
            _refreshCancellationSource?.Cancel();
            _refreshCancellationSource = new CancellationTokenSource();
            var token = _refreshCancellationSource.Token;

            IsBusy = true;

            if (clearList)
            {
                DisplayedContacts = null;
            }

            var response = await _addressesService.GetAllContactsAsync(token);

            // Returns without resetting IsBusy, because a cancelled token here means a newer
            // refresh is running and will reset it.
            if (token.IsCancellationRequested)
            {
                return;
            }

            IsBusy = false;

            // A response that is neither ok nor carries an error changes nothing: list and
            // selection stay as they were and no message appears.
            if (response.IsOk)
            {
                DisplayedContacts = response.Data;
                var lastAddress = _settingsAdapter.LastOpenedAddress;
                // A row matches only when both its record id and its table type agree.
                if (lastAddress != null)
                {
                    // Restores the selection of the last opened address; if that address is not in
                    // the list the selection becomes null.
                    SelectedItem = DisplayedContacts?.FirstOrDefault(x =>
                        x.Model.RecordId == lastAddress.Value.RecordId &&
                        x.TableType == lastAddress.Value.TableType);
                }
            }
            else if (response.HasError)
            {
                // The service error goes in as {0} of the localized message.
                ShowError(string.Format(Resources["AddressesPageErrorGettingList"], response.Error));
            }
        }

        private async Task SelectListModeAsync()
        {
            var all = Resources["AddressesPageDialogSelectModeAll"];
            var addresses = Resources["AddressesPageDialogSelectModeAddresses"];
            var persons = Resources["AddressesPageDialogSelectModePersons"];
            var employees = Resources["AddressesPageDialogSelectModeEmployees"];
            // The sheet returns the text of the chosen button, so the branches compare against the
            // same labels it was given; cancel or any other result matches no branch and leaves
            // mode and name unchanged.
            var selected = await Dialogs.ActionSheetAsync(Resources["AddressesPageDialogSelectModeTitle"]
                , Resources["AddressesPageDialogSelectModeCancel"]
                , null
                , null
                , all, addresses, persons, employees);
            if (selected == all)
            {
                SelectedModeName = all;
                SelectedMode = AddressesListMode.Default;
            }
            else if (selected == addresses)
            {
                SelectedModeName = addresses;
                SelectedMode = AddressesListMode.Addresses;
            }
            else if (selected == persons)
            {
                SelectedModeName = persons;
                SelectedMode = AddressesListMode.Persons;
            }
            else if (selected == employees)
            {
                SelectedModeName = employees;
                SelectedMode = AddressesListMode.Employees;
            }
        }

        /// <summary>
        /// Each mode shows the records of one table: addresses, contact persons or staff. The
        /// default mode shows all three.
        /// </summary>
        private static AddressItemTable? GetModeTable(AddressesListMode mode)
        {
            // Default, and any value not listed, maps to null, meaning no table restriction.
            switch (mode)
            {
                case AddressesListMode.Addresses:
                    return AddressItemTable.QAdressDbf;
                case AddressesListMode.Persons:
                    return AddressItemTable.QAdressAqbez;
                case AddressesListMode.Employees:
                    return AddressItemTable.DomPersDb;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Captures the filter text and table into locals so each lambda keeps the values it was
        /// built with. With no text and the default mode every row passes; the text check runs
        /// only when text is present.
        /// </summary>
        private void InvalidateFilterFunction()
        {
            var filter = FilterText;
            var table = GetModeTable(SelectedMode);

            if (string.IsNullOrEmpty(filter) && table == null)
            {
                FilterFunction = (arg) => true;
                return;
            }

            if (table == null)
            {
                // Only the text is checked here, so rows need only implement IFilterable; the cast
                // throws for a row that does not.
                FilterFunction = (arg) => ((IFilterable)arg).Apply(filter);
                return;
            }

            // Example: mode Persons and text "ab" keep rows whose table is QAdressAqbez and whose
            // Apply accepts "ab"; the table is compared first, so Apply runs only for rows of that
            // table.
            FilterFunction = (arg) =>
            {
                var item = (AddressItemViewModel)arg;
                return item.TableType == table.Value && item.Apply(filter);
            };
        }
    }
}
