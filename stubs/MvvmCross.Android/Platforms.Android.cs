// Stand-in for MvvmCross' Android platform (MvvmCross.Platforms.Android.*), written from the app's calls:
// the Android application that names the setup, the setup singleton that runs it once (activities and the
// app's DocumentsProvider ask for it), and the Android presenter interface.
using System;
using System.Runtime.ExceptionServices;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>
    /// The app's Application: RegisterSetup names the setup class (RegisterSetupType). It runs in
    /// OnCreate, and earlier when something (a content provider, created before Application.OnCreate)
    /// asks for the setup first.
    /// </summary>
    public abstract class MvxAndroidApplication : global::Android.App.Application
    {
        protected MvxAndroidApplication()
        {
            Instance = this;
        }

        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Instance = this;
        }

        public static MvxAndroidApplication Instance { get; private set; }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterSetup();
        }

        protected virtual void RegisterSetup()
        {
        }

        internal void EnsureSetupRegistered()
        {
            if (MvxSetup.RegisteredSetupType == null)
            {
                RegisterSetup();
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>The presenter an Android setup creates (CreateViewPresenter).</summary>
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>A setup that needs the application context before it runs.</summary>
    public interface IMvxAndroidSetup : IMvxSetup
    {
        void PlatformInitialize(Context applicationContext);
    }

    /// <summary>
    /// The one setup of the process: EnsureInitialized creates the registered setup class and runs it
    /// (InitializePrimary, InitializeSecondary) the first time, on the main thread; later calls, from any
    /// thread, return once it has run (or throw what made it fail).
    /// </summary>
    public class MvxAndroidSetupSingleton
    {
        static readonly object sInstanceLock = new object();
        static MvxAndroidSetupSingleton sInstance;

        readonly object _initLock = new object();
        readonly Context _applicationContext;
        IMvxSetup _setup;
        bool _initialized;
        ExceptionDispatchInfo _failure;

        protected MvxAndroidSetupSingleton(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public static MvxAndroidSetupSingleton Instance => sInstance;

        /// <summary>The setup once it is created (null before).</summary>
        public IMvxSetup Setup => _setup;

        public bool IsInitialized => _initialized;

        public TSetup PlatformSetup<TSetup>() where TSetup : class, IMvxSetup => _setup as TSetup;

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            if (sInstance == null)
            {
                lock (sInstanceLock)
                {
                    if (sInstance == null)
                    {
                        sInstance = new MvxAndroidSetupSingleton(applicationContext?.ApplicationContext ?? applicationContext);
                    }
                }
            }

            return sInstance;
        }

        public virtual void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            // UI setup (the Forms application, the presenter) belongs on the main thread.
            if (!MainLoop.Main.IsCurrentThread)
            {
                MainLoop.Main.Invoke(EnsureInitialized);
                return;
            }

            lock (_initLock)
            {
                if (_initialized)
                {
                    return;
                }

                // A setup that failed stays failed: later callers get its exception.
                _failure?.Throw();

                if (_setup == null)
                {
                    MvxAndroidApplication.Instance?.EnsureSetupRegistered();
                    _setup = MvxSetup.CreateRegisteredSetup();
                    (_setup as IMvxAndroidSetup)?.PlatformInitialize(_applicationContext);
                }

                try
                {
                    _setup.InitializePrimary();
                    _setup.InitializeSecondary();
                }
                catch (Exception e)
                {
                    _failure = ExceptionDispatchInfo.Capture(e);
                    throw;
                }

                _initialized = true;
            }
        }
    }
}
