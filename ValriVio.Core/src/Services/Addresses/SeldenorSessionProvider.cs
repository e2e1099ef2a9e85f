/*
 * Caches one backend session ID per domain and hands it out to callers. A new ID is fetched from
 * the web service when none is cached or when the configured domain has changed. A single-slot
 * semaphore serializes fetching and invalidation, so concurrent callers wait for one request and
 * then share its ID. Invalidation clears the cache only when the given ID matches the cached one,
 * which makes the next caller request a fresh session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Services.API;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public class SeldenorSessionProvider : ISeldenorSessionProvider
    {
        /// <summary>
        /// Pairs a domain with the session ID issued for it; the default value, with a null key,
        /// means no session is cached.
        /// </summary>
        private KeyValuePair<string, Guid> _currentSessionId;
        private readonly SemaphoreSlim _sessionIdSemaphore = new SemaphoreSlim(1);

        private readonly IHttpClientService _httpClientService;
        private readonly ISeldenorBackendConfigurationProvider _configurationProvider;
        private readonly ISettingsAdapter _settingsAdapter;

        public SeldenorSessionProvider(IHttpClientService httpClientService,
            ISeldenorBackendConfigurationProvider configurationProvider,
            ISettingsAdapter settingsAdapter)
        {
            _httpClientService = httpClientService;
            _configurationProvider = configurationProvider;
            _settingsAdapter = settingsAdapter;
        }

        public async Task<Guid> GetSessionIdAsync()
        {
            await _sessionIdSemaphore.WaitAsync();
            try
            {
                var domain = _settingsAdapter.SeldenorDomain;

                // A domain change in settings counts as a cache miss, so an ID issued for another
                // domain is never returned.
                if (_currentSessionId.Key == null || _currentSessionId.Key != domain)
                {
                    // If any of the three checks below throws, the finally block still releases
                    // the semaphore, and the cache keeps its previous value because it is assigned
                    // only after every check passes.
                    var responseModel = await _httpClientService.PerformGetAsync<SessionResponseModel>(GetSessionRequestUri());
                    if (responseModel.Error != null)
                        throw new Exception(responseModel.Error.Text);
                    if (responseModel.Session == null)
                        throw new Exception("Unable to obtain Session ID");
                    if (responseModel.Session.SessionId == Guid.Empty)
                        throw new Exception("Unable to obtain Session ID");
                    _currentSessionId =
                        new KeyValuePair<string, Guid>(domain, responseModel.Session.SessionId);
                }
                return _currentSessionId.Value;
            }
            finally
            {
                _sessionIdSemaphore.Release();
            }
        }

        public async Task InvalidateSessionAsync(Guid sessionId)
        {
            await _sessionIdSemaphore.WaitAsync();
            try
            {
                // A caller holding an older ID cannot discard a newer session that another caller
                // has already obtained.
                if (_currentSessionId.Value == sessionId)
                    _currentSessionId = default(KeyValuePair<string, Guid>);
            }
            finally
            {
                _sessionIdSemaphore.Release();
            }
        }

        /// <summary>
        /// Session requests are URL-encoded, send the text Language and the /GetSessionID action,
        /// and set no service version.
        /// </summary>
        private Uri GetSessionRequestUri()
        {
            var uriBuilder = new RestApiUriBuilder
            {
                EncodeMode = UrlEncodeMode.UrlEncoded,
                WebServiceURI = _settingsAdapter.SeldenorWebserviceURL,
                Query = new Dictionary<string, string>
                {
                    {"Domain", _settingsAdapter.SeldenorDomain},
                    {"Environment", _configurationProvider.Environment},
                    {"Username", _settingsAdapter.Login},
                    {"Password", _settingsAdapter.Password},
                    {"Language", _configurationProvider.Language},
                    {"Action", "/GetSessionID"}
                }
            };
            return uriBuilder.ToUri();
        }
    }
}
