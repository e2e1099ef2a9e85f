/*
 * Configures the application's dependency container at startup and picks the first screen.
 * Initialize registers a factory for the map URI builder and a long chain of lazily constructed
 * singletons for connectivity, settings, backend, API caching, storage, addresses, documents and
 * projects. None of these singletons is built until first requested. It then reads the
 * authentication state. When the user is authenticated, exception reports are tagged with the
 * stored user and the app starts on the main view model; otherwise the tag is cleared and it
 * starts on login. ExtendedAppStart wraps whichever start was chosen so the first navigation
 * happens only once after it succeeds.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Repositories.Projects;
using ValriVio.Core.Services.Addresses;
using ValriVio.Core.Services.Addresses.Cache;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.Services.API;
using ValriVio.Core.Services.Storage;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Main;
using ValriVio.Core.ViewModels.UserAuth;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;
using ValriVio.Core.Services.Documents;

namespace ValriVio.Core
{
	[Preserve(AllMembers = true)]
	public class App : MvxApplication
	{
		/// <summary>
		/// Each of these properties does a container lookup on every access rather than caching the
		/// instance.
		/// </summary>
		private IExceptionReporterAdapter ExceptionReporterAdapter => Mvx.IoCProvider.Resolve<IExceptionReporterAdapter>();
		private IUserAuthService UserAuthService => Mvx.IoCProvider.Resolve<IUserAuthService>();

		private ISettingsAdapter SettingsAdapter => Mvx.IoCProvider.Resolve<ISettingsAdapter>();

		/// <summary>
		/// This field is public, mutable and static. The factory registered in Initialize reads it
		/// when it runs, so each builder is created with whatever value the field holds when that
		/// builder is resolved.
		/// </summary>
		public static string GoogleMapsApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
		
		public override void Initialize()
		{
			// This is registered as a factory, not a singleton, so each resolve runs the lambda
			// and yields a new builder.
			Mvx.IoCProvider.RegisterType<GoogleStaticMapUriBuilder>(() =>
				new GoogleStaticMapUriBuilder(GoogleMapsApiKey));

			// These are lazy singletons: each implementation is constructed on first request, with
			// its constructor dependencies resolved from the container, and then reused. Their
			// order among themselves does not matter, but all of them must be registered before
			// the authentication check below.
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConnectivity, ConnectivityImplementation>();
			
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IInMemorySettings, InMemorySettings>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISeldenorBackendConfigurationProvider, SeldenorBackendConfigurationProvider>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISeldenorUriBuilder, SeldenorUriBuilder>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAddressesQueryFactory, AddressesQueryFactory>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDocumentsQueryFactory, DocumentsQueryFactory>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProjectsQueryFactory, ProjectsQueryFactory>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISQLiteDatabase, SQLiteDatabase>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProjectsRepository, ProjectsRepository>();
			
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IJsonConverterService, JsonConverterService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHttpClientService, HttpClientService>();
			
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISeldenorWebApiClientIdProvider, SeldenorWebApiClientIdProvider>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApiService, ApiService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApiCacheService, ApiCacheService>();
			
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILicenseValidationService, LicenseValidationService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISeldenorDomainService, SeldenorDomainService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserAuthService, UserAuthService>();
			
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISeldenorSessionProvider, SeldenorSessionProvider>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISeldenorBackendService, SeldenorBackendService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApiCacheSyncService, ApiCacheSyncService>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAddressesService, AddressesService>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDocumentsProviderParser, DocumentsProviderParser>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDocumentHashService, DocumentHashService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDocumentStorageService, DocumentStorageService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAddressDocumentsService, AddressDocumentsService>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProjectsService, ProjectsService>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEmailParserService, EmailParserService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDocumentGeneratorService, DocumentGeneratorService>();
			
			// Reading IsAuthenticated is the first resolve of the auth service here, so it
			// constructs that service and its dependencies from the registrations above. An
			// exception thrown during that construction propagates out of Initialize.
			if (UserAuthService.IsAuthenticated)
			{
				ExceptionReporterAdapter.SetUserInfo(SettingsAdapter.UserId, SettingsAdapter.UserFullName);
				RegisterStartViewModel<MainViewModel>();
			}
			else
			{
				ExceptionReporterAdapter.RemoveUserInfo();
				RegisterStartViewModel<LoginViewModel>();
			}
		}

		/// <summary>
		/// Registers ExtendedAppStart, closed over the chosen view model, as the app start in place
		/// of the plain MvvmCross start.
		/// </summary>
		private void RegisterStartViewModel<TViewModel>()
			where TViewModel : IMvxViewModel
			=> RegisterCustomAppStart<ExtendedAppStart<TViewModel>>();
	}


	[Preserve(AllMembers = true)]
	public class ExtendedAppStart<TViewModel> : MvxAppStart<TViewModel>
		where TViewModel : IMvxViewModel
	{
		private bool Loaded { get; set; }

		public ExtendedAppStart(IMvxApplication application, IMvxNavigationService navigationService)
			: base(application, navigationService) { }

		/// <summary>
		/// After one successful first navigation, further calls return without navigating. If the
		/// base navigation throws, Loaded stays false and the next call tries again.
		/// </summary>
		protected override async Task NavigateToFirstViewModel(object hint = null)
		{
			if (Loaded)
				return;

			await base.NavigateToFirstViewModel(hint);
			Loaded = true;
		}
	}
}
