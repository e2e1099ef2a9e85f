/*
 * Hosts the Forms app as the single-task launcher activity and keeps the background cache-sync job
 * in step with sign-in and foreground state. Resuming, pausing and every authentication change
 * call SetUpSyncWorker. That method replaces the unique periodic WorkManager job, using a short
 * interval while the activity is in the foreground and an hourly one otherwise. It cancels the job
 * when no user is authenticated. The activity also passes activity results to the document picker
 * and permission results to Xamarin.Essentials.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Droid.Adapters;
using ValriVio.Droid.Adapters.Sync;
using ValriVio.Droid.Helpers;
using ValriVio.Raygun;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Views;
using AndroidX.Work;
using Microsoft.Extensions.Logging;
using Mindscape.Raygun4Net;
using Rg.Plugins.Popup;
using Xamarin.Essentials;

namespace ValriVio.Droid.Views
{
    [Activity(MainLauncher = true,
        Theme = "@style/AppTheme.Splash",
        Label = "@string/app_name",
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round",
        ResizeableActivity = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        LaunchMode = LaunchMode.SingleTask)]
    public class FormsActivity : MvxFormsAppCompatActivity<Setup, Core.App, UI.App>
    {
        IUserAuthService _userAuthService;
        DocumentPickerAdapter _documentPickerAdapter;
        IExtendedUserDialogs _userDialogs;
        LocalizedResources _localizedResources;
        ILogger _logger;

        readonly object _isRunningLockObject = new object();
        bool _isRunning;

        /// <summary>
        /// Each of these properties resolves its service from the container on first use and caches
        /// it in the backing field.
        /// </summary>
        IUserAuthService UserAuthService => _userAuthService ?? (_userAuthService = Mvx.IoCProvider.Resolve<IUserAuthService>());

        /// <summary>
        /// The cast relies on the container returning the concrete DocumentPickerAdapter that Setup
        /// registers; any other registration would throw InvalidCastException.
        /// </summary>
        DocumentPickerAdapter DocumentPickerAdapter => _documentPickerAdapter ?? (_documentPickerAdapter = (DocumentPickerAdapter)Mvx.IoCProvider.Resolve<IDocumentPickerAdapter>());

        IExtendedUserDialogs UserDialogs => _userDialogs ?? (_userDialogs = Mvx.IoCProvider.Resolve<IExtendedUserDialogs>());

        LocalizedResources LocalizedResources => _localizedResources ?? (_localizedResources = new LocalizedResources(Mvx.IoCProvider.Resolve<ILocaleAdapter>()));

        ILogger Logger => _logger ?? (_logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<FormsActivity>());

        /// <summary>
        /// The lock guards the flag because SetUpSyncWorker reads it from the lifecycle callbacks
        /// and also from the authentication handler.
        /// </summary>
        bool IsRunning
        {
            get
            {
                lock (_isRunningLockObject)
                {
                    return _isRunning;
                }
            }
            set
            {
                lock (_isRunningLockObject)
                {
                    _isRunning = value;
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Switches from the splash theme declared on the activity to the main theme and sets
            // the tab and toolbar layouts, all before base.OnCreate runs.
            SetTheme(Resource.Style.MainTheme);
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            NotificationsHelper.Init();

            Popup.Init(this);

            // The Raygun client was set up in MainApplication.OnCreate, which runs before any
            // activity is created.
            RaygunClient.Current.AttachPulse(this);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The handler is attached in OnStart and detached in OnStop, so a stop followed by a
            // restart attaches it only once.
            UserAuthService.AuthenticationChanged += OnUserAuthenticationChanged;
        }

        protected override void OnStop()
        {
            base.OnStop();

            UserAuthService.AuthenticationChanged -= OnUserAuthenticationChanged;

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            UserAuthService.AuthenticationChanged -= OnUserAuthenticationChanged;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The flag is set before rescheduling so the job gets the foreground interval; OnPause
            // does the reverse and gets the hourly interval.
            IsRunning = true;
            SetUpSyncWorker();
        }

        protected override void OnPause()
        {
            base.OnPause();

            IsRunning = false;
            SetUpSyncWorker();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Results that the document picker recognises are consumed here and never reach the
            // base class.
            if (DocumentPickerAdapter.TryProcessActivityResult(requestCode, resultCode, data))
            {
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials receives the result first so its pending permission requests can
            // complete; the base class handles it afterwards.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        void OnUserAuthenticationChanged(object sender, AuthenticationEventArgs e)
        {
            SetUpSyncWorker();
        }

        void SetUpSyncWorker()
        {
            if (UserAuthService.IsAuthenticated == true)
            {
                // In the foreground, the clamp below raises the 5-minute value to WorkManager's
                // 15-minute minimum period; in the background, 60 minutes passes through
                // unchanged.
                var syncInterval = TimeSpan.FromMinutes(IsRunning ? 5 : 60); // sync period should be at least 15 min
                var syncDelay = TimeSpan.FromMinutes(5);
                // Failed runs are retried with exponential backoff that starts at 10 seconds.
                var syncBackoff = TimeSpan.FromMilliseconds(10 * 1000);

                syncInterval = syncInterval.TotalMilliseconds < PeriodicWorkRequest.MinPeriodMillis ? TimeSpan.FromMilliseconds(PeriodicWorkRequest.MinPeriodMillis) : syncInterval;
                // This span is passed to the builder as its flex interval and is raised only if it
                // falls below WorkManager's minimum flex.
                syncDelay = syncDelay.TotalMilliseconds < PeriodicWorkRequest.MinFlexMillis ? TimeSpan.FromMilliseconds(PeriodicWorkRequest.MinFlexMillis) : syncDelay;

                var constraints = new Constraints.Builder().SetRequiredNetworkType(NetworkType.Connected).Build();

                var workRequest = new PeriodicWorkRequest.Builder(typeof(ApiCacheSyncWorker), syncInterval, syncDelay)
                                                         .SetBackoffCriteria(BackoffPolicy.Exponential, syncBackoff)
                                                         .SetConstraints(constraints)
                                                         .AddTag(nameof(ApiCacheSyncWorker))
                                                         .Build();

                // Replace swaps out any job already queued under this name, so repeated resumes
                // and pauses leave one job that follows the latest state. Runs wait for a
                // connected network.
                WorkManager.GetInstance(this).EnqueueUniquePeriodicWork(nameof(ApiCacheSyncWorker), ExistingPeriodicWorkPolicy.Replace, workRequest);
            }
            else
            {
                // Any value of IsAuthenticated other than true cancels by the tag that the request
                // above also sets.
                WorkManager.GetInstance(this).CancelAllWorkByTag(nameof(ApiCacheSyncWorker));
            }
        }
    }
}
