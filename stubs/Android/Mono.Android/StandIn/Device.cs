// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The device: the only place the device stand-in talks to Mono.Android besides the normal Android API.
// It keeps what a phone would keep for the app (its storage folder, activities, intents started,
// notifications, scheduled work, dialogs on screen, installed apps, network, content providers, host
// map, clipboard, log) and lets the device stand-in act as the phone (launch and move activities,
// answer activity results, run work, change the network).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Xamarin.Essentials;

namespace Android.StandIn
{
    public static class Device
    {
        static readonly object sLock = new object();

        #region Storage and manifest

        /// <summary>The device's data folder for the app: $HOME (the device stand-in sets HOME first).</summary>
        public static string DataDirectory
        {
            get
            {
                var home = System.Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home))
                {
                    home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                }

                return home;
            }
        }

        /// <summary>A folder under the data folder, created when missing.</summary>
        internal static string DataPath(params string[] parts)
        {
            var path = Path.Combine(new[] { DataDirectory }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        static string sManifestPath;
        static AppManifest sManifest;

        /// <summary>The app's AndroidManifest.xml; by default AndroidManifest.xml or Properties/AndroidManifest.xml beside the program.</summary>
        public static string ManifestPath
        {
            get => sManifestPath ?? AppManifest.FindDefaultPath();
            set
            {
                sManifestPath = value;
                sManifest = null;
            }
        }

        public static AppManifest Manifest => sManifest ?? (sManifest = AppManifest.Load(ManifestPath));

        static string sPackageName;
        static string sVersionName;

        /// <summary>The app's package name: from the manifest unless set.</summary>
        public static string PackageName
        {
            get => sPackageName ?? Manifest.PackageName ?? Assembly.GetEntryAssembly()?.GetName().Name?.ToLowerInvariant() ?? "app";
            set => sPackageName = value;
        }

        /// <summary>The app's version name: from the manifest unless set.</summary>
        public static string VersionName
        {
            get => sVersionName ?? Manifest.VersionName ?? "1.0";
            set => sVersionName = value;
        }

        #endregion

        #region Display

        /// <summary>The phone's screen: 360 x 640 dp at density 3 (480 dpi). The device stand-in may set another size before the app starts (e.g. 800 dp wide for a tablet).</summary>
        public static int ScreenWidthDp { get; set; } = 360;
        public static int ScreenHeightDp { get; set; } = 640;
        public const float Density = 3.0f;
        public const int StatusBarHeightDp = 24;
        public static int ScreenWidthPixels => (int)(ScreenWidthDp * Density);
        public static int ScreenHeightPixels => (int)(ScreenHeightDp * Density);

        /// <summary>Whether the app asked for the soft keyboard (InputMethodManager) and has not hidden it.</summary>
        public static bool IsSoftKeyboardShown { get; internal set; }

        #endregion

        #region Application and activities

        static Application sApplication;
        static readonly List<Activity> sActivities = new List<Activity>();

        /// <summary>The app's Application (the first one created).</summary>
        public static Application Application
        {
            get
            {
                if (sApplication == null)
                {
                    // Code that runs before any Application exists still gets a context.
                    lock (sLock)
                    {
                        if (sApplication == null)
                        {
                            sApplication = new Application(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                        }
                    }
                }

                return sApplication;
            }
        }

        internal static void RegisterApplication(Application application)
        {
            lock (sLock)
            {
                if (sApplication == null || sApplication.GetType() == typeof(Application))
                {
                    sApplication = application;
                }
            }
        }

        /// <summary>Activities not destroyed, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (sLock)
                {
                    return sActivities.ToList();
                }
            }
        }

        /// <summary>The top activity (Xamarin.Essentials' Platform.CurrentActivity follows it).</summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (sLock)
                {
                    return sActivities.LastOrDefault();
                }
            }
        }

        /// <summary>The activity in the resumed state, or null when the app is in the background.</summary>
        public static Activity ResumedActivity
        {
            get
            {
                lock (sLock)
                {
                    return sActivities.LastOrDefault(a => a.LifecycleState == ActivityLifecycleState.Resumed);
                }
            }
        }

        public static event EventHandler ActivitiesChanged;

        /// <summary>Where the activity is in its lifecycle.</summary>
        public static ActivityLifecycleState GetLifecycleState(Activity activity) => activity.LifecycleState;

        /// <summary>The view the activity set as its content (SetContentView), or null.</summary>
        public static View GetContentView(Activity activity) => activity.ContentView;

        /// <summary>The class with [Application] in the loaded assemblies, if any.</summary>
        public static Type FindApplicationType() =>
            LoadedTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ApplicationAttribute>() != null);

        /// <summary>The activity with [Activity(MainLauncher = true)] in the loaded assemblies, if any.</summary>
        public static Type FindLauncherActivityType() =>
            LoadedTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>
        /// Starts the app's process as Android does, on the main loop: the application is constructed
        /// (handle constructor), the manifest's content providers are created and get OnCreate
        /// (unless installProviders is false), then the application's OnCreate runs.
        /// </summary>
        public static Application CreateApplication(Type applicationType, bool installProviders = true)
        {
            return MainLoop.Main.Invoke(() =>
            {
                var application = (Application)CreatePeer(applicationType);
                RegisterApplication(application);
                if (installProviders)
                {
                    RegisterManifestProviders();
                }

                application.OnCreate();
                return application;
            });
        }

        /// <summary>
        /// Starts an activity of the given type as the launcher or an explicit intent would: the one on
        /// top is paused, the new one gets OnCreate(null), OnStart, OnResume, then the old one OnStop.
        /// Runs on the main loop and returns the new activity.
        /// </summary>
        public static Activity LaunchActivity(Type activityType, Intent intent = null)
        {
            return MainLoop.Main.Invoke(() =>
            {
                var previous = CurrentActivity;
                if (previous != null && previous.LifecycleState == ActivityLifecycleState.Resumed)
                {
                    previous.PerformPause();
                }

                var activity = (Activity)CreatePeer(activityType);
                activity.Intent = intent ?? new Intent(Intent.ActionMain);
                lock (sLock)
                {
                    sActivities.Add(activity);
                }

                ActivitiesChanged?.Invoke(null, EventArgs.Empty);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();

                if (previous != null && previous.LifecycleState == ActivityLifecycleState.Paused)
                {
                    previous.PerformStop();
                }

                return activity;
            });
        }

        /// <summary>The app goes to the background (home button): the top activity gets OnPause and OnStop.</summary>
        public static void MoveToBackground()
        {
            MainLoop.Main.Invoke(() =>
            {
                var activity = CurrentActivity;
                if (activity == null)
                {
                    return;
                }

                if (activity.LifecycleState == ActivityLifecycleState.Resumed)
                {
                    activity.PerformPause();
                }

                if (activity.LifecycleState == ActivityLifecycleState.Paused)
                {
                    activity.PerformStop();
                }
            });
        }

        /// <summary>The app comes back: the top activity gets OnRestart, OnStart, OnResume.</summary>
        public static void MoveToForeground()
        {
            MainLoop.Main.Invoke(() =>
            {
                var activity = CurrentActivity;
                if (activity == null)
                {
                    return;
                }

                if (activity.LifecycleState == ActivityLifecycleState.Stopped)
                {
                    activity.PerformRestart();
                    activity.PerformStart();
                }

                if (activity.LifecycleState == ActivityLifecycleState.Started || activity.LifecycleState == ActivityLifecycleState.Paused)
                {
                    activity.PerformResume();
                }
            });
        }

        /// <summary>The back button: the top activity's OnBackPressed.</summary>
        public static void PressBack()
        {
            MainLoop.Main.Invoke(() => CurrentActivity?.OnBackPressed());
        }

        /// <summary>Ends an activity (Activity.Finish): OnPause, OnStop, OnDestroy; the one below comes back.</summary>
        internal static void FinishActivity(Activity activity)
        {
            MainLoop.Main.Post(() =>
            {
                bool wasTop;
                lock (sLock)
                {
                    if (!sActivities.Contains(activity))
                    {
                        return;
                    }

                    wasTop = sActivities.LastOrDefault() == activity;
                }

                if (activity.LifecycleState == ActivityLifecycleState.Resumed)
                {
                    activity.PerformPause();
                }

                Activity below = null;
                lock (sLock)
                {
                    sActivities.Remove(activity);
                    below = wasTop ? sActivities.LastOrDefault() : null;
                }

                if (below != null && below.LifecycleState == ActivityLifecycleState.Stopped)
                {
                    below.PerformRestart();
                    below.PerformStart();
                    below.PerformResume();
                }

                if (activity.LifecycleState == ActivityLifecycleState.Paused || activity.LifecycleState == ActivityLifecycleState.Started)
                {
                    activity.PerformStop();
                }

                activity.PerformDestroy();
                ActivitiesChanged?.Invoke(null, EventArgs.Empty);
            });
        }

        static object CreatePeer(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var handleCtor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            if (handleCtor != null && type.GetConstructor(Type.EmptyTypes) == null)
            {
                return handleCtor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
            }

            return Activator.CreateInstance(type, nonPublic: true);
        }

        static bool sAppAssembliesLoaded;

        /// <summary>Loads the program's assemblies and those they reference (not the framework's), as the app's classes live there.</summary>
        static void LoadAppAssemblies()
        {
            if (sAppAssembliesLoaded)
            {
                return;
            }

            sAppAssembliesLoaded = true;
            var pending = new Stack<Assembly>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                pending.Push(entry);
            }

            while (pending.Count > 0)
            {
                foreach (var reference in pending.Pop().GetReferencedAssemblies())
                {
                    var name = reference.Name ?? string.Empty;
                    if (!seen.Add(name) || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
                        || name == "netstandard" || name == "mscorlib")
                    {
                        continue;
                    }

                    try
                    {
                        pending.Push(Assembly.Load(reference));
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                    {
                    }
                }
            }

            // The compiler keeps only references that are used, so the program's folder is read as well.
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.Ordinal);
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (loaded.Contains(name) || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
                    || name == "netstandard" || name == "mscorlib")
                {
                    continue;
                }

                try
                {
                    Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (FileNotFoundException)
                {
                    // Not in the program's dependency list: loaded from its file.
                    try
                    {
                        Assembly.LoadFrom(file);
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                    {
                    }
                }
                catch (Exception e) when (e is FileLoadException || e is BadImageFormatException)
                {
                }
            }
        }

        internal static IEnumerable<Type> LoadedTypes()
        {
            LoadAppAssemblies();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || IsFrameworkAssembly(assembly))
                {
                    continue;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                {
                    yield return type;
                }
            }
        }

        internal static bool IsFrameworkAssembly(Assembly assembly)
        {
            var name = assembly.GetName().Name ?? string.Empty;
            return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
                || name == "netstandard" || name == "mscorlib";
        }

        #endregion

        #region Intents and activity results

        static readonly List<StartedIntent> sStartedIntents = new List<StartedIntent>();
        static readonly List<PendingActivityResult> sPendingResults = new List<PendingActivityResult>();

        /// <summary>Every intent started, oldest first.</summary>
        public static IReadOnlyList<StartedIntent> StartedIntents
        {
            get
            {
                lock (sLock)
                {
                    return sStartedIntents.ToList();
                }
            }
        }

        public static event EventHandler<StartedIntent> IntentStarted;

        /// <summary>StartActivityForResult calls still waiting for an answer.</summary>
        public static IReadOnlyList<PendingActivityResult> PendingActivityResults
        {
            get
            {
                lock (sLock)
                {
                    return sPendingResults.ToList();
                }
            }
        }

        internal static StartedIntent RecordIntent(Context context, Intent intent, int? requestCode)
        {
            var started = new StartedIntent(context, intent, requestCode);
            lock (sLock)
            {
                sStartedIntents.Add(started);
                if (requestCode.HasValue && requestCode.Value >= 0 && context is Activity activity)
                {
                    sPendingResults.Add(new PendingActivityResult(activity, intent, requestCode.Value, started));
                }
            }

            WriteLog(LogPriority.Info, "ActivityTaskManager", "START " + started);
            IntentStarted?.Invoke(null, started);
            return started;
        }

        /// <summary>
        /// Answers the latest pending StartActivityForResult with that request code: the activity's
        /// OnActivityResult runs on the main loop. False when none is pending.
        /// </summary>
        public static bool AnswerActivityResult(int requestCode, Result resultCode, Intent data)
        {
            PendingActivityResult pending;
            lock (sLock)
            {
                pending = sPendingResults.LastOrDefault(p => p.RequestCode == requestCode);
                if (pending == null)
                {
                    return false;
                }

                sPendingResults.Remove(pending);
            }

            MainLoop.Main.Post(() => pending.Activity.OnActivityResult(requestCode, resultCode, data));
            return true;
        }

        #endregion

        #region Notifications

        static readonly SortedDictionary<int, PostedNotification> sNotifications = new SortedDictionary<int, PostedNotification>();
        static readonly Dictionary<string, NotificationChannel> sChannels = new Dictionary<string, NotificationChannel>();

        /// <summary>The notifications shown, by id.</summary>
        public static IReadOnlyDictionary<int, PostedNotification> Notifications
        {
            get
            {
                lock (sLock)
                {
                    return new Dictionary<int, PostedNotification>(sNotifications);
                }
            }
        }

        public static IReadOnlyDictionary<string, NotificationChannel> NotificationChannels
        {
            get
            {
                lock (sLock)
                {
                    return new Dictionary<string, NotificationChannel>(sChannels);
                }
            }
        }

        public static event EventHandler NotificationsChanged;

        internal static void AddChannel(NotificationChannel channel)
        {
            lock (sLock)
            {
                sChannels[channel.Id] = channel;
            }
        }

        internal static NotificationChannel GetChannel(string id)
        {
            lock (sLock)
            {
                return id != null && sChannels.TryGetValue(id, out var channel) ? channel : null;
            }
        }

        internal static void PostNotification(int id, string tag, Notification notification)
        {
            lock (sLock)
            {
                sNotifications[id] = new PostedNotification(id, tag, notification);
            }

            NotificationsChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static void CancelNotification(int? id)
        {
            lock (sLock)
            {
                if (id.HasValue)
                {
                    sNotifications.Remove(id.Value);
                }
                else
                {
                    sNotifications.Clear();
                }
            }

            NotificationsChanged?.Invoke(null, EventArgs.Empty);
        }

        #endregion

        #region Work

        static readonly List<ScheduledWork> sWork = new List<ScheduledWork>();

        public static IReadOnlyList<ScheduledWork> ScheduledWork
        {
            get
            {
                lock (sLock)
                {
                    return sWork.ToList();
                }
            }
        }

        public static event EventHandler ScheduledWorkChanged;

        internal static void Schedule(string uniqueName, AndroidX.Work.WorkRequest request, bool replace)
        {
            lock (sLock)
            {
                var existing = uniqueName == null ? null : sWork.FirstOrDefault(w => w.UniqueName == uniqueName);
                if (existing != null)
                {
                    if (!replace)
                    {
                        return;
                    }

                    sWork.Remove(existing);
                }

                sWork.Add(new ScheduledWork(uniqueName, request));
            }

            ScheduledWorkChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static void CancelWork(Func<ScheduledWork, bool> match)
        {
            int removed;
            lock (sLock)
            {
                removed = sWork.RemoveAll(w => match(w));
            }

            if (removed > 0)
            {
                ScheduledWorkChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs every scheduled work now, as WorkManager would when its time comes: each worker is
        /// created with (Context, WorkerParameters) and its DoWork runs on a background thread. Work
        /// that needs the network is skipped while the device is offline. One-time work that ended is
        /// removed; periodic work stays.
        /// </summary>
        public static async Task<IReadOnlyList<WorkRunResult>> RunScheduledWorkAsync()
        {
            var results = new List<WorkRunResult>();
            foreach (var work in ScheduledWork)
            {
                if (work.RequiredNetworkType != AndroidX.Work.NetworkType.NotRequired && !IsOnline)
                {
                    results.Add(new WorkRunResult(work, "Skipped: no network", null, null));
                    continue;
                }

                if (work.RequiredNetworkType == AndroidX.Work.NetworkType.Unmetered && !IsWifi)
                {
                    results.Add(new WorkRunResult(work, "Skipped: no unmetered network", null, null));
                    continue;
                }

                WorkRunResult result;
                try
                {
                    var parameters = new AndroidX.Work.WorkerParameters(work.Id, work.Tags, work.RunCount);
                    var worker = (AndroidX.Work.ListenableWorker)Activator.CreateInstance(work.WorkerType, Application.ApplicationContext, parameters);
                    var outcome = await worker.RunWorkAsync().ConfigureAwait(false);
                    result = new WorkRunResult(work, outcome?.ToString() ?? "Failure", outcome, null);
                }
                catch (Exception e)
                {
                    var inner = e is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : e;
                    WriteLog(LogPriority.Error, "WM-WorkerWrapper", "Work " + work.UniqueName + " failed: " + inner);
                    result = new WorkRunResult(work, "Crashed: " + inner.GetType().Name + ": " + inner.Message, null, inner);
                }

                work.RunCount++;
                work.LastResult = result.Outcome;
                results.Add(result);

                if (work.Period == null && result.Result != null && !(result.Result is AndroidX.Work.ListenableWorker.Result.Retry))
                {
                    CancelWork(w => w == work);
                }
            }

            return results;
        }

        #endregion

        #region Dialogs

        static readonly List<DeviceDialog> sDialogs = new List<DeviceDialog>();

        /// <summary>The native dialogs on screen, oldest first (the last one is on top).</summary>
        public static IReadOnlyList<DeviceDialog> Dialogs
        {
            get
            {
                lock (sLock)
                {
                    return sDialogs.ToList();
                }
            }
        }

        public static event EventHandler DialogsChanged;

        /// <summary>Puts a dialog on the screen.</summary>
        public static void ShowDialog(DeviceDialog dialog)
        {
            lock (sLock)
            {
                if (sDialogs.Contains(dialog))
                {
                    return;
                }

                sDialogs.Add(dialog);
            }

            DialogsChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static void RemoveDialog(DeviceDialog dialog)
        {
            bool removed;
            lock (sLock)
            {
                removed = sDialogs.Remove(dialog);
            }

            if (removed)
            {
                DialogsChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        #endregion

        #region Installed packages

        static readonly Dictionary<string, string> sPackages = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>Other apps installed on the device (empty by default).</summary>
        public static IReadOnlyCollection<string> InstalledPackages
        {
            get
            {
                lock (sLock)
                {
                    return sPackages.Keys.ToList();
                }
            }
        }

        public static void InstallPackage(string packageName, string versionName = "1.0")
        {
            lock (sLock)
            {
                sPackages[packageName] = versionName;
            }
        }

        public static void UninstallPackage(string packageName)
        {
            lock (sLock)
            {
                sPackages.Remove(packageName);
            }
        }

        /// <summary>Whether the package is installed: another app in InstalledPackages, or the app itself.</summary>
        public static bool IsPackageInstalled(string packageName)
        {
            if (packageName == PackageName)
            {
                return true;
            }

            lock (sLock)
            {
                return sPackages.ContainsKey(packageName);
            }
        }

        internal static string InstalledVersion(string packageName)
        {
            if (packageName == PackageName)
            {
                return VersionName;
            }

            lock (sLock)
            {
                return sPackages.TryGetValue(packageName, out var version) ? version : null;
            }
        }

        #endregion

        #region Network

        static bool sOnline = true;
        static bool sWifi = true;

        public static bool IsOnline => sOnline;
        public static bool IsWifi => sOnline && sWifi;

        /// <summary>Switches the device's network; the app sees it through Xamarin.Essentials' connectivity.</summary>
        public static void SetNetwork(bool online, bool wifi)
        {
            sOnline = online;
            sWifi = wifi;
            var profiles = !online ? Array.Empty<ConnectionProfile>() : wifi ? new[] { ConnectionProfile.WiFi } : new[] { ConnectionProfile.Cellular };
            Xamarin.Essentials.Implementation.ConnectivityImplementation.SetNetwork(online ? NetworkAccess.Internet : NetworkAccess.None, profiles);
            WriteLog(LogPriority.Info, "ConnectivityService", online ? (wifi ? "network: wifi" : "network: cellular") : "network: none");
        }

        #endregion

        #region Content providers

        static readonly Dictionary<string, ContentProvider> sProviders = new Dictionary<string, ContentProvider>(StringComparer.Ordinal);
        static bool sManifestFileProvidersLoaded;

        /// <summary>The content providers by authority (the app's own and the system's).</summary>
        public static IReadOnlyDictionary<string, ContentProvider> ContentProviders
        {
            get
            {
                lock (sLock)
                {
                    return new Dictionary<string, ContentProvider>(sProviders);
                }
            }
        }

        /// <summary>Raised for ContentResolver.NotifyChange (URI changed).</summary>
        public static event EventHandler<Android.Net.Uri> ContentChanged;

        internal static void RaiseContentChanged(Android.Net.Uri uri) => ContentChanged?.Invoke(null, uri);

        /// <summary>
        /// Registers a provider for an authority as Android does at process start: the provider gets
        /// the application context and its OnCreate runs (on the calling thread, unless callOnCreate is false).
        /// </summary>
        public static void RegisterContentProvider(string authority, ContentProvider provider, bool callOnCreate = true)
        {
            provider.Attach(Application, authority);
            lock (sLock)
            {
                sProviders[authority] = provider;
            }

            if (callOnCreate)
            {
                provider.OnCreate();
            }
        }

        /// <summary>Registers an AndroidX FileProvider for the authority with the paths from an xml/filepaths-style file.</summary>
        public static void RegisterFileProvider(string authority, string filePathsXml)
        {
            var provider = new AndroidX.Core.Content.FileProvider();
            provider.LoadPaths(filePathsXml);
            RegisterContentProvider(authority, provider);
        }

        /// <summary>
        /// Creates and registers every provider the manifest names: FileProviders with their paths
        /// resource, and the app's own classes found by their [Register] name or class name. Returns
        /// the providers registered.
        /// </summary>
        public static IReadOnlyList<ContentProvider> RegisterManifestProviders(bool includeAppProviders = true)
        {
            var registered = new List<ContentProvider>();
            foreach (var entry in Manifest.Providers)
            {
                if (entry.Authorities.Count == 0 || ContentProviders.ContainsKey(entry.Authorities[0]))
                {
                    continue;
                }

                ContentProvider provider;
                if (entry.Name == "androidx.core.content.FileProvider" || entry.Name == "android.support.v4.content.FileProvider"
                    || entry.Name == typeof(AndroidX.Core.Content.FileProvider).FullName)
                {
                    var fileProvider = new AndroidX.Core.Content.FileProvider();
                    if (entry.MetaData.TryGetValue("android.support.FILE_PROVIDER_PATHS", out var resource) && resource != null)
                    {
                        fileProvider.LoadPaths(Android.Content.Res.ResourceTable.FindFile(resource));
                    }

                    provider = fileProvider;
                }
                else if (includeAppProviders)
                {
                    var type = FindProviderType(entry.Name);
                    if (type == null)
                    {
                        WriteLog(LogPriority.Warn, "ActivityThread", "No class for provider " + entry.Name);
                        continue;
                    }

                    provider = (ContentProvider)CreatePeer(type);
                }
                else
                {
                    continue;
                }

                foreach (var authority in entry.Authorities)
                {
                    RegisterContentProvider(authority, provider, callOnCreate: authority == entry.Authorities[0]);
                }

                registered.Add(provider);
            }

            return registered;
        }

        static Type FindProviderType(string name)
        {
            return LoadedTypes().FirstOrDefault(t => typeof(ContentProvider).IsAssignableFrom(t) && !t.IsAbstract
                && (t.GetCustomAttribute<RegisterAttribute>()?.Name?.Replace('/', '.') == name
                    || string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)));
        }

        internal static ContentProvider FindProvider(string authority)
        {
            if (authority == null)
            {
                return null;
            }

            lock (sLock)
            {
                if (sProviders.TryGetValue(authority, out var provider))
                {
                    return provider;
                }
            }

            // FileProviders need no code of the app: they come from the manifest on first use.
            if (!sManifestFileProvidersLoaded)
            {
                sManifestFileProvidersLoaded = true;
                RegisterManifestProviders(includeAppProviders: false);
                lock (sLock)
                {
                    if (sProviders.TryGetValue(authority, out var provider))
                    {
                        return provider;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Host map and HTTP

        static IReadOnlyDictionary<string, System.Uri> sHostMap;
        static int sHttpInFlight;

        /// <summary>Host name to base address, from ANDROID_HOSTS ("name=http://127.0.0.1:5080;name2=...") unless set.</summary>
        public static IReadOnlyDictionary<string, System.Uri> HostMap => sHostMap ?? (sHostMap = ParseHostMap(System.Environment.GetEnvironmentVariable("ANDROID_HOSTS")));

        public static void SetHostMap(string spec) => sHostMap = ParseHostMap(spec);

        static IReadOnlyDictionary<string, System.Uri> ParseHostMap(string spec)
        {
            var map = new Dictionary<string, System.Uri>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(spec))
            {
                return map;
            }

            foreach (var part in spec.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var index = part.IndexOf('=');
                if (index <= 0 || !System.Uri.TryCreate(part.Substring(index + 1).Trim(), UriKind.Absolute, out var target))
                {
                    throw new FormatException("ANDROID_HOSTS entry \"" + part + "\" is not name=scheme://host:port.");
                }

                map[part.Substring(0, index).Trim()] = target;
            }

            return map;
        }

        /// <summary>The address a request really goes to: a mapped host is replaced by its base address (scheme, host, port).</summary>
        public static System.Uri MapUri(System.Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || !HostMap.TryGetValue(uri.Host, out var target))
            {
                return uri;
            }

            var builder = new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            return builder.Uri;
        }

        /// <summary>HTTP requests sent through AndroidClientHandler and not answered yet.</summary>
        public static int HttpRequestsInFlight => Volatile.Read(ref sHttpInFlight);

        internal static void HttpStarted() => Interlocked.Increment(ref sHttpInFlight);

        internal static void HttpEnded() => Interlocked.Decrement(ref sHttpInFlight);

        /// <summary>
        /// Waits until the main loop is idle and no HTTP request is in flight, and stays so for a
        /// short while. False on timeout.
        /// </summary>
        public static bool WaitForSettled(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (!MainLoop.Main.WaitForIdle(end - DateTime.UtcNow))
                {
                    return false;
                }

                // Ticks of a repeating timer (an endless progress animation) are no work: WorkCount skips them.
                var executed = MainLoop.Main.WorkCount;
                Thread.Sleep(50);
                if (HttpRequestsInFlight == 0 && MainLoop.Main.IsIdle && MainLoop.Main.WorkCount == executed)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Clipboard

        static string sClipboard;

        public static string ClipboardText
        {
            get => sClipboard;
            set
            {
                sClipboard = value;
                ClipboardChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static event EventHandler ClipboardChanged;

        #endregion

        #region Log

        const int MaxLogEntries = 5000;
        static readonly LinkedList<LogEntry> sLog = new LinkedList<LogEntry>();

        /// <summary>Raised for every log line, on the writing thread.</summary>
        public static event EventHandler<LogEntry> LogWritten;

        /// <summary>The latest log lines (up to 5000), oldest first.</summary>
        public static IReadOnlyList<LogEntry> RecentLog
        {
            get
            {
                lock (sLog)
                {
                    return sLog.ToList();
                }
            }
        }

        public static void WriteLog(LogPriority priority, string tag, string message)
        {
            var entry = new LogEntry(priority, tag, message);
            lock (sLog)
            {
                sLog.AddLast(entry);
                if (sLog.Count > MaxLogEntries)
                {
                    sLog.RemoveFirst();
                }
            }

            LogWritten?.Invoke(null, entry);
        }

        #endregion

        #region Input

        /// <summary>A drag event for View.DispatchDragEvent, as another app's drag would deliver.</summary>
        public static DragEvent CreateDragEvent(DragAction action, float x, float y, ClipData clipData) =>
            new DragEvent(action, x, y, clipData);

        /// <summary>
        /// Drops the clip on the view as a drag from another app would: Started, Entered, Location, Drop
        /// and Ended reach the view's drag listener, on the main loop. Returns whether the drop was taken.
        /// </summary>
        public static bool DropOnView(View view, ClipData clipData)
        {
            return MainLoop.Main.Invoke(() =>
            {
                float x = view.Width / 2f;
                float y = view.Height / 2f;
                if (!view.DispatchDragEvent(CreateDragEvent(DragAction.Started, x, y, null)))
                {
                    return false;
                }

                view.DispatchDragEvent(CreateDragEvent(DragAction.Entered, x, y, null));
                view.DispatchDragEvent(CreateDragEvent(DragAction.Location, x, y, null));
                bool taken = view.DispatchDragEvent(CreateDragEvent(DragAction.Drop, x, y, clipData));
                var ended = CreateDragEvent(DragAction.Ended, x, y, null);
                ended.Result = taken;
                view.DispatchDragEvent(ended);
                return taken;
            });
        }

        /// <summary>A tap on the view's centre (Down then Up) through DispatchTouchEvent, on the main loop.</summary>
        public static void Tap(View view)
        {
            MainLoop.Main.Invoke(() =>
            {
                float x = view.Width / 2f;
                float y = view.Height / 2f;
                long now = System.Environment.TickCount64;
                view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, x, y, MetaKeyStates.None));
                view.DispatchTouchEvent(MotionEvent.Obtain(now, now + 50, MotionEventActions.Up, x, y, MetaKeyStates.None));
            });
        }

        #endregion
    }
}
