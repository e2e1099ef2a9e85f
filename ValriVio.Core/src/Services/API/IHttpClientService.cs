/*
 * Performs HTTP requests with an optional username and password. Callers choose to receive a
 * deserialized T, the body as a Stream, or the whole HttpResponseMessage.
 */
using MvvmCross;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public interface IHttpClientService
    {
        /// <summary>
        /// throwOnUnsuccessfulStatusCode stays false in every method unless the caller sets it.
        /// Each method also accepts a CancellationToken that defaults to none.
        /// </summary>
        Task<T> PerformPostAsync<T>(Uri requestUri, HttpContent content, string? username = null, string? password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default);

        Task<T> PerformGetAsync<T>(Uri requestUri, string? username = null, string? password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default);

        Task<Stream> GetContentStreamAsync(Uri requestUri, string? username = null, string? password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default);

        Task<HttpResponseMessage> GetHttpResponseAsync(Uri requestUri, string? username = null, string? password = null, bool throwOnUnsuccessfulStatusCode = false, CancellationToken cancellationToken = default);
    }
}
