/*
 * Drives the login page: it loads stored credentials on initialization and enables logging in only
 * while both fields are filled and nothing is busy. Logging in calls the auth service, which is
 * handed Handle_PickDomain as its domain picker. A CredentialsValidationResult passed on
 * navigation is shown once as an alert when the view appears. Success opens the main page and
 * failures show a formatted error. The forgot command opens the restore page with the current
 * login.
 */
using Acr.UserDialogs;
using ValriVio.Core.Adapters;
using ValriVio.Core.Adapters.Zoho;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API.Credentials;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Main;
using ValriVio.Core.ViewModels.Zoho;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.UserAuth
{
    [Preserve(AllMembers = true)]
    public class LoginViewModel : ViewModelBase<CredentialsValidationResult>
    {
        private readonly IUserAuthService _userAuthService;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IZohoAssistAdapter _zohoAssistAdapter;

        /// <summary>
        /// Reason passed to Prepare. ViewAppearing shows at most one alert for it and then resets
        /// it to Unknown so the alert does not repeat.
        /// </summary>
        private CredentialsValidationResult _reason;

        private ICommand _logInCommand;
        private ICommand _forgotCommand;
        private ICommand _startSupportSessionCommand;

        private string _email;
        private string _password;
        private bool _shoudSaveLogin;
        private bool _isLoggedIn;

        public ICommand LogInCommand => _logInCommand ?? (_logInCommand = new MvxAsyncCommand(LogInAsync));

        /// <summary>
        /// A plain MvxCommand around an async lambda, so the command itself does not track the
        /// restore task.
        /// </summary>
        public ICommand ForgotCommand => _forgotCommand ?? (_forgotCommand = new MvxCommand(async () => await RestorePassordAsync()));

        public ICommand StartSupportSessionCommand => _startSupportSessionCommand ?? (_startSupportSessionCommand = new ExtendedMvxAsyncCommand(StartSupportSessionAsync));

        public string Login
        {
            get => _email;
            set
            {
                // IsLoginEnabled depends on Login, so its notification is raised as well.
                SetProperty(ref _email, value);
                RaisePropertyChanged(nameof(IsLoginEnabled));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                RaisePropertyChanged(nameof(IsLoginEnabled));
            }
        }

        public bool ShoudSaveLogin
        {
            get => _shoudSaveLogin;
            set => SetProperty(ref _shoudSaveLogin, value);
        }

        /// <summary>
        /// Also raises IsLoginEnabled, since a busy state disables logging in.
        /// </summary>
        public override bool IsBusy { get => base.IsBusy; set { base.IsBusy = value; RaisePropertyChanged(nameof(IsLoginEnabled)); } }
        /// <summary>
        /// For example, Login "user" with an empty Password gives false, and so does any busy
        /// state.
        /// </summary>
        public bool IsLoginEnabled => !IsBusy && !string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password);

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            private set => SetProperty(ref _isLoggedIn, value);
        }

        public bool IsSupportSessionAvailable => _zohoAssistAdapter.IsSupported;

        public LoginViewModel(
            ILocaleAdapter localeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IUserAuthService userAuthService,
            ISettingsAdapter settingsAdapter,
            IZohoAssistAdapter zohoAssistAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            ILoggerFactory logProvider)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, logProvider)
        {
            _userAuthService = userAuthService;
            _settingsAdapter = settingsAdapter;
            _zohoAssistAdapter = zohoAssistAdapter;

            // Defaults to saving the login; Initialize then replaces it with the stored setting.
            _shoudSaveLogin = true;
        }

        public override void Prepare(CredentialsValidationResult parameter)
        {
            _reason = parameter;
        }

        public override Task Initialize()
        {
            // Going through the properties raises notifications, including IsLoginEnabled.
            Login = _settingsAdapter.Login;
            Password = _settingsAdapter.Password;
            ShoudSaveLogin = _settingsAdapter.UsePermanentSettings;

            return base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            switch (_reason)
            {
                case CredentialsValidationResult.InvalidUsernamePassword:
                    // The alert is not awaited, so ViewAppearing returns while it is shown; other
                    // reasons show nothing.
                    Dialogs.AlertAsync(new AlertConfig
                    {
                        Title = Resources["LoginPageDialogInvalidCredentialsTitle"],
                        Message = Resources["LoginPageDialogInvalidCredentialsMessage"],
                        OkText = Resources["LoginPageDialogInvalidCredentialsButton"],
                    });
                    break;

                case CredentialsValidationResult.InvalidLicense:
                    Dialogs.AlertAsync(new AlertConfig
                    {
                        Title = Resources["LoginPageDialogInvalidLicenseTitle"],
                        Message = Resources["LoginPageDialogInvalidLicenseMessage"],
                        OkText = Resources["LoginPageDialogInvalidLicenseButton"],
                    });
                    break;
            }

            _reason = CredentialsValidationResult.Unknown;
        }

        private async Task LogInAsync()
        {
            // An empty login is reported before an empty password, and neither case reaches the
            // auth service.
            if (string.IsNullOrEmpty(Login))
            {
                ShowError(Resources["LoginPageErrorEmptyLogin"]);
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                ShowError(Resources["LoginPageErrorEmptyPassword"]);
                return;
            }

            IsBusy = true;

            var (isSuccess, errorMessage) = await _userAuthService.LogInAsync(Login, Password, ShoudSaveLogin, Handle_PickDomain);

            // On success, IsBusy is cleared only after navigation to the main page completes; a
            // failure with an empty message shows nothing.
            if (isSuccess)
            {
                IsLoggedIn = true;
                await NavigateAsync<MainViewModel>();
            }
            else if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowError(string.Format(Resources["LoginPageErrorCannotLogIn"], errorMessage));
            }

            IsBusy = false;
        }

        /// <summary>
        /// Returns the action sheet result unchanged, so a cancel yields the cancel label rather
        /// than null.
        /// </summary>
        public async Task<string> Handle_PickDomain(IEnumerable<string> items)
            => await Dialogs.ActionSheetAsync(
                    Resources["LoginPageTitlePickDomain"],
                    Resources["LoginPageButtonCancel"],
                    null,
                    null,
                    items.ToArray());

        private Task RestorePassordAsync()
        {
            // Ignored while a login is in progress; otherwise the current Login prefills the
            // restore page.
            if (IsBusy)
            {
                return Task.CompletedTask;
            }

            return NavigationService.Navigate<RestorePasswordViewModel, string>(Login);
        }

        private Task StartSupportSessionAsync() => this.StartSupportSessionAsync(_zohoAssistAdapter, _settingsAdapter);

        /// <summary>
        /// Wraps a CredentialsValidationResult as a navigation payload.
        /// </summary>
        [Preserve(AllMembers = true)]
        public class InData
        {
            public CredentialsValidationResult Reason { get; }

            public InData(CredentialsValidationResult reason)
            {
                Reason = reason;
            }
        }
    }
}
