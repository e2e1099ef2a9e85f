/*
 * Sends queries to the backend web service and returns either raw response streams or deserialized
 * response models. Database queries carry a session ID taken from the session provider. When the
 * server reports that ID as invalid, the ID is invalidated so the next pass of the loop fetches a
 * new one. The call gives up with an UnauthorizedAccessException after a bounded number of tries.
 * Web-API queries instead carry the login settings and a client ID, and are sent once. Every
 * public method first checks connectivity and throws a WebException when offline, and the
 * model-returning methods time and log successful calls that have a tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Services.API;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public class SeldenorBackendService : ISeldenorBackendService
    {
        private readonly IHttpClientService _httpClientService;
        private readonly IJsonConverterService _jsonConverterService;
        private readonly ISeldenorBackendConfigurationProvider _configurationProvider;
        private readonly INetworkStatsAdapter _networkStatsAdapter;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IConnectivity _connectivity;
        private readonly ISeldenorSessionProvider _seldenorSessionProvider;
        private readonly ISeldenorWebApiClientIdProvider _clientIdProvider;

        /// <summary>
        /// Localized message lookup, used only for the texts of the offline and no-session
        /// exceptions.
        /// </summary>
        private readonly LocalizedResources _resources;

        public SeldenorBackendService(IHttpClientService httpClientService,
            IJsonConverterService jsonConverterService,
            ISeldenorBackendConfigurationProvider configurationProvider,
            INetworkStatsAdapter networkStatsAdapter,
            ILocaleAdapter localeAdapter,
            ISettingsAdapter settingsAdapter,
            IConnectivity connectivity,
            ISeldenorSessionProvider seldenorSessionProvider,
            ISeldenorWebApiClientIdProvider clientIdProvider)
        {
            _httpClientService = httpClientService;
            _jsonConverterService = jsonConverterService;
            _configurationProvider = configurationProvider;
            _networkStatsAdapter = networkStatsAdapter;
            _settingsAdapter = settingsAdapter;
            _connectivity = connectivity;
            _seldenorSessionProvider = seldenorSessionProvider;
            _clientIdProvider = clientIdProvider;

            // The locale adapter is used here only to build the resources and is not kept.
            _resources = new LocalizedResources(localeAdapter);
        }
     
        /// <summary>
        /// Runs a database query and returns the raw response body stream; the caller receives that
        /// stream and is responsible for disposing it.
        /// </summary>
        public async Task<Stream> ExecuteStreamQueryAsync(SeldenorDatabaseQuery query, string tag, CancellationToken cancellationToken)
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            // At most two attempts. A continue inside a do-while jumps to the condition, so after
            // one session renewal nextTry becomes 1 and a second pass runs. A second invalid
            // session ends with the no-session exception.
            var nextTry = 0;
            do
            {
                var sessionId = await _seldenorSessionProvider.GetSessionIdAsync();
                var uri = GetQueryUri(query, sessionId);

                var httpResponse = await _httpClientService.GetHttpResponseAsync(uri,
                    cancellationToken: cancellationToken);

                // A 401 with a JSON body is parsed as a backend error model to tell a stale
                // session apart from other authorization failures. A 401 without a JSON body falls
                // through to EnsureSuccessStatusCode, which throws HttpRequestException.
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && httpResponse.Content.Headers.ContentType.MediaType == "application/json")
                {
                    using (Stream stream = await httpResponse.Content.ReadAsStreamAsync())
                    {
                        var responseModel = _jsonConverterService.Deserialize<SeldenorBackendResponseModel>(stream);
                        if (responseModel.IsSessionIdInvalid())
                        {
                            // Clears the cached ID only if it still equals the one just used, so
                            // the next GetSessionIdAsync requests a fresh session.
                            await _seldenorSessionProvider.InvalidateSessionAsync(sessionId);
                            continue;
                        }
                        else
                            throw new Exception(responseModel.Error.Text);
                    }
                }

                // Any other non-success status throws here; a success status returns the body
                // stream without inspecting any backend error fields.
                httpResponse.EnsureSuccessStatusCode();

                return await httpResponse.Content.ReadAsStreamAsync();
            }
            while (++nextTry < 2);

            throw CreateNoSessionIdException();
        }

        /// <summary>
        /// The web-API variant authenticates with login settings and a client ID in the URI instead
        /// of a session. It has no retry loop, and any non-success status throws.
        /// </summary>
        public async Task<Stream> ExecuteStreamQueryAsync(SeldenorWebApiQuery query, string tag, CancellationToken cancellationToken)
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            var clientId = await _clientIdProvider.GetClientIdAsync();
            var uri = GetQueryUri(query, clientId);


            var httpResponse = await _httpClientService.GetHttpResponseAsync(uri,
                cancellationToken: cancellationToken);

            httpResponse.EnsureSuccessStatusCode();

            return await httpResponse.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// Runs a database query and deserializes the response. Two separate counters bound the
        /// retries, and the loop ends as soon as either reaches 2, so at most three requests are
        /// made. For example: session error (1,0), then webclient error (1,1), then session error
        /// (2,1) ends it. Running out through webclient errors also surfaces as the no-session
        /// exception.
        /// </summary>
        public async Task<TResponse> ExecuteQueryAsync<TResponse>(SeldenorDatabaseQuery query, string tag, CancellationToken cancellationToken)
            where TResponse : SeldenorBackendResponseModel
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            var sessionErrorsCount = 0;
            var webclientErrorsCount = 0;
            do
            {
                var sessionId = await _seldenorSessionProvider.GetSessionIdAsync();
                // The stopwatch starts before the URI is built and is logged only for responses
                // without an error, so failed calls are not recorded.
                var measurer = Stopwatch.StartNew();
                var uri = GetQueryUri(query, sessionId);

                var response = await _httpClientService.PerformGetAsync<TResponse>(uri,
                    cancellationToken: cancellationToken);

                if (!response.HasError)
                {
                    measurer.Stop();
                    if (tag != null)
                        _networkStatsAdapter.LogNetworkCall(tag, measurer.ElapsedMilliseconds);
                }

                // Only these two error kinds trigger another pass; any other response, including
                // one with HasError set, is returned to the caller.
                if (response.IsSessionIdInvalid())
                {
                    sessionErrorsCount++;
                    await _seldenorSessionProvider.InvalidateSessionAsync(sessionId);
                }
                else if (response.IsWebclientProcessError())
                {
                    webclientErrorsCount++;
                    // Short pause before a webclient process error is retried; the session ID is
                    // kept.
                    await Task.Delay(100);
                }
                else
                    return response;

            } while (sessionErrorsCount < 2 && webclientErrorsCount < 2);

            throw CreateNoSessionIdException();
        }

        /// <summary>
        /// POST form of the database query, with the same two-attempt session renewal as the stream
        /// variant; the caller's HttpContent is passed on each attempt.
        /// </summary>
        public async Task<TResponse> ExecutePostQueryAsync<TResponse>(SeldenorDatabaseQuery query, HttpContent httpContent, string tag, CancellationToken cancellationToken) 
            where TResponse : SeldenorBackendResponseModel
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            var nextTry = 0;
            do
            {
                var sessionId = await _seldenorSessionProvider.GetSessionIdAsync();
                var measurer = Stopwatch.StartNew();
                var uri = GetQueryUri(query, sessionId);

                var response = await _httpClientService.PerformPostAsync<TResponse>(uri,
                    httpContent,
                    cancellationToken: cancellationToken);

                if (!response.HasError)
                {
                    measurer.Stop();
                    if (tag != null)
                        _networkStatsAdapter.LogNetworkCall(tag, measurer.ElapsedMilliseconds);
                }  

                if (response.IsSessionIdInvalid())
                {
                    await _seldenorSessionProvider.InvalidateSessionAsync(sessionId);
                    continue;
                }
                else
                    return response;

            } while (++nextTry < 2);

            throw CreateNoSessionIdException();
        }

        /// <summary>
        /// Single-shot web-API GET. Errors reported in the response model are returned to the
        /// caller rather than thrown.
        /// </summary>
        public async Task<TResponse> ExecuteQueryAsync<TResponse>(SeldenorWebApiQuery query, string tag, CancellationToken cancellationToken)
            where TResponse : SeldenorWebApiResponseModel
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            var clientId = await _clientIdProvider.GetClientIdAsync();
            var measurer = Stopwatch.StartNew();
            var uri = GetQueryUri(query, clientId);

            var response = await _httpClientService.PerformGetAsync<TResponse>(uri,
                cancellationToken: cancellationToken);

            if (!response.HasError)
            {
                measurer.Stop();
                if (tag != null)
                    _networkStatsAdapter.LogNetworkCall(tag, measurer.ElapsedMilliseconds);
            }

            return response;
        }

        /// <summary>
        /// POST counterpart of the web-API query. The body is passed through unchanged, and the
        /// response is returned as is, with or without an error.
        /// </summary>
        public async Task<TResponse> ExecutePostQueryAsync<TResponse>(SeldenorWebApiQuery query, HttpContent httpContent, string tag, CancellationToken cancellationToken)
            where TResponse : SeldenorWebApiResponseModel
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            var clientId = await _clientIdProvider.GetClientIdAsync();
            var measurer = Stopwatch.StartNew();
            var uri = GetQueryUri(query, clientId);

            var response = await _httpClientService.PerformPostAsync<TResponse>(uri,
                httpContent,
                cancellationToken: cancellationToken);

            if (!response.HasError)
            {
                measurer.Stop();
                if (tag != null)
                    _networkStatsAdapter.LogNetworkCall(tag, measurer.ElapsedMilliseconds);
            }

            return response;
        }

        /// <summary>
        /// Bundles several database queries into one POST. Each item becomes a request entry keyed
        /// by its id, with its action and parameters turned into a string by GetQuery, and the list
        /// is sent as a JSON body.
        /// </summary>
        public async Task<TResponse> ExecuteQueryAsync<TResponse>(SeldenorDatabaseMultiQuery query, string tag, CancellationToken cancellationToken) 
            where TResponse : SeldenorBackendResponseModel
        {
            if (!_connectivity.IsConnected())
                throw CreateOfflineException();

            var requestModel = new SeldenorBackendMutliDatabaseQueryRequestModel
            {
                Requests = query.Queries
                    .Select(next => new SeldenorBackendTaskRequestModel { Id = next.Key, Request = GetQuery(next.Value) })
                    .ToList()
            };

            // The JSON body is built once, before the loop. The session ID travels in the URI and
            // not in the body, so every attempt can send the same content.
            var httpContent = new StringContent(JsonConvert.SerializeObject(requestModel),
                Encoding.UTF8, 
                "application/json");

            // Same two-attempt rule as the other session-based methods: an invalid session is
            // invalidated and retried once, then the no-session exception is thrown.
            var nextTry = 0;
            do
            {
                var sessionId = await _seldenorSessionProvider.GetSessionIdAsync();

                var uri = GetQueryUri(query, sessionId);
                var measurer = Stopwatch.StartNew();

                var response = await _httpClientService.PerformPostAsync<TResponse>(uri,
                    httpContent,
                    cancellationToken: cancellationToken);

                if (!response.HasError)
                {
                    measurer.Stop();
                    if (tag != null)
                        _networkStatsAdapter.LogNetworkCall(tag, measurer.ElapsedMilliseconds);
                }

                if (response.IsSessionIdInvalid())
                {
                    await _seldenorSessionProvider.InvalidateSessionAsync(sessionId);
                    continue;
                }
                else
                    return response;

            } while (++nextTry < 2);

            throw CreateNoSessionIdException();
        }

        /// <summary>
        /// Produces the request string for one item: an item whose Action is A yields A, then
        /// &amp;, then the parameters encoded by RestQueryBuilder using the item's own EncodeMode.
        /// </summary>
        private string GetQuery(SeldenorDatabaseMultiItemQuery query)
        {
            var queryString = new RestQueryBuilder { EncodeMode = query.EncodeMode, Query = query}.ToString();
            if (string.IsNullOrEmpty(query.Action))
                return query.Action;
            else
                return query.Action + "&" + queryString;
        }

        /// <summary>
        /// Puts SessionID first, then copies the query's own parameters. Dictionary.Add throws
        /// ArgumentException if the query repeats a key that is already present, such as SessionID.
        /// The encoding and service version come from the query; the base URL comes from settings.
        /// </summary>
        private Uri GetQueryUri(SeldenorDatabaseQuery query, Guid sessionId)
        {
            var uriQuery = new Dictionary<string, string>
            {
                {"SessionID", sessionId.ToString()}
            };
            if (query != null)
            {
                foreach (var queryItem in query)
                    uriQuery.Add(queryItem.Key, queryItem.Value);
            }

            var uriBuilder = new RestApiUriBuilder
            {
                EncodeMode = query.EncodeMode,
                WebServiceURI = _settingsAdapter.SeldenorWebserviceURL,
                ServiceVersion = query.ServiceVersion,
                Query = uriQuery
            };
            return uriBuilder.ToUri();
        }

        /// <summary>
        /// Starts the URI with the login, password and domain from settings, the fixed environment,
        /// app name and numeric language, the client ID and an empty Parameters entry, then adds
        /// the query's own entries. A query key matching any of these makes Dictionary.Add throw.
        /// </summary>
        private Uri GetQueryUri(SeldenorWebApiQuery query, Guid clientId)
        {
            var uriQuery = new Dictionary<string, string>
            {
                {"Username", _settingsAdapter.Login},
                {"Password", _settingsAdapter.Password},
                {"Domain", _settingsAdapter.SeldenorDomain},
                {"Environment", _configurationProvider.Environment},
                {"sAppName", _configurationProvider.AppName },
                {"sClientID", clientId.ToString() },
                {"Parameters", "" },
                {"Language", _configurationProvider.LanguageInt.ToString()}
            };
            if (query != null)
            {
                foreach (var queryItem in query)
                    uriQuery.Add(queryItem.Key, queryItem.Value);
            }

            var uriBuilder = new RestApiUriBuilder
            {
                EncodeMode = query.EncodeMode,
                WebServiceURI = _settingsAdapter.SeldenorWebserviceURL,
                ServiceVersion = query.ServiceVersion,
                Query = uriQuery
            };
            return uriBuilder.ToUri();
        }

        /// <summary>
        /// The offline case is reported as a WebException with ConnectFailure status and a
        /// localized message.
        /// </summary>
        private WebException CreateOfflineException()
        {
            return new WebException(_resources["SeldenorBackendServiceErrorNoNetwork"], 
                WebExceptionStatus.ConnectFailure);
        }

        /// <summary>
        /// Thrown when the retries run out, whichever error kind used them up.
        /// </summary>
        private UnauthorizedAccessException CreateNoSessionIdException()
        {
            return new UnauthorizedAccessException(_resources["SeldenorBackendServiceErrorNoSessionId"]);
        }
    }
}
