// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Context and ContextWrapper: one app in one process, so every context reaches the same device state
// (storage under $HOME, the app's resources, the content resolver, system services).
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        static ContentResolver sContentResolver;

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>window, clipboard, input_method and notification give their managers; other names give null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // "activity", "connectivity" and "layout_inflater" fall to null here, though Android
            // returns an ActivityManager, a ConnectivityManager and a LayoutInflater for them.
            switch (name)
            {
                case WindowService:
                    return new Android.Views.WindowManager();
                case ClipboardService:
                    return new ClipboardManager();
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case NotificationService:
                    return NotificationManagerInstance;
                default:
                    return null;
            }
        }

        /// <summary>The system service of the given class (AutofillManager, InputMethodManager, ClipboardManager, NotificationManager, a window manager), or null.</summary>
        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass)
        {
            var type = serviceClass?.Type;
            if (type == typeof(Android.Views.Autofill.AutofillManager))
            {
                return new Android.Views.Autofill.AutofillManager();
            }

            if (type == typeof(Android.Views.InputMethods.InputMethodManager))
            {
                return GetSystemService(InputMethodService);
            }

            if (type == typeof(ClipboardManager))
            {
                return GetSystemService(ClipboardService);
            }

            if (type == typeof(Android.App.NotificationManager))
            {
                return GetSystemService(NotificationService);
            }

            if (type == typeof(Android.Views.IWindowManager))
            {
                return GetSystemService(WindowService);
            }

            return null;
        }

        static Android.App.NotificationManager NotificationManagerInstance => Android.App.NotificationManager.Instance;

        public virtual Resources Resources => ResourceTable.AppResources;

        public virtual string PackageName => Device.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ContentResolver ContentResolver => sContentResolver ?? (sContentResolver = new ContentResolver(this));

        public virtual Context ApplicationContext => Device.Application;

        public virtual Android.OS.Looper MainLooper => Android.OS.Looper.MainLooper;

        Resources.Theme _appTheme;

        /// <summary>The theme the app's [Application] attribute names (activities have their own).</summary>
        public virtual Resources.Theme Theme
        {
            get
            {
                if (_appTheme == null)
                {
                    var theme = Resources.NewTheme();
                    theme.ApplyStyle(System.Reflection.CustomAttributeExtensions.GetCustomAttribute<Android.App.ApplicationAttribute>(Device.Application.GetType())?.Theme);
                    _appTheme = theme;
                }

                return _appTheme;
            }
        }

        public virtual AssetManager Assets => AssetManager.Instance;

        /// <summary>$HOME/cache, created when missing.</summary>
        public virtual Java.IO.File CacheDir => new Java.IO.File(Device.DataPath("cache"));

        /// <summary>$HOME/files, created when missing.</summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.DataPath("files"));

        /// <summary>$HOME/external/&lt;type&gt; ($HOME/external for null), created when missing.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(type == null ? Device.DataPath("external") : Device.DataPath("external", type));

        public virtual Java.IO.File ExternalCacheDir => new Java.IO.File(Device.DataPath("external-cache"));

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id, Theme);

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id, Theme);

        /// <summary>Records the intent (Device.StartedIntents); no other app runs on this device.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            Device.RecordIntent(this, intent, null);
        }

        /// <summary>
        /// The resource id is ignored, so Theme still gives the application's theme. On Android
        /// this call sets the context's theme.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
        }

        /// <summary>Every permission is granted on this device.</summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual void SendBroadcast(Intent intent)
        {
            // The intent is only logged, and no registered receiver gets it as it would on
            // Android.
            Device.WriteLog(Android.Util.LogPriority.Info, "ActivityManager", "broadcast " + intent);
        }
    }

    /// <summary>
    /// Unlike Android's ContextWrapper, no member forwards to the base context. Resources, paths
    /// and services all come from Context's shared device state, whatever base is held.
    /// </summary>
    public class ContextWrapper : Context
    {
        Context _base;

        public ContextWrapper(Context @base)
        {
            _base = @base;
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context BaseContext => _base;

        protected virtual void AttachBaseContext(Context @base)
        {
            // A second call replaces the base here, while Android throws IllegalStateException
            // when a base context is already set.
            _base = @base;
        }
    }
}
