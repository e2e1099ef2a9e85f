/*
 * Hosts application start-up and lifecycle handling, keeping the on-device caches and visible
 * pages consistent with login state, the selected domain, connectivity and background sync.
 * Services are resolved lazily from the MvvmCross container through cached properties, so nothing
 * is resolved before first use. OnStart subscribes to auth, domain, sync-finished and connectivity
 * events, and then starts an offline cache sync and a credential check. OnSleep and OnResume
 * remove and re-add only the connectivity handler. A recursive page search walks the flyout,
 * navigation and popup stacks, so handlers can reach whichever pages are currently shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials.Interfaces;
using MvvmCross;
using MvvmCross.Forms.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.API.Credentials;
using ValriVio.Core.Models.Repositories;
using ValriVio.Core.Models.Repositories.Projects;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.API;
using ValriVio.Core.Services.Documents;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.UserAuth;
using ValriVio.UI.Pages.Addresses;
using ValriVio.UI.Pages.Addresses.Projects;
using ValriVio.UI.Pages.Settings;
using ValriVio.UI.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class App : MvxFormsApplication
    {
        /// <summary>
        /// Registered with Syncfusion in the constructor before InitializeComponent, so that XAML
        /// creating Syncfusion controls runs after registration.
        /// </summary>
        private const string SyncfusionLicenseKey_19_3_0_59 = "YOUR_SYNCFUSION_LICENSE_KEY";

        /// <summary>
        /// Backing fields for the lazy properties below; each is filled on first access and reused
        /// afterwards.
        /// </summary>
        private IUserAuthService _userAuthService;
        private ISeldenorDomainService _seldenorDomainService;
        private IMvxNavigationService _navigationService;
        private IApiCacheSyncService _apiCacheSyncService;
        private ISettingsAdapter _settingsAdapter;
        private IConnectivity _connectivity;
        private IExtendedUserDialogs _dialogs;
        private LocalizedResources _localizedResources;

        private IUserAuthService UserAuthService =>
            _userAuthService ?? (_userAuthService = Mvx.IoCProvider.Resolve<IUserAuthService>());
        private ISeldenorDomainService SeldenorDomainService =>
            _seldenorDomainService ?? (_seldenorDomainService = Mvx.IoCProvider.Resolve<ISeldenorDomainService>());
        private IMvxNavigationService NavigationService =>
            _navigationService ?? (_navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>());
        private IApiCacheSyncService ApiCacheSyncService =>
            _apiCacheSyncService ?? (_apiCacheSyncService = Mvx.IoCProvider.Resolve<IApiCacheSyncService>());
        private ISettingsAdapter SettingsAdapter =>
            _settingsAdapter ?? (_settingsAdapter = Mvx.IoCProvider.Resolve<ISettingsAdapter>());
        private IConnectivity Connectivity =>
            _connectivity ?? (_connectivity = Mvx.IoCProvider.Resolve<IConnectivity>());
        private IExtendedUserDialogs Dialogs =>
            _dialogs ?? (_dialogs = Mvx.IoCProvider.Resolve<IExtendedUserDialogs>());
        /// <summary>
        /// Unlike the other lazy properties, this one builds a new LocalizedResources around the
        /// resolved locale adapter instead of resolving the resources object itself.
        /// </summary>
        private LocalizedResources LocalizedResources => _localizedResources ?? (_localizedResources = new LocalizedResources(Mvx.IoCProvider.Resolve<ILocaleAdapter>()));

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense(SyncfusionLicenseKey_19_3_0_59);

            InitializeComponent();
        }

        protected override void OnStart()
        {
            // These three subscriptions are made here only and are never removed in OnSleep, so
            // they stay active while the app is in the background.
            UserAuthService.AuthenticationChanged += OnUserAuthenticationChangedAsync;
            UserAuthService.SelectedDomainChanged += OnSelectedDomainChangedAsync;
            ApiCacheSyncService.SyncFinished += OnApiCacheSyncFinished;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            // Forwards the lifecycle call to every shown page, popups included, that opts in
            // through IAppLifecycleObserver.
            foreach (var page in FindShownPages<IAppLifecycleObserver>())
            {
                page.OnStart();
            }
            if (UserAuthService.IsAuthenticated)
                SeldenorDomainService.RefreshAsync();
            // Both tasks are fire-and-forget; each returns early when the user is not
            // authenticated.
            SyncOfflineCacheAsync().DiscardTask();
            RevalidateCredentialsAsync().DiscardTask();
        }

        protected override void OnSleep()
        {
            // Only the connectivity handler is detached on sleep; OnResume re-attaches it, keeping
            // exactly one subscription while the app runs.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            foreach (var page in FindShownPages<IAppLifecycleObserver>())
            {
                page.OnSleep();
            }
        }

        protected override void OnResume()
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            foreach (var page in FindShownPages<IAppLifecycleObserver>())
            {
                page.OnResume();
            }
            SyncOfflineCacheAsync().DiscardTask();
            RevalidateCredentialsAsync().DiscardTask();
        }

        /// <summary>
        /// Runs as async void from the event, so exceptions are not observed by the raiser. On
        /// login it tags exception reports with the user and refreshes domain data; on logout it
        /// clears the parsed email cache, flushes domain data, empties the projects repository and
        /// drops the user tag, in that order.
        /// </summary>
        private async void OnUserAuthenticationChangedAsync(object sender, AuthenticationEventArgs e)
        {
            if (e.IsAuthenticated)
            {
                Mvx.IoCProvider.Resolve<IExceptionReporterAdapter>().SetUserInfo(SettingsAdapter.UserId, SettingsAdapter.UserFullName);
                await SeldenorDomainService.RefreshAsync();
            }
            else
            {
                await Mvx.IoCProvider.Resolve<IEmailParserService>().ClearCacheAsync();
                await SeldenorDomainService.FlushAsync();
                Mvx.IoCProvider.Resolve<IProjectsRepository>().Truncate();
                Mvx.IoCProvider.Resolve<IExceptionReporterAdapter>().RemoveUserInfo();
            }
        }

        /// <summary>
        /// Domain data and cached projects belong to the previous domain, so both are discarded
        /// when the selection changes.
        /// </summary>
        private async void OnSelectedDomainChangedAsync(object sender, SelectedDomainEventArgs e)
        {
            await SeldenorDomainService.FlushAsync();
            Mvx.IoCProvider.Resolve<IProjectsRepository>().Truncate();
        }

        private void OnApiCacheSyncFinished(object sender, EventArgs e)
        {
            // The sync event can arrive off the UI thread, so view-model notifications are
            // marshalled to the main thread. Only the first shown instance of each page type is
            // notified, and the null-conditional chain skips pages that are absent or not yet
            // bound.
            Device.BeginInvokeOnMainThread(() =>
            {
                FindShownPages<AddressesPage>()?.FirstOrDefault()?.ViewModel?.DetailsViewModel?.DocumentsBrowserViewModel?.OnApiCacheSyncFinished();
                FindShownPages<ProjectsPage>()?.FirstOrDefault()?.ViewModel?.DetailsViewModel?.DocumentsBrowserViewModel?.OnApiCacheSyncFinished();
                FindShownPages<SettingsPage>()?.FirstOrDefault()?.ViewModel?.OnApiCacheSyncFinished();
            });
        }

        private void OnConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            // A sync starts only when at least one connection profile is reported, so a change to
            // no connectivity does nothing.
            if (e.ConnectionProfiles.Any() && UserAuthService.IsAuthenticated)
                SyncOfflineCacheAsync().DiscardTask();
        }

        public async Task SyncOfflineCacheAsync()
        {
            // Skipping when a sync page is already shown avoids stacking a second sync over a
            // running one.
            if (!UserAuthService.IsAuthenticated || FindShownPages<OfflineCacheSyncPage>().Any())
                return;
            await NavigationService.StartCacheSyncAsync(ApiCacheSyncService, SettingsAdapter, Connectivity);
        }

        /// <summary>
        /// Yields pages from the main page hierarchy first, then pages on the popup stack that
        /// match TPage. A null rootPage means the search starts at MainPage.
        /// </summary>
        public IEnumerable<TPage> FindShownPages<TPage>(Page rootPage = null)
        {
            foreach (TPage page in FindShownPagesInHierarchy<TPage>(rootPage))
                yield return page;
            foreach (TPage page in PopupNavigation.Instance.PopupStack.OfType<TPage>())
                yield return page;
        }

        /// <summary>
        /// Recursion rules: a flyout searches its Flyout and then its Detail; a page that is itself
        /// TPage is yielded without looking inside it; only a page whose exact type is
        /// NavigationPage is descended into, so subclasses of it and other containers such as
        /// tabbed pages yield nothing.
        /// </summary>
        private IEnumerable<TPage> FindShownPagesInHierarchy<TPage>(Page rootPage)
        {
            if (rootPage == null)
            {
                rootPage = MainPage;
                if (rootPage == null)
                    yield break;
            }
            var flyoutPage = rootPage as FlyoutPage;
            if (flyoutPage != null)
            {
                foreach (TPage page in FindShownPagesInHierarchy<TPage>(flyoutPage.Flyout))
                    yield return page;
                foreach (TPage page in FindShownPagesInHierarchy<TPage>(flyoutPage.Detail))
                    yield return page;
                yield break;
            }
            if (rootPage is TPage)
            {
                yield return (TPage)(object)rootPage;
                yield break;
            }
            if (rootPage.GetType() == typeof(NavigationPage))
            {
                // The cast selects the NavigationPage overload below, not the public Page
                // overload, so the popup stack is not enumerated again for nested navigation
                // pages.
                foreach (TPage page in FindShownPages<TPage>((NavigationPage)rootPage))
                    yield return page;
            }
        }

        private IEnumerable<TPage> FindShownPages<TPage>(NavigationPage navigationPage)
        {
            // Walks the whole navigation stack, not only the top page, so pages covered by later
            // pushes also count as shown.
            foreach (Page innerPage in navigationPage.Navigation.NavigationStack)
            {
                IEnumerable<TPage> pages = FindShownPagesInHierarchy<TPage>(innerPage);
                if (pages != null)
                    foreach (TPage page in pages)
                        yield return page;
            }
        }

        private async Task RevalidateCredentialsAsync()
        {
            // Validation needs both a logged-in user and a network connection; otherwise the saved
            // credentials are left as they are.
            if (!UserAuthService.IsAuthenticated || !Connectivity.IsConnected())
                return;
            ApiClientResponse<CredentialsValidationResult, string> validationResult = await UserAuthService.ValidateSavedCredentialsAsync();
            if (validationResult.Data.ShouldLogOut())
            {
                // Cancels any running cache sync before the logout clears the data it works on.
                await ShutdownConflictingPagesAsync();

                Dialogs.ShowLoading(LocalizedResources["SettingsPageDialogLoggingOut"]);
                // LogOutAsync is started on a thread-pool thread while the loading dialog stays up
                // on the UI thread.
                await Task.Run(() => UserAuthService.LogOutAsync());
                Dialogs.HideLoading();

                // Repeated after logout so that a sync page shown while logging out is also
                // cancelled before the login page appears.
                await ShutdownConflictingPagesAsync();

                // The validation result is passed to the login view model, which can use it to
                // explain why the session ended.
                await NavigationService.Navigate<LoginViewModel, CredentialsValidationResult>(validationResult.Data);
            }
        }

        private Task ShutdownConflictingPagesAsync()
        {
            // Only the first shown sync page is cancelled; when there is none, a completed task is
            // returned so callers can always await the result.
            OfflineCacheSyncViewModel offlineCacheSyncViewModel = FindShownPages<OfflineCacheSyncPage>()?.FirstOrDefault()?.ViewModel;
            if (offlineCacheSyncViewModel != null)
                return offlineCacheSyncViewModel.CancelAsync();
            return Task.CompletedTask;
        }
    }
}
