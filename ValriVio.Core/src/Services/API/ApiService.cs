/*
 * Wraps backend endpoints as typed async calls. Each method asks the injected URI builder for the
 * endpoint address, turns it into a Uri, and hands it to the HTTP client service, which sends the
 * request and deserializes the JSON reply into the requested model. The POST calls first serialize
 * their request model into a UTF-8 JSON body. Every call here asks for a non-success status to
 * throw, so callers see a failed request as an exception and not as an empty model.
 */
using MvvmCross;
using ValriVio.Core.Models.API;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public sealed class ApiService : IApiService
    {
        private readonly IHttpClientService _httpClientService;
        private readonly ISeldenorUriBuilder _uriBuilder;

        public ApiService(IHttpClientService httpClientService, ISeldenorUriBuilder uriBuilder)
        {
            _httpClientService = httpClientService;
            _uriBuilder = uriBuilder;
        }

        public Task<LoginResponseModel> LogInAsync(LoginRequestModel request)
        {
            // Get URI
            string uri = _uriBuilder.UriForLogin;

            // Create request content
            string requestContent = JsonConvert.SerializeObject(request);
            // The body is serialized with Newtonsoft's default settings rather than through the
            // JSON converter service, and StringContent labels it application/json with a UTF-8
            // charset.
            var content = new StringContent(requestContent, Encoding.UTF8, "application/json");

            // Execute request
            return _httpClientService.PerformPostAsync<LoginResponseModel>(new Uri(uri), content, throwOnUnsuccessfulStatusCode: true);
        }

        public Task<LicenseResponseModel> GetLicenseInfoAsync(string kundenNr, Guid userGuid)
        {
            // Get URI
            string uri = _uriBuilder.UriForLicenseInfo(kundenNr, userGuid, licenseFilter: true);

            // Execute request
            return _httpClientService.PerformGetAsync<LicenseResponseModel>(new Uri(uri), throwOnUnsuccessfulStatusCode: true);
        }

        public Task<UserPasswordLostResponseModel> ResetPasswordAsync(UserPasswordLostRequestModel request)
        {
            // Get URI
            string uri = _uriBuilder.UriForPasswordReset;

            // Create request content
            string requestContent = JsonConvert.SerializeObject(request);
            var content = new StringContent(requestContent, Encoding.UTF8, "application/json");

            // Execute request
            return _httpClientService.PerformPostAsync<UserPasswordLostResponseModel>(new Uri(uri), content, throwOnUnsuccessfulStatusCode: true);
        }

        public Task<UsergroupResponseModel> GetUsergroupAsync(string kundenNr, string username, string password, string domain)
        {
            // Get URI
            string uri = _uriBuilder.UriForUsergroup(kundenNr, username, domain, "USER_ROLES");

            // Execute request
            return _httpClientService.PerformGetAsync<UsergroupResponseModel>(new Uri(uri), throwOnUnsuccessfulStatusCode: true);
        }

        public Task<ValriVioRestApiVersionResponse> GetServerVersionAsync(string webserviceUrl)
        {
            // Get URI
            string uri = _uriBuilder.UriForValriVioVersion(webserviceUrl);

            // Execute request
            return _httpClientService.PerformGetAsync<ValriVioRestApiVersionResponse>(new Uri(uri), throwOnUnsuccessfulStatusCode: true);
        }

        /// <summary>
        /// Generic entry point for named backend functions: the caller picks the response type, and
        /// the username and password go out as a Basic Authorization header, because
        /// PerformGetAsync sets it when both are non-null.
        /// </summary>
        public Task<TResponse> ExecuteFunctionAsync<TResponse>(string webserviceUrl, string username, string password, string domain, string function)
        {
            // Get URI
            string uri = _uriBuilder.UriForFunction(function, webserviceUrl, domain);

            // Execute request
            return _httpClientService.PerformGetAsync<TResponse>(new Uri(uri), username, password, true);
        }
    }
}
