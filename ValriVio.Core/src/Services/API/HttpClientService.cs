/*
 * Sends HTTP requests through one HttpClient built from the platform adapter's message handler and
 * timeout, and returns replies as JSON-deserialized objects, raw streams or raw responses. The
 * four public methods share one pattern: build the request, attach a Basic Authorization header
 * when both credentials are given, send, optionally throw on a non-success status, then read the
 * body. Any exception goes to the error hook and is then rethrown unchanged, so callers see the
 * original exception type and stack. Deserialization goes through the injected JSON converter
 * service.
 */
using MvvmCross;
using ValriVio.Core.Adapters;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class HttpClientService : IHttpClientService
    {
        /// <summary>
        /// Created once per service and reused for every request, so the adapter's handler and
        /// timeout apply to all calls.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly IJsonConverterService _jsonConverterService;
        private readonly IExceptionReporterAdapter _exceptionReporter;

        public HttpClientService(
            IJsonConverterService jsonConverterService,
            INativeHttpAdapter httpAdapter,
            IExceptionReporterAdapter exceptionReporter)
        {
            HttpMessageHandler httpMessageHandler = httpAdapter.HttpMessageHandler;
            // When the adapter's timeout elapses, SendAsync fails with a cancellation exception,
            // which the catch blocks below rethrow.
            _httpClient = new HttpClient(httpMessageHandler)
            {
                Timeout = httpAdapter.ServerTimeout
            };
            _jsonConverterService = jsonConverterService;
            _exceptionReporter = exceptionReporter;
        }

        private AuthenticationHeaderValue GetAuthHeader(string username, string password)
        {
            // Builds the Basic scheme value by joining username and password with a colon,
            // encoding that as UTF-8 and then as Base64; for user a and password b the text a:b is
            // sent as YTpi.
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", username, password))));
        }

        private Task LogHttpErrorAsync(HttpRequestMessage request, HttpResponseMessage response, Exception e)
        {
            return Task.CompletedTask;
        }

        public async Task<T> PerformPostAsync<T>(Uri requestUri, HttpContent content, string username = null, string password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default)
        {
            // Declared outside the try so the catch can pass on whatever was built so far; either
            // one is still null if the failure came earlier.
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            try
            {
                // Prepare request
                request = new HttpRequestMessage(HttpMethod.Post, requestUri);

                // Set credentials
                if (username != null && password != null)
                    request.Headers.Authorization = GetAuthHeader(username, password);

                // Set content
                request.Content = content;

                // Execute request
                response = await _httpClient.SendAsync(request, cancellationToken);
                // Checked before the body is read, so an error reply raises HttpRequestException
                // and is never passed to the deserializer.
                if (throwOnUnsuccessfulStatusCode)
                    response.EnsureSuccessStatusCode();
                // The using disposes the stream once deserialization finishes; the whole body is
                // turned into an object before the method returns.
                using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                    return _jsonConverterService.Deserialize<T>(responseStream);
            }
            catch (Exception e)
            {
                await LogHttpErrorAsync(request, response, e);
                // throw; keeps the original exception type and stack trace for the caller.
                throw;
            }
        }

        public async Task<T> PerformGetAsync<T>(Uri requestUri, string username = null, string password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            try
            {
                // Prepare request
                request = new HttpRequestMessage(HttpMethod.Get, requestUri);

                // Set credentials
                if (username != null && password != null)
                    request.Headers.Authorization = GetAuthHeader(username, password);

                // Execute request
                response = await _httpClient.SendAsync(request, cancellationToken);
                // A token cancelled after the response has arrived still aborts here, before the
                // status check and the body read.
                cancellationToken.ThrowIfCancellationRequested();
                if (throwOnUnsuccessfulStatusCode)
                    response.EnsureSuccessStatusCode();

                using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                    return _jsonConverterService.Deserialize<T>(responseStream);
            }
            catch (Exception e)
            {
                await LogHttpErrorAsync(request, response, e);
                throw;
            }
        }

        /// <summary>
        /// Returns the body as a stream without deserializing it; the caller gets the open stream
        /// and is responsible for reading and disposing it.
        /// </summary>
        public async Task<Stream> GetContentStreamAsync(Uri requestUri, string username = null, string password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            try
            {
                // Prepare request
                request = new HttpRequestMessage(HttpMethod.Get, requestUri);

                // Set credentials
                if (username != null && password != null)
                    request.Headers.Authorization = GetAuthHeader(username, password);

                // Execute request
                response = await _httpClient.SendAsync(request, cancellationToken);
                if (throwOnUnsuccessfulStatusCode)
                    response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception e)
            {
                await LogHttpErrorAsync(request, response, e);
                throw;
            }
        }

        /// <summary>
        /// Returns the response itself with its body unread, so the caller can inspect status and
        /// headers and must dispose it.
        /// </summary>
        public async Task<HttpResponseMessage> GetHttpResponseAsync(Uri requestUri, string username = null, string password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            try
            {
                // Prepare request
                request = new HttpRequestMessage(HttpMethod.Get, requestUri);

                // Set credentials
                if (username != null && password != null)
                    request.Headers.Authorization = GetAuthHeader(username, password);

                // Execute request
                response = await _httpClient.SendAsync(request, cancellationToken);
                // With the flag false, error statuses come back like any other response, and the
                // caller has to check them.
                if (throwOnUnsuccessfulStatusCode)
                    response.EnsureSuccessStatusCode();
                return response;
            }
            catch (Exception e)
            {
                await LogHttpErrorAsync(request, response, e);
                throw;
            }
        }

        [Preserve(AllMembers = true)]
        private sealed class SeldenorHttpClientServiceExeption : Exception
        {
            public SeldenorHttpClientServiceExeption(string message) : base(message)
            {

            }

            public SeldenorHttpClientServiceExeption(string message, Exception innerException) : base(message, innerException)
            {

            }
        }
    }
}
