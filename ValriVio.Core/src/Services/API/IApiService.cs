/*
 * Calls the backend for login, license info, password reset, usergroup lookup and server version.
 * It also runs a named function with explicit credentials and domain, returning it as TResponse.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Queries;
using MvvmCross;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public interface IApiService
    {
        Task<LoginResponseModel> LogInAsync(LoginRequestModel request);

        Task<LicenseResponseModel> GetLicenseInfoAsync(string kundenNr, Guid userGuid);

        Task<UserPasswordLostResponseModel> ResetPasswordAsync(UserPasswordLostRequestModel request);

        Task<UsergroupResponseModel> GetUsergroupAsync(string kundenNr, string username, string password, string domain);

        /// <summary>
        /// GetServerVersionAsync and ExecuteFunctionAsync take the web service URL on each call,
        /// while the other calls receive no URL.
        /// </summary>
        Task<ValriVioRestApiVersionResponse> GetServerVersionAsync(string webserviceUrl);

        Task<TResponse> ExecuteFunctionAsync<TResponse>(string webserviceUrl, string username, string password, string domain, string function);
    }
}
