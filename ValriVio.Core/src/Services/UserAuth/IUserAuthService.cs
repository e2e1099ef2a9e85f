/*
 * Declares login, logout, password reset, domain switching and validation of saved credentials. It
 * also exposes events for changes to authentication and to the selected domain.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Credentials;
using MvvmCross;
using MvvmCross.Plugin;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.UserAuth
{
    [Preserve(AllMembers = true)]
    public interface IUserAuthService
    {
        event EventHandler<AuthenticationEventArgs> AuthenticationChanged;
        event EventHandler<SelectedDomainEventArgs> SelectedDomainChanged;
        bool IsAuthenticated { get; }
        /// <summary>
        /// pickerFunc receives a sequence of strings and returns the chosen one asynchronously.
        /// LogInAsync and ResetPasswordAsync both return a bool paired with a message.
        /// </summary>
        Task<(bool result, string message)> LogInAsync(string login, string password, bool permanentLogin, Func<IEnumerable<string>, Task<string>> pickerFunc);
        Task<bool> LogOutAsync();
        Task<(bool result, string message)> ResetPasswordAsync(string email);
        Task<(string newDomain, string responseMessage)> UpdateDomainAsync(Func<IEnumerable<string>, Task<string>> pickerFunc);
        Task<ApiClientResponse<CredentialsValidationResult, string>> ValidateSavedCredentialsAsync();
    }
}
