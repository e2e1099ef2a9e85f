/*
 * Backs the settings page: it shows the selected domain, the app version and counts of offline
 * records and unsynced documents. It offers domain selection, logout, data sync, clearing cached
 * downloads and a support session. The two offline counters are read from the cache sync service
 * at initialization, after a domain change and whenever OnApiCacheSyncFinished is called. The
 * Wi-Fi-only preference is read from and written to the settings adapter, while domain changes go
 * through the auth service. Logout and full sync leave this page through navigation.
 */
using Acr.UserDialogs;
using ValriVio.Core.Adapters;
using ValriVio.Core.Adapters.Zoho;
using ValriVio.Core.Helpers;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.UserAuth;
using ValriVio.Core.ViewModels.Zoho;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.Settings
{
    [Preserve(AllMembers = true)]
    public class SettingsViewModel : ViewModelBase
    {
        private readonly IUserAuthService _userAuthService;
        private readonly IApiCacheSyncService _syncService;
        private readonly IAddressDocumentsService _documentsService;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IZohoAssistAdapter _zohoAssistAdapter;

        private string _selectedDomain;

        private ICommand _selectDomainCommand;
        private ICommand _logOutCommand;
        private int _savedOfflineRecords;
        private int _unsyncedDocumentsCount;
        /// <summary>
        /// Null until first read, so the stored setting is loaded lazily once and cached
        /// afterwards.
        /// </summary>
        private bool? _isOfflineSyncOnWifiOnly;
        private ICommand _runDataSyncCommand;
        private ICommand _clearDocumentsCacheCommand;
        private ICommand _startSupportSessionCommand;

        public string SelectedDomain
        {
            get => _selectedDomain;
            set => SetProperty(ref _selectedDomain, value);
        }

        public ICommand SelectDomainCommand => _selectDomainCommand ?? (_selectDomainCommand = new MvxAsyncCommand(SelectDomainAsync));

        public ICommand LogOutCommand => _logOutCommand ?? (_logOutCommand = new MvxAsyncCommand(LogOutAsync));

        public string AppVersion { get; }
        public int SavedOfflineRecords { get => _savedOfflineRecords; private set => SetProperty(ref _savedOfflineRecords, value); }
        public int UnsyncedDocumentsCount { get => _unsyncedDocumentsCount; private set => SetProperty(ref _unsyncedDocumentsCount, value); }
        public bool IsOfflineSyncOnWifiOnly
        {
            // The first get copies the adapter value into the field; later gets return the cached
            // value even if the adapter changes elsewhere.
            get => _isOfflineSyncOnWifiOnly ?? (_isOfflineSyncOnWifiOnly = _settingsAdapter.IsOfflineSyncOnWifiOnly).Value;
            set
            {
                // The adapter is written only when SetProperty reports a change, so setting the
                // same value twice stores it once.
                if (SetProperty(ref _isOfflineSyncOnWifiOnly, value))
                {
                    _settingsAdapter.IsOfflineSyncOnWifiOnly = value;
                }
            }
        }

        public ICommand RunDataSyncCommand => _runDataSyncCommand ?? (_runDataSyncCommand = new ExtendedMvxAsyncCommand(RunDataSynchronizationAsync));
        public ICommand CleanDocumentsCacheCommand => _clearDocumentsCacheCommand ?? (_clearDocumentsCacheCommand = new MvxAsyncCommand(ClearDocumentsCacheAsync));

        public bool IsSupportSessionAvailable => _zohoAssistAdapter.IsSupported;

        public ICommand StartSupportSessionCommand => _startSupportSessionCommand ?? (_startSupportSessionCommand = new ExtendedMvxAsyncCommand(StartSupportSessionAsync));

        public SettingsViewModel(
            ILocaleAdapter localeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IAppInfoAdapter appInfoAdapter,
            ISettingsAdapter settingsAdapter,
            IZohoAssistAdapter zohoAssistAdapter,
            IUserAuthService userAuthService,
            IApiCacheSyncService syncService,
            IAddressDocumentsService documentsService,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            ILoggerFactory loggerFactory)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _userAuthService = userAuthService;
            _syncService = syncService;
            _documentsService = documentsService;
            _settingsAdapter = settingsAdapter;
            _zohoAssistAdapter = zohoAssistAdapter;

            // The backing field is set directly, so no change notification fires during
            // construction.
            _selectedDomain = settingsAdapter.SeldenorDomain;
            AppVersion = appInfoAdapter.AppVersion;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Counters load only after the base initialization has finished.
            await UpdateOfflineCountersAsync();
        }

        public void OnApiCacheSyncFinished()
        {
            // Refreshes the counters without awaiting, so this returns before the counts are
            // updated.
            UpdateOfflineCountersAsync().DiscardTask();
        }

        private async Task UpdateOfflineCountersAsync()
        {
            // The two counts are fetched one after the other, records first, so the document count
            // can update later than the record count.
            SavedOfflineRecords = await _syncService.GetOfflineRecordsCountAsync();
            UnsyncedDocumentsCount = await _syncService.GetOfflineDocumentsCountAsync();
        }

        private async Task SelectDomainAsync()
        {
            IsBusy = true;

            // The auth service receives a picker callback that shows the offered domains in an
            // action sheet, and it returns the chosen domain together with an error message.
            var (selectedDomain, errorMessage) = await _userAuthService.UpdateDomainAsync(async domains =>
            {
                var result = await Dialogs.ActionSheetAsync(
                    title: Resources["SettingsPageTitlePickDomain"],
                    cancel: Resources["SettingsPageButtonCancel"],
                    destructive: null,
                    cancelToken: null,
                    buttons: domains.ToArray());

                // Any result equal to the cancel label, including a domain with that same text, is
                // returned as null.
                return result == Resources["SettingsPageButtonCancel"] ? null : result;
            });

            // A new domain changes which data is counted, so the counters are reloaded. When both
            // values are empty, nothing is shown.
            if (!string.IsNullOrEmpty(selectedDomain))
            {
                SelectedDomain = selectedDomain;
                await UpdateOfflineCountersAsync();
            }
            else if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowError(string.Format(Resources["SettingsPageErrorCannotUpdateDomain"], errorMessage));
            }

            IsBusy = false;
        }

        private async Task SelectIntervalAsync()
        {
            IsBusy = true;

            // Offers 1, 2 and 4 hours formatted as h:mm, so the buttons read 1:00, 2:00 and 4:00.
            var intervals = new[] { 1.0, 2.0, 4.0 }
                .Select(next => TimeSpan.FromHours(next))
                .ToArray();

            var result = await Dialogs.ActionSheetAsync(
                title: Resources["SettingsPageTitlePickInterval"],
                cancel: Resources["SettingsPageButtonCancel"],
                destructive: null,
                cancelToken: null,
                buttons: intervals.Select(i => i.ToString(@"h\:mm")).ToArray());

            var isCanceled = result == Resources["SettingsPageButtonCancel"];

            IsBusy = false;
        }

        private async Task LogOutAsync()
        {
            // Unsynced documents trigger a choice. The OK button, labelled for syncing, opens the
            // sync page in upload-documents-only mode and stops the logout. The cancel button,
            // labelled for logging out, continues.
            var unsyncedCount = await _syncService.GetOfflineDocumentsCountAsync();
            if (unsyncedCount > 0)
            {
                var syncConfirm = await Dialogs.ConfirmAsync(new ConfirmConfig
                {
                    Title = Resources["SettingsPageDialogWarningLogoutOfflineTitle"],
                    Message = Resources["SettingsPageDialogWarningLogoutOfflineMessage"],
                    OkText = Resources["SettingsPageDialogWarningLogoutOfflineButtonSync"],
                    CancelText = Resources["SettingsPageDialogWarningLogoutOfflineButtonLogOut"],
                });
                if (syncConfirm)
                {
                    await NavigateAsync<OfflineCacheSyncViewModel, OfflineCacheSyncViewModel.InData>(new OfflineCacheSyncViewModel.InData(OfflineCacheSyncViewModel.SyncMode.OnlyUploadDocuments));
                    return;
                }
            }

            Log.LogDebug("Logging out...");

            // Do not call IsBusy, use progress dialog - as user will receive
            // incoming messages about being inactive, and it'll force unwanted
            // backgorund syncing.
            Dialogs.ShowLoading(Resources["SettingsPageDialogLoggingOut"]);
            try
            {
                // Logout runs on a thread-pool thread via Task.Run. If it throws, the loading
                // dialog is still hidden, but the login page is not opened.
                await Task.Run(() => _userAuthService.LogOutAsync());
            }
            finally
            {
                Dialogs.HideLoading();
            }

            await NavigateAsync<LoginViewModel>();
        }

        /// <summary>
        /// Opens the offline sync page in its all-data mode instead of syncing here.
        /// </summary>
        private Task RunDataSynchronizationAsync()
        {
            return NavigateAsync<OfflineCacheSyncViewModel, OfflineCacheSyncViewModel.InData>(new OfflineCacheSyncViewModel.InData(OfflineCacheSyncViewModel.SyncMode.All));
        }

        private async Task ClearDocumentsCacheAsync()
        {
            // Nothing is cleared unless the user confirms.
            var confirmation = await Dialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = Resources["SettingsPageDialogCleanDownloadsCacheTitle"],
                Message = Resources["SettingsPageDialogCleanDownloadsCacheMessage"],
                OkText = Resources["SettingsPageDialogCleanDownloadsCacheButtonOK"],
                CancelText = Resources["SettingsPageDialogCleanDownloadsCacheButtonCancel"],
            });

            if (!confirmation)
            {
                return;
            }

            // The loading dialog is hidden even if cleaning throws.
            Dialogs.ShowLoading(Resources["SettingsPageDialogCleaning"]);
            try
            {
                await _documentsService.CleanDownloadsCacheAsync();
            }
            finally
            {
                Dialogs.HideLoading();
            }
        }

        /// <summary>
        /// Delegates to the shared support-session helper with this page's support and settings
        /// adapters.
        /// </summary>
        private Task StartSupportSessionAsync() => this.StartSupportSessionAsync(_zohoAssistAdapter, _settingsAdapter);
    }
}
