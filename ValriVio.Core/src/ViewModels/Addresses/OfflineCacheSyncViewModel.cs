using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Services.Addresses.Cache;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.ViewModels.Addresses
{
    /// <summary>
    /// Popup that runs one offline cache sync and shows its progress. It closes itself when the
    /// sync succeeds; on failure it stays open with the error and offers to try again.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class OfflineCacheSyncViewModel : ViewModelBase<OfflineCacheSyncViewModel.InData>
    {
        private readonly IApiCacheSyncService _syncService;

        private InData _parameter;
        private CancellationTokenSource _cancellationSource;
        private Task _syncTask;
        private double _syncProgress;
        private string _syncProgressStr;
        private string _error;
        private ICommand _cancelCommand;
        private ICommand _tryAgainCommand;

        /// <summary>
        /// Share of the items done, from 0 to 1.
        /// </summary>
        public double SyncProgress
        {
            get => _syncProgress;
            private set => SetProperty(ref _syncProgress, value);
        }

        /// <summary>
        /// Items done out of the total, for example "2 / 5"; empty until the first progress report.
        /// </summary>
        public string SyncProgressStr
        {
            get => _syncProgressStr;
            private set => SetProperty(ref _syncProgressStr, value);
        }

        /// <summary>
        /// Null while the sync runs or after it succeeded; the view swaps the progress for the
        /// error and the retry button when it is set.
        /// </summary>
        public string Error
        {
            get => _error;
            private set => SetProperty(ref _error, value);
        }

        public ICommand CancelCommand => _cancelCommand ??= new ExtendedMvxAsyncCommand(CancelAsync);

        public ICommand TryAgainCommand => _tryAgainCommand ??= new ExtendedMvxCommand(() => StartSync().DiscardTask());

        public OfflineCacheSyncViewModel(
            IApiCacheSyncService syncService,
            ILocaleAdapter localeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            ILoggerFactory loggerFactory)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _syncService = syncService;
        }

        public override void Prepare(InData parameter)
        {
            _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
        }

        /// <summary>
        /// The sync starts once the popup is shown, so a sync that finishes at once can still close
        /// it.
        /// </summary>
        public override Task PostInitialize()
        {
            return StartSync();
        }

        /// <summary>
        /// Stops the running sync and closes the popup. The returned task ends only once the sync
        /// itself has stopped, so a caller such as logout can rely on no sync running afterwards.
        /// </summary>
        public async Task CancelAsync()
        {
            _cancellationSource?.Cancel();

            await CloseAsync();

            var syncTask = _syncTask;
            if (syncTask != null)
            {
                await syncTask;
            }
        }

        private Task StartSync()
        {
            _cancellationSource = new CancellationTokenSource();
            _syncTask = RunSyncAsync(_cancellationSource.Token);
            return _syncTask;
        }

        /// <summary>
        /// Never throws: a cancellation ends quietly, because CancelAsync closes the popup itself,
        /// and any other failure becomes the shown error.
        /// </summary>
        private async Task RunSyncAsync(CancellationToken token)
        {
            Error = null;
            SyncProgress = 0;
            SyncProgressStr = string.Empty;

            ApiClientResponse<bool, string> response;

            _syncService.SyncProgressMade += Handle_SyncProgressMade;
            try
            {
                response = await RunSyncForModeAsync(token);
            }
            catch (Exception e) when (e.IsTaskCancellation())
            {
                return;
            }
            catch (Exception e)
            {
                Log.LogError(e, "Offline cache sync failed");
                response = new ApiClientResponse<bool, string>(e.Message);
            }
            finally
            {
                _syncService.SyncProgressMade -= Handle_SyncProgressMade;
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (response.IsOk)
            {
                await CloseAsync();
            }
            else
            {
                Error = response.HasError ? response.Error : Resources["OfflineCacheSyncPageErrorUnknownFailure"];
            }
        }

        private Task<ApiClientResponse<bool, string>> RunSyncForModeAsync(CancellationToken token)
        {
            switch (_parameter.Mode)
            {
                case SyncMode.OnlyUploadDocuments:
                    return _syncService.UploadModifiedOfflinedDocumentsAsync(token);
                case SyncMode.SingleAddress:
                    return _syncService.RunFullSyncAsync(_parameter.Address, token);
                case SyncMode.SingleProject:
                    return _syncService.RunFullSyncAsync(_parameter.Project, token);
                case SyncMode.All:
                default:
                    return _syncService.RunFullSyncAsync(token);
            }
        }

        private void Handle_SyncProgressMade(object sender, ApiSyncProgressEventArgs e)
        {
            SyncProgress = e.Total > 0 ? (double)e.Made / e.Total : 0;
            SyncProgressStr = $"{e.Made} / {e.Total}";
        }

        [Preserve(AllMembers = true)]
        public enum SyncMode
        {
            /// <summary>
            /// Every item marked for offline use, then all offline changes.
            /// </summary>
            All,

            /// <summary>
            /// Only the documents changed offline are uploaded; nothing is downloaded.
            /// </summary>
            OnlyUploadDocuments,

            /// <summary>
            /// One address just marked for offline use.
            /// </summary>
            SingleAddress,

            /// <summary>
            /// One project just marked for offline use.
            /// </summary>
            SingleProject,
        }

        /// <summary>
        /// The single-item modes are set by the constructors that take the item.
        /// </summary>
        [Preserve(AllMembers = true)]
        public class InData
        {
            public SyncMode Mode { get; }
            public IAddressItemModel Address { get; }
            public ProjectModel Project { get; }

            public InData(SyncMode mode)
            {
                Mode = mode;
            }

            public InData(IAddressItemModel address)
            {
                Mode = SyncMode.SingleAddress;
                Address = address ?? throw new ArgumentNullException(nameof(address));
            }

            public InData(ProjectModel project)
            {
                Mode = SyncMode.SingleProject;
                Project = project ?? throw new ArgumentNullException(nameof(project));
            }
        }
    }

    /// <summary>
    /// Starts a sync popup only when the network may be used for syncing (see
    /// ConnectivityExtensions.IsNetworkAllowedForSync); otherwise the items are picked up by a
    /// later sync.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class OfflineCacheSyncNavigationExtensions
    {
        /// <summary>
        /// The automatic full sync on start, resume and reconnect.
        /// </summary>
        public static async Task StartCacheSyncAsync(
            this IMvxNavigationService self,
            IApiCacheSyncService syncService,
            ISettingsAdapter settingsAdapter,
            IConnectivity connectivity)
        {
            if (!connectivity.IsNetworkAllowedForSync(settingsAdapter))
            {
                return;
            }

            await self.Navigate<OfflineCacheSyncViewModel, OfflineCacheSyncViewModel.InData>(
                new OfflineCacheSyncViewModel.InData(OfflineCacheSyncViewModel.SyncMode.All));
        }

        public static async Task StartCacheSyncAsync(
            this IMvxNavigationService self,
            ISettingsAdapter settingsAdapter,
            IConnectivity connectivity,
            IAddressItemModel model)
        {
            if (!connectivity.IsNetworkAllowedForSync(settingsAdapter))
            {
                return;
            }

            await self.Navigate<OfflineCacheSyncViewModel, OfflineCacheSyncViewModel.InData>(
                new OfflineCacheSyncViewModel.InData(model));
        }

        public static async Task StartCacheSyncAsync(
            this IMvxNavigationService self,
            ISettingsAdapter settingsAdapter,
            IConnectivity connectivity,
            ProjectModel model)
        {
            if (!connectivity.IsNetworkAllowedForSync(settingsAdapter))
            {
                return;
            }

            await self.Navigate<OfflineCacheSyncViewModel, OfflineCacheSyncViewModel.InData>(
                new OfflineCacheSyncViewModel.InData(model));
        }
    }
}
