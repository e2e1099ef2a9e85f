/*
 * Configures MvvmCross for the Android Forms app. Logging goes through Serilog to the Android log,
 * a custom view presenter is used, and a table maps view models to Forms pages. The IoC container
 * gets the platform adapters and Xamarin.Essentials services. MvvmCross calls these overridden
 * hooks during start-up. Every service in InitializeFirstChance is a lazy singleton, so nothing is
 * built until it is first resolved.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Android.Content;
using GardaRia.Droid.Sharing;
using ContextMenu.Droid;
using FFImageLoading.Forms.Platform;
using Microsoft.Extensions.Logging;
using ValriVio.Core;
using ValriVio.Core.Adapters;
using ValriVio.Core.Adapters.Zoho;
using ValriVio.Core.ViewModels.UserAuth;
using ValriVio.Droid.Adapters;
using ValriVio.Droid.Adapters.Dialogs;
using ValriVio.Droid.Views;
using ValriVio.Raygun;
using ValriVio.UI;
using ValriVio.UI.Pages.Addresses;
using ValriVio.UI.Pages.Addresses.Documents;
using ValriVio.UI.Pages.Addresses.Projects;
using ValriVio.UI.Pages.Documents;
using ValriVio.UI.Pages.Drawing;
using ValriVio.UI.Pages.Main;
using ValriVio.UI.Pages.Settings;
using ValriVio.UI.Pages.UserAuth;
using MvvmCross;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using Serilog;
using Serilog.Extensions.Logging;
using Serilog.Sinks.Xamarin;
using Seldenor.CheckBox.Android;
using Seldenor.DrawingView.Android;
using Seldenor.PasswordAutofill.Android;
using Seldenor.PasswordAutofill.Core;
using Xamarin.Essentials;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Droid
{
    // The MvvmCross setup class is required for:
    //  * registering services for dependency injection
    [MvvmCross.Preserve(AllMembers = true)]
    public class Setup : MvxFormsAndroidSetup<Core.App, UI.App>
    {
        public Setup() : base()
        {
        }

        #region property init

        ValriVio.Raygun.RaygunAdapter _raygunAdapter;
        /// <summary>
        /// The adapter is built on first access and then reused. Building it resolves
        /// ILoggerFactory from the container, so it must not be touched before logging is
        /// registered.
        /// </summary>
        ValriVio.Raygun.RaygunAdapter RaygunAdapter => _raygunAdapter ?? (_raygunAdapter = new ValriVio.Raygun.RaygunAdapter(MvvmCross.Mvx.IoCProvider.Resolve<Microsoft.Extensions.Logging.ILoggerFactory>()));

        #endregion

        #region MvvmCross lifecycle

        protected override ILoggerProvider CreateLogProvider()
        {
            return new SerilogLoggerProvider();
        }

        protected override Microsoft.Extensions.Logging.ILoggerFactory CreateLogFactory()
        {
            // The static Log.Logger is set first because a SerilogLoggerFactory created without a
            // logger writes through that static one. Events below Warning are dropped, and the
            // rest go to the Android log.
            Log.Logger = new LoggerConfiguration().MinimumLevel
                  .Warning()
                  .WriteTo.AndroidLog()
                  .CreateLogger();

            return new SerilogLoggerFactory();
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // Registering the presenter as IMvxFormsViewPresenter means code that resolves that
            // interface gets this same instance instead of a second one.
            var viewPresenter = new ExtendedMvxFormsAndroidViewPresenter(this.GetViewAssemblies(), this.FormsApplication);
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsViewPresenter>(viewPresenter);
            return viewPresenter;
        }

        protected override IDictionary<Type, Type> InitializeLookupDictionary(IMvxIoCProvider ioCProvider)
        {
            // Each entry pairs a view model with the page shown when navigating to it. A duplicate
            // key makes Add throw ArgumentException, both in this initializer and in the
            // conditional additions below.
            var dictionary = new Dictionary<Type, Type>()
            {
                {typeof(LoginViewModel), typeof(LoginPage)},
                {typeof(Core.ViewModels.Main.MainViewModel), typeof(UI.Pages.Main.MainPage)},
                {typeof(Core.ViewModels.UserAuth.RestorePasswordViewModel), typeof(RestorePasswordPage)},
                {typeof(Core.ViewModels.Main.MainMenuViewModel), typeof(MainMenuPage)},
                {typeof(Core.ViewModels.Settings.SettingsViewModel), typeof(SettingsPage)},
                {typeof(Core.ViewModels.Addresses.AddressesViewModel), typeof(UI.Pages.Addresses.AddressesPage)},
                {typeof(Core.ViewModels.Documents.FilePreviewerViewModel), typeof(UI.Pages.Documents.FilePreviewerPage)},
                {typeof(Core.ViewModels.Addresses.Documents.AddressDocumentsBrowserViewModel), typeof(UI.Pages.Addresses.Documents.AddressDocumentsBrowserPage)},
                {typeof(Core.ViewModels.Addresses.Projects.ProjectsViewModel), typeof(UI.Pages.Addresses.Projects.ProjectsPage)},
                {typeof(Core.ViewModels.Documents.DocumentBatchRenameViewModel), typeof(UI.Pages.Documents.DocumentBatchRenamePage)},
                {typeof(Core.ViewModels.Drawing.DrawingViewModel), typeof(UI.Pages.Drawing.DrawingPage)},
                {typeof(Core.ViewModels.Documents.SyncfusionPdfViewModel), typeof(UI.Pages.Documents.SyncfusionPdfPage)},
                {typeof(Core.ViewModels.Documents.EmailPreviewerViewModel), typeof(UI.Pages.Documents.EmailPreviewerPage)},
                { typeof(Core.ViewModels.Addresses.OfflineCacheSyncViewModel), typeof(UI.Pages.Addresses.OfflineCacheSyncPage) },
            };

            // hack to get different details page for tablet vs phone
            if (this.ApplicationContext.Resources.Configuration.SmallestScreenWidthDp < 600)
            {
                // A smallest width below 600dp, such as a 360dp phone, adds the phone variants of
                // the address and project details pages. At 600dp or more, neither view model gets
                // an entry here.
                dictionary.Add(typeof(Core.ViewModels.Addresses.AddressDetailsViewModel), typeof(UI.Pages.Addresses.AddressDetailsPhonePage));
                dictionary.Add(typeof(Core.ViewModels.Addresses.Projects.ProjectDetailsViewModel), typeof(UI.Pages.Addresses.Projects.ProjectDetailsPhonePage));
            }

            return dictionary;
        }

        /// <summary>
        /// The base first-chance setup runs before these registrations. Because every registration
        /// is lazy, SettingsAdapter may depend on IPreferences even though IPreferences is
        /// registered further down.
        /// </summary>
        protected override void InitializeFirstChance(IMvxIoCProvider ioCProvider)
        {
            base.InitializeFirstChance(ioCProvider);

            CachedImageRenderer.Init(enableFastRenderer: false);
            ContextMenuViewRenderer.Preserve();

            // Both arguments are factories. The dialogs service is resolved only when the renderer
            // calls the first factory, so registering it later in this method is fine; the second
            // factory returns the font asset path.
            DrawingViewRenderer.Init(() => MvvmCross.Mvx.IoCProvider.Resolve<IExtendedUserDialogs>(), () => "Fonts/fontawesome-free-solid-5.7.2.ttf");

            CheckBoxRenderer.Init();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingsAdapter>(() => new SettingsAdapter(Mvx.IoCProvider.Resolve<IPreferences>(), Mvx.IoCProvider.Resolve<IInMemorySettings>(), ""));
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeviceInfoAdapter, DeviceInfoAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocaleAdapter, LocaleAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INativeHttpAdapter, NativeHttpAdapter>();
            // These three interfaces share the single adapter from the RaygunAdapter property, so
            // resolving any one of them builds it for all three.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INetworkStatsAdapter>(() => RaygunAdapter);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IViewStatsAdapter>(() => RaygunAdapter);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IExceptionReporterAdapter>(() => RaygunAdapter);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IActivityIndicatorViewAdapter, ActivityIndicatorViewAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocalFileStorageAdapter, LocalFileStorageAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppInfoAdapter, AppInfoAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IClipboardAdapter, ClipboardAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISharingAdapter, SharingAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDocumentPickerAdapter, DocumentPickerAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUniformTypeAdapter, UniformTypeAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IZohoAssistAdapter, DummyZohoAssistAdapter>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppStoreAdapter, PlayStoreAdapter>();

            // Essential.Interfaces
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPreferences>(() => new PreferencesImplementation());
            // The adapter receives a lookup instead of an activity, so each dialog uses whichever
            // activity Essentials reports as current at that moment.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IExtendedUserDialogs>(() => new ExtendedUserDialogsAdapter(() => Platform.CurrentActivity));
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConnectivity>(() => new ConnectivityImplementation());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissions>(() => new PermissionsImplementation());

            // other
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPasswordAutofillAdapter>(() => new PasswordAutofillAdapter());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMediaPicker>(() => new MediaPickerImplementation());
        }
        #endregion
    }
}
