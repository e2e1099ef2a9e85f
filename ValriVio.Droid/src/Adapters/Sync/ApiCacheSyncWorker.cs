using System;
using Android.Content;
using AndroidX.Work;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Platforms.Android.Core;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.UserAuth;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Droid.Adapters.Sync
{
    /// <summary>
    /// The periodic background sync that FormsActivity schedules while a user is signed in: runs
    /// the full offline cache sync, which also uploads the documents changed offline, when the
    /// network may be used for syncing. A failed sync asks WorkManager to retry with its backoff.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ApiCacheSyncWorker : Worker
    {
        public ApiCacheSyncWorker(Context context, WorkerParameters workerParams)
            : base(context, workerParams)
        {
        }

        public override Result DoWork()
        {
            // WorkManager may start the worker while no activity has run, so MvvmCross is set up
            // here as the documents provider does.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();

            var logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<ApiCacheSyncWorker>();

            if (!Mvx.IoCProvider.Resolve<IUserAuthService>().IsAuthenticated)
            {
                return Result.InvokeSuccess();
            }

            // Not allowed now (e.g. Wi-Fi only on a cellular connection): the next period tries
            // again.
            if (!Mvx.IoCProvider.Resolve<IConnectivity>().IsNetworkAllowedForSync(Mvx.IoCProvider.Resolve<ISettingsAdapter>()))
            {
                return Result.InvokeSuccess();
            }

            // The sync notification is shown through the current activity, so only while there
            // is one.
            var activityIndicator = Platform.CurrentActivity != null ? Mvx.IoCProvider.Resolve<IActivityIndicatorViewAdapter>() : null;

            try
            {
                if (activityIndicator != null)
                {
                    activityIndicator.IsRunning = true;
                }

                var response = Mvx.IoCProvider.Resolve<IApiCacheSyncService>().RunFullSyncAsync().GetAwaiter().GetResult();
                if (response.HasError)
                {
                    logger.LogWarning("Background sync failed: {0}", response.Error);
                    return Result.InvokeRetry();
                }

                return Result.InvokeSuccess();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Background sync failed");
                return Result.InvokeFailure();
            }
            finally
            {
                if (activityIndicator != null)
                {
                    activityIndicator.IsRunning = false;
                }
            }
        }
    }
}
