/*
 * Lets the user request a password reset for a login passed in on navigation. On success, any
 * message from the auth service is shown and the page closes; on failure, the page stays open with
 * a formatted error.
 */
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Services.UserAuth;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ValriVio.Core.ViewModels.UserAuth
{
    [Preserve(AllMembers = true)]
    public class RestorePasswordViewModel : ViewModelBase<string>
    {
        private readonly IUserAuthService _userAuthService;

        private ICommand _restoreCommand;

        private string _email;

        public ICommand RestoreCommand => _restoreCommand ?? (_restoreCommand = new MvxAsyncCommand(RestoreAsync));

        public string Login
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public RestorePasswordViewModel(
            ILocaleAdapter localeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogs dialogs,
            IMvxNavigationService navigationService,
            IUserAuthService userAuthService,
            ILoggerFactory loggerFactory)
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _userAuthService = userAuthService;
        }

        public override void Prepare(string parameter)
        {
            // The backing field is set without a notification, before the view binds.
            _email = parameter;
        }

        private async Task RestoreAsync()
        {
            if (string.IsNullOrEmpty(Login))
            {
                ShowError(Resources["RestorePasswordPageErrorEmptyLogin"]);
                return;
            }

            IsBusy = true;

            // On success, the second tuple value is treated as an informational message, and
            // IsBusy stays set because the page closes.
            var (isSuccess, errorMessage) = await _userAuthService.ResetPasswordAsync(Login);
            if (isSuccess)
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ShowMessage(errorMessage);
                }

                await CloseAsync();
            }
            else
            {
                // Busy is cleared before the error is shown so the user can try again.
                IsBusy = false;
                ShowError(string.Format(Resources["RestorePasswordPageErrorFailed"], errorMessage));
            }
        }
    }
}
