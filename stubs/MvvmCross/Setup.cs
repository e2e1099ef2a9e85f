// Stand-in for MvvmCross: the setup sequence (MvvmCross.Core), written from the app's calls. Platform setups
// (the Android/Forms stand-in) derive from MvxSetup<TApplication> and override the virtual steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    public enum MvxSetupState
    {
        Uninitialized,
        InitializingPrimary,
        InitializedPrimary,
        InitializingSecondary,
        Initialized
    }

    public interface IMvxSetup
    {
        MvxSetupState State { get; }
        void InitializePrimary();
        void InitializeSecondary();
        IEnumerable<Assembly> GetViewAssemblies();
        IEnumerable<Assembly> GetViewModelAssemblies();
    }

    /// <summary>
    /// The start sequence. InitializePrimary: IoC (MvxIoCProvider.Initialize), logging
    /// (CreateLogProvider/CreateLogFactory, registered as ILoggerProvider/ILoggerFactory),
    /// InitializeFirstChance. InitializeSecondary: the application (CreateApp, registered as
    /// IMvxApplication), the view lookup (IMvxViewsContainer, from the view assemblies and
    /// InitializeLookupDictionary), the view dispatcher (CreateViewDispatcher, registered as
    /// IMvxViewDispatcher and IMvxMainThreadAsyncDispatcher), the view model loader, the navigation
    /// service, then the application's Initialize and InitializeLastChance. The platform then resolves
    /// IMvxAppStart and starts it.
    /// </summary>
    public abstract class MvxSetup : IMvxSetup
    {
        private static Type s_registeredSetupType;
        private static Assembly[] s_registeredAssemblies = Array.Empty<Assembly>();

        public static Type RegisteredSetupType => s_registeredSetupType;

        /// <summary>Names the setup class the platform creates at start, and extra view assemblies.</summary>
        public static void RegisterSetupType<TSetup>(params Assembly[] assemblies) where TSetup : MvxSetup, new()
        {
            s_registeredSetupType = typeof(TSetup);
            s_registeredAssemblies = assemblies ?? Array.Empty<Assembly>();
        }

        /// <summary>A new instance of the registered setup class.</summary>
        public static IMvxSetup CreateRegisteredSetup()
        {
            if (s_registeredSetupType == null)
                throw new InvalidOperationException("No setup type is registered; call RegisterSetupType first");
            return (IMvxSetup)Activator.CreateInstance(s_registeredSetupType);
        }

        public MvxSetupState State { get; private set; }

        protected IMvxIoCProvider IocProvider { get; private set; }

        public virtual void InitializePrimary()
        {
            if (State != MvxSetupState.Uninitialized)
                return;
            State = MvxSetupState.InitializingPrimary;
            IocProvider = InitializeIoC();
            IocProvider.RegisterSingleton<IMvxSetup>(this);
            InitializeLoggingServices(IocProvider);
            InitializeFirstChance(IocProvider);
            State = MvxSetupState.InitializedPrimary;
        }

        public virtual void InitializeSecondary()
        {
            if (State == MvxSetupState.InitializingSecondary || State == MvxSetupState.Initialized)
                return;
            if (State != MvxSetupState.InitializedPrimary)
                throw new InvalidOperationException("InitializePrimary must run before InitializeSecondary");
            State = MvxSetupState.InitializingSecondary;

            var app = CreateApp(IocProvider);
            IocProvider.RegisterSingleton<IMvxApplication>(app);
            InitializeViewLookup(IocProvider);
            var dispatcher = CreateViewDispatcher();
            IocProvider.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            IocProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            var loader = CreateViewModelLoader(IocProvider);
            IocProvider.RegisterSingleton<IMvxViewModelLoader>(loader);
            IocProvider.RegisterSingleton<IMvxNavigationService>(CreateNavigationService(IocProvider, loader, dispatcher));
            InitializeApp(app, IocProvider);
            InitializeLastChance(IocProvider);

            State = MvxSetupState.Initialized;
        }

        protected virtual IMvxIoCProvider InitializeIoC() => MvxIoCProvider.Initialize();

        protected virtual ILoggerProvider CreateLogProvider() => null;

        /// <summary>Null means no logging (NullLoggerFactory).</summary>
        protected virtual ILoggerFactory CreateLogFactory() => null;

        protected virtual void InitializeLoggingServices(IMvxIoCProvider iocProvider)
        {
            var provider = CreateLogProvider();
            if (provider != null)
                iocProvider.RegisterSingleton(provider);
            var factory = CreateLogFactory() ?? NullLoggerFactory.Instance;
            iocProvider.RegisterSingleton(factory);
            iocProvider.RegisterType(typeof(ILogger<>), typeof(Logger<>));
            MvxLogHost.Default = factory.CreateLogger("MvvmCross");
        }

        /// <summary>The platform's own registrations that the application needs.</summary>
        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected virtual IMvxViewsContainer CreateViewsContainer() => new MvxViewsContainer();

        /// <summary>Views found in GetViewAssemblies by their IMvxView&lt;TViewModel&gt;, then the
        /// entries of InitializeLookupDictionary, which win.</summary>
        protected virtual IMvxViewsContainer InitializeViewLookup(IMvxIoCProvider iocProvider)
        {
            var container = CreateViewsContainer();
            iocProvider.RegisterSingleton(container);
            container.AddAll(new MvxViewModelViewLookupBuilder().Build(GetViewAssemblies()));
            container.AddAll(InitializeLookupDictionary(iocProvider));
            return container;
        }

        /// <summary>Explicit view model to view pairs; null adds none.</summary>
        protected virtual IDictionary<Type, Type> InitializeLookupDictionary(IMvxIoCProvider iocProvider) => null;

        /// <summary>Default: an MvxViewDispatcher over the registered IMvxViewPresenter and the
        /// SynchronizationContext current when the setup runs (the UI thread's). Platforms whose
        /// presenter is created here override this.</summary>
        protected virtual IMvxViewDispatcher CreateViewDispatcher()
            => new MvxViewDispatcher(IocProvider.Resolve<IMvxViewPresenter>(), SynchronizationContext.Current);

        protected virtual IMvxViewModelLoader CreateViewModelLoader(IMvxIoCProvider iocProvider)
            => new MvxViewModelLoader(null);

        protected virtual IMvxNavigationService CreateNavigationService(IMvxIoCProvider iocProvider, IMvxViewModelLoader loader, IMvxViewDispatcher dispatcher)
            => new MvxNavigationService(loader, dispatcher, iocProvider);

        protected virtual void InitializeApp(IMvxApplication app, IMvxIoCProvider iocProvider) => app.Initialize();

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        /// <summary>Where views are looked for: the assemblies given to RegisterSetupType and the setup's own.</summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies()
            => s_registeredAssemblies.Append(GetType().Assembly).Distinct().ToArray();

        public virtual IEnumerable<Assembly> GetViewModelAssemblies() => new[] { GetType().Assembly };
    }

    /// <summary>Setup for the application class TApplication, built by constructor injection.</summary>
    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider) => iocProvider.IoCConstruct<TApplication>();

        public override IEnumerable<Assembly> GetViewModelAssemblies()
            => base.GetViewModelAssemblies().Append(typeof(TApplication).Assembly).Distinct().ToArray();
    }

    public static class MvxSetupExtensions
    {
        /// <summary>Registers TSetup as the setup to create; the caller's assembly is a view assembly.</summary>
        public static void RegisterSetupType<TSetup>(this object platformApplication, params Assembly[] assemblies)
            where TSetup : MvxSetup, new()
            => MvxSetup.RegisterSetupType<TSetup>((assemblies ?? Array.Empty<Assembly>())
                .Append(platformApplication.GetType().Assembly).Distinct().ToArray());
    }
}
