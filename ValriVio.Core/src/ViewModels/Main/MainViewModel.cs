using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;
using ValriVio.Core.ViewModels.Settings;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace ValriVio.Core.ViewModels.Main
{
    /// <summary>
    /// Root of the master-detail shell. It has no content of its own: once its page is shown, it
    /// puts the menu in the master and the last opened section in the detail.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MainViewModel : ViewModelBase
    {
        private readonly ISettingsAdapter _settingsAdapter;

        public MainViewModel(
            ILocaleAdapter localeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            ILoggerFactory loggerFactory,
            ISettingsAdapter settingsAdapter)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _settingsAdapter = settingsAdapter;
        }

        /// <summary>
        /// Runs once, when the page first appears, so the master-detail page exists before the
        /// menu and the section are placed in it. The menu is prepared with the same section, so
        /// its highlight already matches and the page's later UpdateSelectedPage changes nothing.
        /// </summary>
        public override async Task PostInitialize()
        {
            var lastOpenedMenu = _settingsAdapter.LastOpenedMenu;

            await NavigateAsync<MainMenuViewModel, AppMenuType>(lastOpenedMenu);
            await NavigationService.Navigate(GetMenuViewModelType(lastOpenedMenu));
        }

        /// <summary>
        /// The same sections as the menu offers; any other value opens the projects, which is also
        /// the stored default.
        /// </summary>
        private static Type GetMenuViewModelType(AppMenuType type)
        {
            switch (type)
            {
                case AppMenuType.Settings:
                    return typeof(SettingsViewModel);
                case AppMenuType.Addresses:
                    return typeof(AddressesViewModel);
                case AppMenuType.Projects:
                default:
                    return typeof(ProjectsViewModel);
            }
        }
    }
}
