// Stand-in for MvvmCross.Forms' Android platform (MvvmCross.Forms.Platforms.Android.*), written from the
// app's calls: the Forms Android setup (the app's Setup derives from it and overrides its steps), the
// presenter that owns the Forms application, and the activity that hosts the Forms pages and starts the app.
//
// The start as implemented:
//   MainApplication (MvxAndroidApplication): OnCreate -> RegisterSetup -> RegisterSetupType<Setup>().
//   Launcher activity (MvxFormsAppCompatActivity) OnCreate:
//     MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized(), which creates
//     the Setup, gives it the application context (PlatformInitialize) and runs, on the main thread:
//       InitializePrimary: IoC, CreateLogProvider / CreateLogFactory, InitializeFirstChance;
//       InitializeSecondary: the application (TApp), the view lookup (GetViewAssemblies,
//         InitializeLookupDictionary), CreateViewDispatcher -> CreateViewPresenter (which reads
//         FormsApplication: Forms.Init with the current activity, then TFormsApp is created), the view model
//         loader, the navigation service, TApp.Initialize, InitializeLastChance;
//     base.OnCreate; LoadApplication(FormsApplication); the app start (IMvxAppStart.StartAsync) once.
//   The activity's OnStart then starts the Forms application (OnStart), OnStop sends sleep, OnRestart resume.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Microsoft.Extensions.Logging;
using MvvmCross.Core;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MvvmCross.Forms.Platforms.Android.Core
{
    /// <summary>
    /// Setup of a Forms app on Android. Beyond the core steps it has the application context, the Forms
    /// application (created on first use, after Forms.Init) and the Android presenter (CreateViewPresenter),
    /// which the view dispatcher hands every request to, on the main thread.
    /// </summary>
    public abstract class MvxFormsAndroidSetup<TApplication, TFormsApplication> : MvxSetup<TApplication>, IMvxAndroidSetup
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        Context _applicationContext;
        Xamarin.Forms.Application _formsApplication;

        protected MvxFormsAndroidSetup()
        {
        }

        public virtual void PlatformInitialize(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>The application context given by the setup singleton.</summary>
        public Context ApplicationContext => _applicationContext ?? global::Android.App.Application.Context;

        /// <summary>
        /// The Forms application, created on first use. Forms is initialised first (with the current
        /// activity, or the application context when no activity is up yet).
        /// </summary>
        public virtual Xamarin.Forms.Application FormsApplication
        {
            get
            {
                if (!Xamarin.Forms.Forms.IsInitialized)
                {
                    Context context = Xamarin.Essentials.Platform.CurrentActivity ?? ApplicationContext;
                    Xamarin.Forms.Forms.Init(context, null);
                }

                return _formsApplication ?? (_formsApplication = CreateFormsApplication());
            }
        }

        protected virtual Xamarin.Forms.Application CreateFormsApplication() => new TFormsApplication();

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() =>
            new MvvmCross.Forms.Platforms.Android.Presenters.MvxFormsAndroidViewPresenter(GetViewAssemblies(), FormsApplication);

        /// <summary>
        /// The presenter is created here (CreateViewPresenter) and registered as IMvxViewPresenter,
        /// IMvxAndroidViewPresenter and, unless registered already, IMvxFormsViewPresenter; the
        /// dispatcher runs its requests on the device's main thread.
        /// </summary>
        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            var presenter = CreateViewPresenter();
            IocProvider.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            IocProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
            if (presenter is IMvxFormsViewPresenter formsPresenter && !IocProvider.CanResolve<IMvxFormsViewPresenter>())
            {
                IocProvider.RegisterSingleton<IMvxFormsViewPresenter>(formsPresenter);
            }

            return new MvxViewDispatcher(presenter, MainLoop.Main.SynchronizationContext);
        }

        /// <summary>The core's view assemblies and the Forms application's (where the pages are).</summary>
        public override IEnumerable<Assembly> GetViewAssemblies() =>
            base.GetViewAssemblies().Append(typeof(TFormsApplication).Assembly).Distinct().ToArray();
    }
}

namespace MvvmCross.Forms.Platforms.Android.Presenters
{
    /// <summary>
    /// The Android presenter of a Forms app: every request goes to its page presenter
    /// (FormsPagePresenter). The Forms pages are hosted by the Forms activity, and the app has no
    /// Android views of its own to close.
    /// </summary>
    public class MvxFormsAndroidViewPresenter : MvxFormsViewPresenter, IMvxAndroidViewPresenter
    {
        public MvxFormsAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies, Xamarin.Forms.Application formsApplication)
            : base(formsApplication)
        {
            AndroidViewAssemblies = (androidViewAssemblies ?? Enumerable.Empty<Assembly>()).ToList().AsReadOnly();
        }

        /// <summary>The assemblies the Android views (activities) are looked for in.</summary>
        public IReadOnlyList<Assembly> AndroidViewAssemblies { get; }

        public override Task<bool> ShowPlatformHost(Type hostViewModel = null) => Task.FromResult(true);

        public override Task<bool> ClosePlatformViews() => Task.FromResult(true);
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    /// <summary>
    /// The activity that hosts the Forms pages: OnCreate makes sure the setup has run, loads the setup's
    /// Forms application, and starts the app (IMvxAppStart) once.
    /// </summary>
    public class MvxFormsAppCompatActivity<TMvxAndroidSetup, TApplication, TFormsApplication> : FormsAppCompatActivity
        where TMvxAndroidSetup : MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        protected MvxFormsAppCompatActivity()
        {
            if (MvxSetup.RegisteredSetupType == null)
            {
                this.RegisterSetupType<TMvxAndroidSetup>();
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            var singleton = MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext);
            singleton.EnsureInitialized();

            base.OnCreate(bundle);

            var setup = singleton.PlatformSetup<MvxFormsAndroidSetup<TApplication, TFormsApplication>>()
                ?? throw new InvalidOperationException("The registered setup " + singleton.Setup?.GetType().FullName
                    + " is no MvxFormsAndroidSetup<" + typeof(TApplication).Name + ", " + typeof(TFormsApplication).Name + ">");
            LoadApplication(setup.FormsApplication);
            RunAppStart(bundle);
        }

        /// <summary>Starts the app (its first view model) unless it has been started.</summary>
        protected virtual void RunAppStart(Bundle bundle)
        {
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            if (appStart.IsStarted)
            {
                return;
            }

            appStart.StartAsync(GetAppStartHint(bundle)).ContinueWith(
                task => MvxLogHost.Default.LogError(task.Exception, "The app start failed"),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        protected virtual object GetAppStartHint(object hint = null) => null;
    }
}
