/*
 * Handles sign-in, sign-out, password reset, domain switching and periodic re-checks of saved
 * credentials against the API, storing the outcome through the settings adapter. Login runs a
 * fixed sequence: call the login endpoint, check the response has domains, check the server
 * version, validate the license, pick a domain, fetch the user group, then save everything and
 * raise AuthenticationChanged. Whether a user is authenticated is read from the user id held in
 * settings rather than from a live session. Failures come back as a false result with a message
 * instead of being thrown, except in logout, which hands back a faulted task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Extensions;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Credentials;
using ValriVio.Core.Services.API;

namespace ValriVio.Core.Services.UserAuth
{
    [Preserve(AllMembers = true)]
    public class UserAuthService : IUserAuthService
    {
        private readonly IApiService _apiService;
        private readonly ILicenseValidationService _licenseValidationService;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly INetworkStatsAdapter _networkStatsAdapter;
        private readonly LocalizedResources _localizedResources;
        private readonly Microsoft.Extensions.Logging.ILogger<UserAuthService> _log;

        public UserAuthService(
            IApiService apiService,
            ILicenseValidationService licenseValidationService,
            ISettingsAdapter settingsAdapter, 
            INetworkStatsAdapter networkStatsAdapter, 
            ILocaleAdapter localeAdapter,
            Microsoft.Extensions.Logging.ILogger<UserAuthService> log)
        {
            _apiService = apiService;
            _licenseValidationService = licenseValidationService;
            _settingsAdapter = settingsAdapter;
            _networkStatsAdapter = networkStatsAdapter;
            // The localized text lookup is built here from the locale adapter rather than
            // injected, and supplies the user-facing error messages returned by login.
            _localizedResources = new LocalizedResources(localeAdapter);
            _log = log;
        }

        public event EventHandler<AuthenticationEventArgs> AuthenticationChanged;

        private void RaiseAuthenticationChanged(bool isAuthenticated)
        {
            AuthenticationChanged?.Invoke(this, new AuthenticationEventArgs(isAuthenticated));
        }
        
        public event EventHandler<SelectedDomainEventArgs> SelectedDomainChanged;

        /// <summary>
        /// UpdateDomainAsync only calls this with a non-empty name, so the null check guards other
        /// callers.
        /// </summary>
        private void RaiseSelectedDomainChanged(string newDomain)
        {
            if (newDomain == null)
            {
                throw new ArgumentNullException(nameof(newDomain));
            }

            SelectedDomainChanged?.Invoke(this, new SelectedDomainEventArgs(newDomain));
        }
        
        /// <summary>
        /// True as soon as settings hold a non-empty user id, whether or not the credentials are
        /// still accepted by the server.
        /// </summary>
        public bool IsAuthenticated => string.IsNullOrEmpty(_settingsAdapter.UserId) == false;

        /// <summary>
        /// Returns (true, null) on success; on failure returns false with a server message, a
        /// localized error, the exception text, or null when no domain was picked.
        /// </summary>
        public async Task<(bool result, string message)> LogInAsync(string login, string password, bool permanentLogin, Func<IEnumerable<string>, Task<string>> pickerFunc)
        {
            _log.LogDebug("Logging in as " + login + "...");

            try
            {
                // The stopwatch runs inside the task around the API call only, so the logged time
                // excludes thread switching and validation.
                var measurer = new Stopwatch();
                var result = await Task.Run(async () =>
                {
                    measurer.Start();
                    var response = await _apiService.LogInAsync(new LoginRequestModel(login, password));
                    measurer.Stop();
                    return response;
                });

                // A result counts as valid only if it is non-null, reports success and lists at
                // least one domain, which lets PickDomainAsync rely on a non-empty list.
                if (await Task.Run(() => !IsLoginResultValid(result)))
                {
                    // Prefers the server's own message and falls back to the localized connection
                    // error when the response itself is null.
                    return (false, result?.Result ?? _localizedResources["UserAuthServiceErrorUnableToConnect"]);
                }
                
                // Timing is logged only for valid responses; rejected logins are not recorded in
                // the network statistics.
                _networkStatsAdapter.LogNetworkCall("UserAuthService.LogInAsync", measurer.ElapsedMilliseconds);

                // An unreachable version endpoint also fails this check, so the user then sees the
                // old-version message.
                if (await IsServerVersionValidAsync(result) == false)
                {
                    return (false, _localizedResources["UserAuthServiceErrorOldValriVioVersion"]);
                }
                
                // GetsLicenseAsync throws when the response lacks a user guid; that exception
                // lands in the catch below and becomes the returned message.
                var license = await Task.Run(async () => await _licenseValidationService.GetsLicenseAsync(result));
                if (license == LicenseModel.NoLicense)
                {
                    _log.LogWarning("User has no ValriVio license.");
                    return (false, result?.Result ?? _localizedResources["UserAuthServiceErrorNoLicense"]);
                }

                // With exactly one domain it is chosen without asking; otherwise pickerFunc is
                // shown the domain names, and a cancelled or unknown choice yields null.
                var selectedDomain = await PickDomainAsync(result.Data.Domains, pickerFunc, false);
                if (selectedDomain != null)
                {
                    // The user group is fetched for the chosen domain before anything is saved, so
                    // a failure here leaves the settings untouched.
                    var userGroup = await Task.Run(async() => await _apiService.GetUsergroupAsync(result.Data.AdrNr.ToString(), login, password, selectedDomain.Name));

                    // Settings are written before the event is raised, so subscribers run only
                    // after the user, domain, group and license have been saved.
                    _settingsAdapter.UsePermanentSettings = permanentLogin;
                    _settingsAdapter.SaveUserInformation(login, password, result, selectedDomain, userGroup);
                    _settingsAdapter.SaveLicenseInformation(license);

                    RaiseAuthenticationChanged(true);
                    return (true, null);
                }

                // Reached when no domain was picked; nothing is saved and no message is given.
                return (false, null);
            }
            catch (Exception ex)
            {
                _log.LogWarning("Cannot execute login request", ex);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// All work is synchronous; a failed flush is logged and surfaced as a faulted task, and
        /// the event is raised only if the flush succeeded.
        /// </summary>
        public Task<bool> LogOutAsync()
        {
            _log.LogDebug("Logging out...");

            try
            {
                _settingsAdapter.Flush();
                RaiseAuthenticationChanged(false);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to log out");
                return Task.FromException<bool>(ex);
            }
        }

        /// <summary>
        /// Returns the server's success flag and message unchanged; timing is recorded only for
        /// successful requests.
        /// </summary>
        public async Task<(bool result, string message)> ResetPasswordAsync(string email)
        {
            _log.LogDebug("Resetting password for {0}", email);

            try
            {
                var measurer = new Stopwatch();
                var response = await Task.Run(async () =>
                {
                    measurer.Start();
                    var result = await _apiService.ResetPasswordAsync(new UserPasswordLostRequestModel(email, false));
                    measurer.Stop();
                    return result;
                });

                if (response.IsSuccess)
                {
                    _networkStatsAdapter.LogNetworkCall("UserAuthService.ResetPasswordAsync", measurer.ElapsedMilliseconds);
                }
                
                return (response.IsSuccess, response.Result);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Cannot reset password");
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Unlike login, the picker is always shown here, with the domain names already stored in
        /// settings.
        /// </summary>
        public async Task<(string newDomain, string responseMessage)> UpdateDomainAsync(Func<IEnumerable<string>, Task<string>> pickerFunc)
        {
            var domains = _settingsAdapter.Domains;
            var selected = await pickerFunc(domains);
            // A null or empty choice counts as cancel: (null, null) is returned and the stored
            // domain is left as is.
            if (string.IsNullOrEmpty(selected))
            {
                _log.LogDebug("No domain has been selected");
                return (null, null);
            }
            
            _log.LogDebug("A new domain has been selected: {0}", selected);
            
            try
            {
                // Reuses the stored client number and credentials, so this only works while a user
                // is saved.
                var userGroup = await Task.Run(async() => await _apiService.GetUsergroupAsync(
                    _settingsAdapter.SeldenorAdrNr,
                    _settingsAdapter.Login,
                    _settingsAdapter.Password,
                    selected)); 
                
                // The domain and group are stored before the event is raised; if the group request
                // throws, neither happens and (null, message) is returned.
                _settingsAdapter.UpdateDomain(selected, userGroup);
                
                RaiseSelectedDomainChanged(selected);
                return (selected, null);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Cannot update domain");
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Re-runs login and license checks with the saved credentials at most once per 24 hours;
        /// it skips the version check and domain selection.
        /// </summary>
        public async Task<ApiClientResponse<CredentialsValidationResult, string>> ValidateSavedCredentialsAsync()
        {
            if (IsAuthenticated == false)
            {
                return new ApiClientResponse<CredentialsValidationResult, string>(CredentialsValidationResult.NotAuthenticated);
            }
            
            var now = DateTime.UtcNow;
            // Example: last check at 08:00 UTC and now 07:59 UTC the next day gives 23h59m, so
            // TooEarly is returned without any network call.
            if (now - _settingsAdapter.LastCredentialsCheckUtc < TimeSpan.FromHours(24))
            {
                return new ApiClientResponse<CredentialsValidationResult, string>(CredentialsValidationResult.TooEarly);
            }
            
            var login = _settingsAdapter.Login;
            var password = _settingsAdapter.Password;

            _log.LogDebug("Validating login " + login+ "...");

            try
            {
                var measurer = new Stopwatch();
                var result = await Task.Run(async () =>
                {
                    measurer.Start();
                    var response = await _apiService.LogInAsync(new LoginRequestModel(login, password));
                    measurer.Stop();
                    return response;
                });

                if (await Task.Run(() => !IsLoginResultValid(result)))
                {
                    return new ApiClientResponse<CredentialsValidationResult, string>(CredentialsValidationResult.InvalidUsernamePassword);
                }
                
                // As in login, timing is logged only once the response has passed validation.
                _networkStatsAdapter.LogNetworkCall("UserAuthService.LoginAsync", measurer.ElapsedMilliseconds);

                var license = await Task.Run(async () => await _licenseValidationService.GetsLicenseAsync(result));
                if (license == LicenseModel.NoLicense)
                {
                    _log.LogWarning("User has license.");
                    return new ApiClientResponse<CredentialsValidationResult, string>(CredentialsValidationResult.InvalidLicense);
                }

                // The time stamp is saved only on Valid, so any failed or rejected check is
                // retried on the next call; it holds the time the check started.
                _settingsAdapter.LastCredentialsCheckUtc = now;
                return new ApiClientResponse<CredentialsValidationResult, string>(CredentialsValidationResult.Valid);
            }
            catch (Exception ex)
            {
                _log.LogWarning("Cannot re-validate credentials", ex);
                // On an exception the response is built from the message alone instead of from a
                // validation result.
                return new ApiClientResponse<CredentialsValidationResult, string>(ex.Message);
            }
        }

        private async Task<LoginResponseModel.DomainModel> PickDomainAsync(
            IList<LoginResponseModel.DomainModel> domains, 
            Func<IEnumerable<string>, Task<string>> pickerFunc,
            bool forcePickerUI)
        {
            // Zero or several domains both go to the picker; only a single domain is taken
            // automatically unless forcePickerUI is set.
            if (forcePickerUI || domains.Count != 1)
            {
                var selected = await pickerFunc(domains.Select(item => item.Name));
                // Matches the picked name exactly; if several domains share that name the first
                // wins, and no match returns null.
                return domains.FirstOrDefault(item => item.Name == selected);
            }

            return domains.First();
        }

        private bool IsLoginResultValid(LoginResponseModel result)
        {
            return result != null && result.IsSuccess && result.Data.Domains?.Any() == true;
        }

        /// <summary>
        /// Develop builds always pass. Otherwise the server must be at least version 20.2.177: any
        /// major above 20 passes, and with major 20 any minor above 2 passes.
        /// </summary>
        private async Task<bool> IsServerVersionValidAsync(LoginResponseModel model)
        {
            // The version is queried at the service address taken from the login response, not at
            // a fixed endpoint.
            var uri = model.Data.DblibWebSrvcURI;
            var response = await _apiService.GetServerVersionAsync(uri);
            if (response == null)
            {
                return false;
            }

            if (response.IsDevelopVersion)
            {
                return true;
            }

            if (response.Version.Major < 20)
            {
                return false;
            }

            if (response.Version.Major > 20)
            {
                return true;
            }

            // Major == 20

            if (response.Version.Minor != 2)
            {
                return response.Version.Minor > 2;
            }

            // Examples for major 20: 20.1.999 fails, 20.2.176 fails, 20.2.177 passes, 20.3.0
            // passes.
            return response.Version.Build >= 177;
        }
    }
}
