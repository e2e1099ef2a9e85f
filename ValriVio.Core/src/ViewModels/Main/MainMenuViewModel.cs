/*
 * Builds the main menu with three entries and maps each menu type to the view model type shown for
 * it. Selection flows through ActivateMenuItem, which clears the other entries, marks the chosen
 * one, saves it as the last opened menu and optionally navigates. UpdateSelectedPage runs the same
 * path without navigating when a page is shown by other means. Prepare marks the initial entry
 * directly.
 */
using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using ValriVio.Core.Services.API;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;
using ValriVio.Core.ViewModels.Settings;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ValriVio.Core.ViewModels.Main
{
    [Preserve(AllMembers = true)]
    public class MainMenuViewModel : ViewModelBase<AppMenuType>
    {
        private readonly ISeldenorDomainService _seldenorDomainService;
        private readonly ISettingsAdapter _settingsAdapter;

        private IMvxCommand _refreshMenuCommand;

        public ObservableCollection<MainMenuItemViewModel> MenuItems { get; }

        /// <summary>
        /// Maps each menu type to the view model type to navigate to. It must contain every type in
        /// MenuItems, or SelectedMenuType and navigating ActivateMenuItem calls throw on lookup.
        /// </summary>
        private IReadOnlyDictionary<AppMenuType, Type> MenuViewModels { get; }

        public string Username => _settingsAdapter.UserFullName;
        public string Email => _settingsAdapter.UserId;

        public IMvxCommand RefreshMenuCommand => _refreshMenuCommand ?? (_refreshMenuCommand = new ExtendedMvxAsyncCommand(RefreshMenuItemsAsync));

        /// <summary>
        /// Null when no entry is selected, which SelectedMenuType passes on as a null type.
        /// </summary>
        public MainMenuItemViewModel SelectedMenuItem => MenuItems.FirstOrDefault(next => next.IsSelected);
        public Type SelectedMenuType => SelectedMenuItem != null
                    ? MenuViewModels[SelectedMenuItem.Type]
                    : null;

        public MainMenuViewModel(
            ILocaleAdapter localizeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            ILoggerFactory loggerFactory,
            ISeldenorDomainService seldenorDomainService,
            ISettingsAdapter settingsAdapter)
            : base(localizeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _seldenorDomainService = seldenorDomainService;
            _settingsAdapter = settingsAdapter;

            // Insertion order sets the display order and makes Addresses the fallback in Prepare.
            MenuItems = new ObservableCollection<MainMenuItemViewModel>();
            MenuItems.Add(new MainMenuItemViewModel(LocaleAdapter, DeviceInfoAdapter, AppMenuType.Addresses));
            MenuItems.Add(new MainMenuItemViewModel(LocaleAdapter, DeviceInfoAdapter, AppMenuType.Projects));
            MenuItems.Add(new MainMenuItemViewModel(LocaleAdapter, DeviceInfoAdapter, AppMenuType.Settings));

            MenuViewModels = new Dictionary<AppMenuType, Type>
            {
                { AppMenuType.Settings, typeof(SettingsViewModel) },
                { AppMenuType.Projects, typeof(ProjectsViewModel) },
                { AppMenuType.Addresses, typeof(AddressesViewModel) },
            };
        }

        /// <summary>
        /// Throws if no entry has the given type.
        /// </summary>
        private MainMenuItemViewModel GetMenuItem(AppMenuType type) => MenuItems.First(mi => mi.Type == type);

        public void ActivateMenuItem(AppMenuType type, bool andNavigate)
        {
            // The work runs inside MvxNotifyTask, so the method returns before navigation
            // finishes; the null argument supplies no exception callback.
            MvxNotifyTask.Create(
                async () =>
                {
                    var menuItem = GetMenuItem(type);

                    // Selecting the current entry again saves nothing and does not navigate.
                    if (menuItem.IsSelected)
                    {
                        return;
                    }

                    // Clearing the others first keeps at most one entry selected, which
                    // SelectedMenuItem relies on.
                    foreach (var i in MenuItems)
                    {
                        if (i.IsSelected)
                        {
                            i.IsSelected = false;
                        }
                    }
                    menuItem.IsSelected = true;
                    _settingsAdapter.LastOpenedMenu = menuItem.Type;

                    if (andNavigate)
                    {
                        await NavigationService.Navigate(MenuViewModels[type]);
                    }
                }, null);
        }

        /// <summary>
        /// Unknown types fall back to the first entry, Addresses. Only the flag is set, with
        /// nothing saved and no navigation.
        /// </summary>
        public override void Prepare(AppMenuType parameter)
        {
            var menuItem = MenuItems.FirstOrDefault(next => next.Type == parameter) ?? MenuItems.First();
            menuItem.IsSelected = true;
        }

        public override Task PostInitialize()
        {
            return RefreshMenuItemsAsync();
        }

        private Task RefreshMenuItemsAsync()
        {
            return Task.CompletedTask;
        }

        public void UpdateSelectedPage(IMvxViewModel vm)
        {
            // The view model's exact runtime type must be a value in MenuViewModels, otherwise
            // First throws. For example, a SettingsViewModel instance maps to Settings, which is
            // then selected without navigating because the page is already shown.
            AppMenuType type = MenuViewModels.First(next => next.Value == vm.GetType()).Key;

            ActivateMenuItem(type, false);
        }
    }
}
