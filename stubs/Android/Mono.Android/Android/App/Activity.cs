// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Activities: the device (Device.LaunchActivity, MoveToBackground, MoveToForeground, PressBack) drives
// their lifecycle in Android's order on the main loop. Intents they start are recorded; results of
// StartActivityForResult wait for Device.AnswerActivityResult. Permission requests are granted.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        FragmentManager _fragmentManager;
        string _title;
        bool _titleSet;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal ActivityLifecycleState LifecycleState { get; private set; } = ActivityLifecycleState.Initialized;

        internal View ContentView { get; private set; }

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        public Intent Intent { get; set; }

        public Application Application => Device.Application;

        public override Context ApplicationContext => Device.Application;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => LifecycleState == ActivityLifecycleState.Destroyed;

        public IWindowManager WindowManager => new WindowManager();

        public FragmentManager FragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this));

        /// <summary>The title: as set, else the [Activity] label (a "@string/..." is looked up).</summary>
        public string Title
        {
            get
            {
                if (!_titleSet)
                {
                    var label = GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                    _title = ResolveLabel(label);
                    _titleSet = true;
                }

                return _title;
            }
            set
            {
                _title = value;
                _titleSet = true;
            }
        }

        string ResolveLabel(string label)
        {
            if (label == null || !label.StartsWith("@", StringComparison.Ordinal))
            {
                return label;
            }

            try
            {
                var id = Resources.GetIdentifier(label.TrimStart('@'), null, null);
                return id == 0 ? label : Resources.GetString(id);
            }
            catch (Resources.NotFoundException)
            {
                return label;
            }
        }

        public void SetContentView(View view)
        {
            if (ContentView != null && ContentView != view)
            {
                ContentView.DetachFromWindow();
            }

            ContentView = view;
            view?.AttachToWindow(new Android.OS.Binder());
        }

        public void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            if (view != null)
            {
                view.LayoutParameters = @params;
            }

            SetContentView(view);
        }

        /// <summary>Layout files are not inflated here: the content becomes an empty FrameLayout.</summary>
        public void SetContentView(int layoutResID) => SetContentView(new Android.Widget.FrameLayout(this));

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>Runs the action now on the main thread, else posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (MainLoop.Main.IsCurrentThread)
            {
                action();
            }
            else
            {
                MainLoop.Main.Post(action);
            }
        }

        public override void StartActivity(Intent intent)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            Device.RecordIntent(this, intent, null);
        }

        /// <summary>Recorded with its request code; the answer comes from Device.AnswerActivityResult.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            Device.RecordIntent(this, intent, requestCode);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => StartActivityForResult(intent, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }

            IsFinishing = true;
            Device.FinishActivity(this);
        }

        public virtual void OnBackPressed() => Finish();

        public DragAndDropPermissions RequestDragAndDropPermissions(DragEvent e) => new DragAndDropPermissions();

        /// <summary>Every permission is granted: OnRequestPermissionsResult follows on the main loop.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = (permissions ?? Array.Empty<string>()).Select(p => Permission.Granted).ToArray();
            MainLoop.Main.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>
        /// This stub always answers false, unlike Android, which answers true when the user has
        /// denied the permission before without asking not to be asked again.
        /// </summary>
        public virtual bool ShouldShowRequestPermissionRationale(string permission) => false;

        protected internal virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected internal virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected internal virtual void OnPostResume()
        {
        }

        protected internal virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected internal virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));

        protected internal virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));

        protected internal virtual void OnSaveInstanceState(Bundle outState) => Application.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            LifecycleState = ActivityLifecycleState.Created;
            OnCreate(savedInstanceState);
        }

        internal void PerformStart()
        {
            LifecycleState = ActivityLifecycleState.Started;
            OnStart();
        }

        internal void PerformRestart() => OnRestart();

        internal void PerformResume()
        {
            LifecycleState = ActivityLifecycleState.Resumed;
            OnResume();
            OnPostResume();
        }

        internal void PerformPause()
        {
            LifecycleState = ActivityLifecycleState.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            LifecycleState = ActivityLifecycleState.Stopped;
            OnStop();
        }

        internal void PerformDestroy()
        {
            LifecycleState = ActivityLifecycleState.Destroyed;
            OnDestroy();
            ContentView?.DetachFromWindow();
        }
    }
}
