/*
 * Obtains and persists the client ID that the app sends to the web API, and performs the handshake
 * request that carries it. Both public methods read the stored ID from settings and generate a new
 * GUID when none is stored. Each then sends a GET built by GetSessionRequestUri and stores the ID
 * only once the server answers with ReturnCode 0. A shared single-permit semaphore serialises the
 * two methods, so concurrent callers cannot each create and save a different ID. GetClientIdAsync
 * throws when the handshake fails, whereas GetHandshakeDataAsync returns the raw response,
 * possibly null, for the caller to judge.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Services.Addresses;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class SeldenorWebApiClientIdProvider : ISeldenorWebApiClientIdProvider
    {
        private readonly IHttpClientService _httpClientService;
        private readonly ISeldenorBackendConfigurationProvider _configurationProvider;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly IAppInfoAdapter _appInfoAdapter;
        private readonly ISettingsAdapter _settingsAdapter;
        /// <summary>
        /// Shared by both public methods and held across the whole HTTP call, so a second caller
        /// waits until the first has stored its ID.
        /// </summary>
        private readonly SemaphoreSlim _sessionIdSemaphore = new SemaphoreSlim(1);

        public SeldenorWebApiClientIdProvider(IHttpClientService httpClientService,
            ISeldenorBackendConfigurationProvider configurationProvider,
            IDeviceInfoAdapter deviceInfoAdapter,
            IAppInfoAdapter appInfoAdapter,
            ISettingsAdapter settingsAdapter)
        {
            _httpClientService = httpClientService;
            _configurationProvider = configurationProvider;
            _deviceInfoAdapter = deviceInfoAdapter;
            _appInfoAdapter = appInfoAdapter;
            _settingsAdapter = settingsAdapter;
        }

        public async Task<Guid> GetClientIdAsync()
        {
            await _sessionIdSemaphore.WaitAsync();
            try
            {
                var clientId = _settingsAdapter.WebApiClientId;
                // default(Guid) marks that no ID has been saved yet; any stored value is returned
                // without contacting the server.
                if (clientId == default(Guid))
                {
                    clientId = Guid.NewGuid();

                    var response =
                        await _httpClientService.PerformGetAsync<HandshakeResponseModel>(
                            GetSessionRequestUri(clientId));

                    if (response == null)
                    {
                        throw new Exception("Unable to obtain client ID");
                    }

                    // A nonzero ReturnCode counts as failure; Message becomes the exception text,
                    // falling back to Result when Message is null.
                    if (response.ReturnCode != 0)
                    {
                        throw new Exception(response.Message ?? response.Result);
                    }

                    // Saved only after the server accepted it, so a failed attempt leaves settings
                    // unchanged and the next call generates a fresh GUID.
                    _settingsAdapter.WebApiClientId = clientId;

                    return clientId;
                }
                else
                {
                    return clientId;
                }
            }
            finally
            {
                _sessionIdSemaphore.Release();
            }
        }

        public async Task<HandshakeResponseModel> GetHandshakeDataAsync()
        {
            await _sessionIdSemaphore.WaitAsync();
            try
            {
                var clientId = _settingsAdapter.WebApiClientId;
                if (clientId == default(Guid))
                {
                    clientId = Guid.NewGuid();
                }

                // Unlike GetClientIdAsync, the request is sent even when an ID is already stored,
                // so every call makes a network round trip.
                var response =
                    await _httpClientService.PerformGetAsync<HandshakeResponseModel>(
                        GetSessionRequestUri(clientId));
                // The response is returned whatever its outcome; a newly generated GUID is kept
                // only on ReturnCode 0, and exceptions from the HTTP call propagate once the
                // semaphore is released in finally.
                if (response != null && response.ReturnCode == 0)
                {
                    _settingsAdapter.WebApiClientId = clientId;
                }

                return response;
            }
            finally
            {
                _sessionIdSemaphore.Release();
            }
        }

        private Uri GetSessionRequestUri(Guid clientId)
        {
            // Every value is read from settings, configuration and device info at call time, so
            // changed credentials or domain take effect on the next request; EncodeMode is set to
            // EscapedDataString and the target is the WebAPI v2 service.
            var builder = new RestApiUriBuilder
            {
                EncodeMode = UrlEncodeMode.EscapedDataString,
                ServiceVersion = SeldenorWebServiceVersion.WebAPIv2,
                WebServiceURI = _settingsAdapter.SeldenorWebserviceURL,
                Query = new Dictionary<string, string>
            {
                {"Username", _settingsAdapter.Login},
                {"Password", _settingsAdapter.Password},
                {"Domain", _settingsAdapter.SeldenorDomain},
                {"Environment", _configurationProvider.Environment},
                {"Action", "WebAPICALL"},
                {"Parameters", ""},
                {"Language", _configurationProvider.LanguageInt.ToString()},
                {"sAppName", _configurationProvider.AppName},
                {"sAppVersion", _appInfoAdapter.AppVersion},
                {"sClientID", clientId.ToString()},
                {"OS", _deviceInfoAdapter.OSInfo.Type.ToString()},
                {"sOSVersion", _deviceInfoAdapter.OSInfo.Version.ToString()},
            }
            };

            return builder.ToUri();
        }
    }
}
