/*
 * Provides a common base for view models, built on optional locale, device-info, dialog,
 * navigation and logger dependencies. It adds localized resources, busy state, toasts, typed
 * navigation helpers and a one-time PostInitialize hook. The shorter constructors chain into the
 * five-argument one with nulls. The locale, device and resources accessors throw
 * InvalidOperationException when their dependency is missing, while Dialogs simply returns null.
 * PostInitialize is started from Initialize when the OS type is Unknown, or from ViewAppearing on
 * Android, and a single flag limits it to one start. The parameter and result variants add
 * Prepare, and cancel a pending result when the view is destroyed.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Device;
using ValriVio.Core.Services.UserAuth;
using System;
using System.Threading.Tasks;

namespace ValriVio.Core.ViewModels
{
	[Preserve(AllMembers = true)]
	public abstract class ViewModelBase : MvxNavigationViewModel
	{
		private readonly ILocaleAdapter _localeAdapter;
		private readonly IExtendedUserDialogs _dialogs;
		private readonly IDeviceInfoAdapter _deviceInfoAdapter;
		private readonly LocalizedResources _resources;
		/// <summary>
		/// Initialize and ViewAppearing share this flag, so only one of them starts PostInitialize
		/// for each instance.
		/// </summary>
		private bool _isPostInitialized;
		private bool _isBusy;

		protected OSType OSType { get; }
		
		protected ILocaleAdapter LocaleAdapter => _localeAdapter
			?? throw new InvalidOperationException($"{nameof(ILocaleAdapter)} is not initialized in this ViewModel");

		public IDeviceInfoAdapter DeviceInfoAdapter => _deviceInfoAdapter
			?? throw new InvalidOperationException($"{nameof(IDeviceInfoAdapter)} is not initialized in this ViewModel");

		public IExtendedUserDialogs Dialogs => _dialogs;

		public LocalizedResources Resources => _resources
			?? throw new InvalidOperationException($"{nameof(LocalizedResources)} is not initialized in this ViewModel");

		public virtual bool IsBusy
		{
			get => _isBusy;
			set => SetProperty(ref _isBusy, value);
		}

		protected ViewModelBase(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter)
			: this(localeAdapter, deviceInfoAdapter, dialogs: null, navigationService: null,
				loggerFactory: null)
		{
		}

		protected ViewModelBase(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter, ILoggerFactory loggerFactory)
			: this(localeAdapter, deviceInfoAdapter, dialogs: null, navigationService: null, loggerFactory)
		{
		}

		protected ViewModelBase(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,
			IMvxNavigationService navigationService,
			ILoggerFactory loggerFactory)
			: base(loggerFactory,navigationService)
		{
			_localeAdapter = localeAdapter;
			_deviceInfoAdapter = deviceInfoAdapter;
			_dialogs = dialogs;

			// Without a device adapter, OSType keeps its enum default, and that value decides
			// which lifecycle method, if any, starts PostInitialize.
			if (deviceInfoAdapter != null)
				OSType = _deviceInfoAdapter.OSInfo.Type;

			if (localeAdapter != null)
				_resources = new LocalizedResources(localeAdapter);
		}

		protected void RaisePropertiesChanged(params string[] properties)
		{
			// A null array raises nothing. Otherwise each name is raised separately, in array
			// order.
			if (properties == null) return;
			foreach (var property in properties)
				RaisePropertyChanged(property);
		}

		/// <summary>
		/// Both toast helpers go through Dialogs, which is null unless the five-argument
		/// constructor received a dialogs instance.
		/// </summary>
		protected void ShowError(string message) => Dialogs.ErrorToast(message);

		protected void ShowMessage(string message) => Dialogs.Toast(new ToastConfig(message)
		{
			Duration = TimeSpan.FromSeconds(2.5)
		});

		public override Task Initialize()
		{
			// The flag is set before the hook starts, and the hook's task is discarded rather than
			// awaited. As a result Initialize does not wait for PostInitialize, and a repeated
			// Initialize does not start it again. OS types other than Unknown skip this branch.
			if (OSType == OSType.Unknown && !_isPostInitialized)
			{
				_isPostInitialized = true;
				PostInitialize().DiscardTask();
			}

			return base.Initialize();
		}

		public override void ViewAppearing()
		{
			// On Android the hook waits for the first view appearance; later appearances see the
			// flag and skip it.
			if (OSType == OSType.Android && !_isPostInitialized)
			{
				_isPostInitialized = true;
				PostInitialize().DiscardTask();
			}

			base.ViewAppearing();
		}

		/// <summary>
		/// The default does nothing and completes at once; overrides run after initialization
		/// without blocking it.
		/// </summary>
		public virtual Task PostInitialize()
		{
			return Task.FromResult(false);
		}

		/// <summary>
		/// These navigation wrappers need the navigation service passed to a constructor; the
		/// shorter constructors pass null.
		/// </summary>
		protected Task NavigateAsync<TViewModel>()
			where TViewModel : IMvxViewModel
		{
			return NavigationService.Navigate<TViewModel>();
		}

		protected Task NavigateAsync<TViewModel, TParameter>(
			TParameter param,
			IMvxBundle presentationBundle = null)
			where TViewModel : IMvxViewModel<TParameter>
		{
			return NavigationService.Navigate<TViewModel, TParameter>(param, presentationBundle);
		}

		/// <summary>
		/// The returned task completes with the result that the target view model closes with.
		/// </summary>
		protected Task<TResult> NavigateAsync<TViewModel, TParameter, TResult>(
			TParameter param,
			IMvxBundle presentationBundle = null,
			System.Threading.CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel<TParameter, TResult>
			where TResult : class
		{
			return NavigationService.Navigate<TViewModel, TParameter, TResult>(param, presentationBundle, cancellationToken);
		}

		protected virtual Task<bool> CloseAsync()
		{
			return NavigationService.Close(this);
		}
	}

	[Preserve(AllMembers = true)]
	public abstract class ViewModelBase<TParameter> : ViewModelBase, IMvxViewModel<TParameter>
	{
		protected ViewModelBase(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter)
			: this(localeAdapter, deviceInfoAdapter, dialogs: null, navigationService: null,
				loggerFactory: null)
		{
		}

		protected ViewModelBase(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter, ILoggerFactory loggerFactory)
			: this(localeAdapter, deviceInfoAdapter, dialogs: null, navigationService: null, loggerFactory)
		{
		}

		protected ViewModelBase(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IMvxNavigationService navigationService)
			: base(localeAdapter, deviceInfoAdapter, dialogs: null, navigationService, loggerFactory: null)
		{
		}
	
		protected ViewModelBase(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,
			IMvxNavigationService navigationService,
			ILoggerFactory loggerFactory)
			: base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
		{
		}

		/// <summary>
		/// The navigation service calls this with the navigation parameter before the view model's
		/// Initialize runs.
		/// </summary>
		public abstract void Prepare(TParameter parameter);
	}

	[Preserve(AllMembers = true)]
	public abstract class ViewModelBase<TParameter, TResult>
		: ViewModelResultBase<TResult>, IMvxViewModel<TParameter, TResult>
		where TResult : class
	{
		protected ViewModelBase(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,
			IMvxNavigationService navigationService,
			ILoggerFactory loggerFactory)
			: base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
		{
		}

		public abstract void Prepare(TParameter parameter);
	}

	[Preserve(AllMembers = true)]
	public abstract class ViewModelResultBase<TResult> : ViewModelBase, IMvxViewModelResult<TResult>
		where TResult : class
	{
		protected ViewModelResultBase(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,
			IMvxNavigationService navigationService,
			ILoggerFactory loggerFactory)
			: base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
		{
		}

		/// <summary>
		/// The navigation service sets this when it navigates for a result, and completing it
		/// delivers that result to the awaiting Navigate call.
		/// </summary>
		public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// This runs only when the view is finishing. A still-pending source is moved to
			// canceled, so a caller awaiting the result is released instead of waiting
			// indefinitely, while a completed source is left alone. With viewFinishing false,
			// nothing is touched.
			if (viewFinishing)
			{
				if (CloseCompletionSource?.Task.IsCompleted == false &&
				    !CloseCompletionSource.Task.IsFaulted)
				{
					CloseCompletionSource?.TrySetCanceled();
				}
			}

			base.ViewDestroy(viewFinishing);
		}

		/// <summary>
		/// A parameterless close passes default, which is null because TResult is constrained to
		/// reference types.
		/// </summary>
		protected override Task<bool> CloseAsync()
		{
			return CloseAsync(default);
		}

		protected virtual Task<bool> CloseAsync(TResult result)
		{
			return NavigationService.Close(this, result);
		}
	}
}
