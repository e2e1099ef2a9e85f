// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and the platform services Xamarin.Forms runs on
// (main thread, timers, ticker, named sizes, isolated storage, device info), written from the app's calls.
// The main thread is the device's main loop (Android.StandIn.MainLoop).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Sets Xamarin.Forms up on the device: platform services, device info and idiom, the system
    /// resources, and the registrations (renderers, image source handlers, effects, dependencies)
    /// found in the app's assemblies.
    /// </summary>
    public static class Forms
    {
        static readonly object sInitLock = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>The context Forms was initialised with (the activity).</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        internal static Context ActivityContext { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            lock (sInitLock)
            {
#pragma warning disable 618
                Context = activity;
#pragma warning restore 618
                ActivityContext = activity;
                if (IsInitialized)
                {
                    return;
                }

                LoadAppAssemblies(activity);

                Device.PlatformServices = new Platform.Android.AndroidPlatformServices(activity);
                Device.Info = new Platform.Android.AndroidDeviceInfo(activity);
                Device.SetIdiom(activity.Resources.Configuration.SmallestScreenWidthDp >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();

                // Renderers and image source handlers of every loaded assembly; effects
                // ([ExportEffect] with [ResolutionGroupName]) and [Dependency] types come along.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportImageSourceHandlerAttribute) });

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Loads the assemblies the app ships (everything its Android assembly references, transitively),
        /// as Xamarin.Android preloads the assemblies of the package at start, so the registrations
        /// in all of them are found.
        /// </summary>
        static void LoadAppAssemblies(Context activity)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<Assembly>();
            foreach (var root in new[] { activity.GetType().Assembly, activity.ApplicationContext?.GetType().Assembly })
            {
                if (root != null && seen.Add(root.GetName().Name))
                {
                    pending.Enqueue(root);
                }
            }

            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (IsFrameworkName(reference.Name) || !seen.Add(reference.Name))
                    {
                        continue;
                    }

                    try
                    {
                        pending.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                    {
                        // Not shipped with the app (a reference only the compiler needed).
                    }
                }
            }
        }

        internal static bool IsFrameworkName(string name) =>
            string.IsNullOrEmpty(name) || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
            || name == "netstandard" || name == "mscorlib";
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>What Xamarin.Forms asks of the platform, answered by the device.</summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient sHttpClient = new HttpClient(new global::Xamarin.Android.Net.AndroidClientHandler());

        readonly Context _context;
        IsolatedStorageFile _isolatedStorage;

        public AndroidPlatformServices(Context context)
        {
            _context = context;
        }

        public bool IsInvokeRequired => !MainLoop.Main.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Main.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }

                return text.ToString();
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>The sizes (in sp) of Android's text appearances.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType))
                    {
                        return 18;
                    }

                    return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            Platform.GetNativeSize(view, widthConstraint, heightConstraint);

        /// <summary>Downloads through the device's HTTP stack (AndroidClientHandler), so the host map applies.</summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var response = await sHttpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var copy = new MemoryStream();
                await response.Content.CopyToAsync(copy).ConfigureAwait(false);
                copy.Position = 0;
                return copy;
            }
        }

        /// <summary>The app's isolated store: a folder in its private files.</summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            _isolatedStorage ?? (_isolatedStorage = new IsolatedStorageFile(Path.Combine(_context.FilesDir.AbsolutePath, ".isolated")));

        /// <summary>Opens the address with whatever app views it (an ACTION_VIEW intent).</summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString));
            (Forms.ActivityContext ?? _context).StartActivity(intent);
        }

        public void QuitApplication()
        {
            if ((Forms.ActivityContext ?? _context) is global::Android.App.Activity activity)
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// Calls back on the main thread every interval until the callback returns false. The first
        /// tick counts as pending work like any short delay; the repeats (an endless animation timer)
        /// do not keep the main loop busy.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    MainLoop.Main.PostDelayed(Tick, interval, keepsBusy: false);
                }
            }

            MainLoop.Main.PostDelayed(Tick, interval);
        }
    }

    /// <summary>
    /// The animation ticker. The device runs with animations off (animator duration scale 0), so Forms
    /// finishes its animations at once; anything still inserted ticks on the main thread.
    /// </summary>
    internal sealed class AndroidTicker : Ticker
    {
        Timer _timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            DisableTimer();
            _timer = new Timer(_ => MainLoop.Main.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>The screen, from the context's display metrics.</summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly Context _context;

        public AndroidDeviceInfo(Context context)
        {
            _context = context;
            CurrentOrientation = _context.Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape
                ? DeviceOrientation.Landscape
                : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize
        {
            get
            {
                var metrics = _context.Resources.DisplayMetrics;
                return new Size(metrics.WidthPixels, metrics.HeightPixels);
            }
        }

        public override Size ScaledScreenSize
        {
            get
            {
                var pixels = PixelScreenSize;
                return new Size(pixels.Width / ScalingFactor, pixels.Height / ScalingFactor);
            }
        }

        public override double ScalingFactor => _context.Resources.DisplayMetrics.Density;
    }

    /// <summary>The system resources (Device.Styles): none beyond what the app defines.</summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>An isolated store rooted in a folder; paths are relative to it.</summary>
    internal sealed class IsolatedStorageFile : IIsolatedStorageFile
    {
        readonly string _root;

        public IsolatedStorageFile(string root)
        {
            _root = root;
            Directory.CreateDirectory(_root);
        }

        string Full(string path) => Path.Combine(_root, (path ?? string.Empty).TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
