// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts a Forms application, written from
// the app's calls. LoadApplication makes the application current and puts its pages on the screen
// (Platform); the activity's lifecycle reaches the application as Android's does: the first OnStart
// sends start, OnStop sleep, OnRestart resume. The back button goes to the Forms pages first.
using System;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        enum LifecycleState
        {
            Uninitialized,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnRestart,
            OnDestroy
        }

        Application _application;
        Platform _platform;
        LifecycleState _currentState = LifecycleState.Uninitialized;
        bool _started;

        protected FormsAppCompatActivity()
        {
        }

        /// <summary>The layout of the tab bar (TabbedPage); set before OnCreate.</summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>The layout of the toolbar (NavigationPage); set before OnCreate.</summary>
        public static int ToolbarResource { get; set; }

        /// <summary>The Forms pages' host of this activity (null before LoadApplication).</summary>
        internal Platform Platform => _platform;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _currentState = LifecycleState.OnCreate;
        }

        /// <summary>Shows the application's pages in this activity; it starts with the activity's next OnStart.</summary>
        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (ReferenceEquals(application, _application))
            {
                return;
            }

            _platform?.Dispose();
            _application = application;
            Xamarin.Forms.Application.Current = application;
            _platform = new Platform(this, application);

            // Loaded after the activity started: the application starts now.
            if (_currentState == LifecycleState.OnStart || _currentState == LifecycleState.OnResume)
            {
                SendStart();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            var previous = _currentState;
            _currentState = LifecycleState.OnStart;
            if (previous == LifecycleState.OnRestart)
            {
                if (_started)
                {
                    _application?.SendResume();
                }
            }
            else
            {
                SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _currentState = LifecycleState.OnResume;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _currentState = LifecycleState.OnPause;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _currentState = LifecycleState.OnStop;
            if (_started)
            {
                _application?.SendSleep();
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            _currentState = LifecycleState.OnRestart;
        }

        protected override void OnDestroy()
        {
            _currentState = LifecycleState.OnDestroy;
            _platform?.Dispose();
            _platform = null;
            base.OnDestroy();
        }

        /// <summary>The Forms pages handle back first (modal pop, navigation pop, flyout close); otherwise the activity's own back.</summary>
        public override void OnBackPressed()
        {
            if (_platform != null && _platform.SendBackButtonPressed())
            {
                return;
            }

            base.OnBackPressed();
        }

        void SendStart()
        {
            if (_started || _application == null)
            {
                return;
            }

            _started = true;
            _application.SendStart();
        }
    }
}
