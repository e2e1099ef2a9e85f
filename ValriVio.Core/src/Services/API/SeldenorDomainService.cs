/*
 * Answers feature-availability questions from a handshake response that is fetched through the
 * client ID provider and cached in memory. Both public feature checks call GetHandshakeDataAsync,
 * which returns true at once when a response is cached. Otherwise it performs a handshake and
 * caches the response only when IsSuccess is true. A single-permit semaphore serialises every read
 * and write of the cache inside those methods. FlushAsync clears the cache so the next check
 * fetches again, and RefreshAsync runs flush and then fetch in that order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross;
using ValriVio.Core.Extensions;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.API;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class SeldenorDomainService : ISeldenorDomainService
    {
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly ISeldenorWebApiClientIdProvider _clientIdProvider;
        private readonly IApiService _apiService;
        /// <summary>
        /// One permit, so only one caller at a time may inspect or replace _cache.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        private readonly ILogger<SeldenorDomainService> _logger;
        /// <summary>
        /// Null until a successful handshake and again after FlushAsync; it only ever holds a
        /// response whose IsSuccess was true.
        /// </summary>
        private HandshakeResponseModel _cache;

        public SeldenorDomainService(
            IApiService apiService,
            ISeldenorWebApiClientIdProvider clientIdProvider,
            ISettingsAdapter settingsAdapter,
            ILogger<SeldenorDomainService> logger)
        {
            _settingsAdapter = settingsAdapter;
            _apiService = apiService;
            _clientIdProvider = clientIdProvider;
            _logger = logger;
            _semaphore = new SemaphoreSlim(1);
        }

        public async Task RefreshAsync()
        {
            // Flush and fetch each take the semaphore on their own, so another caller may run its
            // own fetch between these two steps.
            await FlushAsync();
            await GetHandshakeDataAsync();
        }

        public async Task FlushAsync()
        {
            await _semaphore.WaitAsync();
            try
            {
                _cache = null;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> IsExtendedInventoryInfoAvailableAsync()
        {
            // False here means nothing was cached and the handshake failed or threw, so the
            // feature is reported as unavailable.
            if (await GetHandshakeDataAsync())
            {
                // Read after the semaphore was released; the null-conditional with == true yields
                // false if a concurrent FlushAsync cleared the cache in between.
                return _cache?.HasExtendedInventoryInfo() == true;
            }
            else
            {
                return false;
            }
        }

        private async Task<bool> GetHandshakeDataAsync()
        {
            await _semaphore.WaitAsync();
            try
            {
                if (_cache != null)
                {
                    return true;
                }
                var response = await _clientIdProvider.GetHandshakeDataAsync();
                if (response.IsSuccess)
                {
                    _cache = response;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Exceptions from the provider are logged and turned into false, so callers never
                // see them; nothing is cached, and the next call tries again.
                _logger.LogWarning(e, "Cannot perform a handshake");
                return false;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> IsAppointmentGroupsFeatureAvailableAsync()
        {
            if (await GetHandshakeDataAsync())
            {
                return _cache?.HasAppointmentGroupsFeature() == true;
            }
            else
            {
                return false;
            }
        }
    }
}
