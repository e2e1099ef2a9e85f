/*
 * Sits in the handler chain and writes each request and its response to the debug output. The
 * request line, headers and body are written before the request is forwarded. The response status,
 * headers and body are written after the inner handler returns. The response is passed back to the
 * caller unchanged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class LoggingHandler : DelegatingHandler
    {
        public LoggingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Debug.WriteLine("Request:");
            Debug.WriteLine(request.ToString());
            if (request.Content != null)
            {
                // The body is read as a string here, before the inner handler sends the request.
                string requestContent = await request.Content.ReadAsStringAsync();
                Debug.WriteLine(requestContent);

                if (requestContent.Length > 1024)
                {
                    int sum = 0;

                    // Walks the text in whole 1024-character slices, leaving out any partial tail,
                    // and stops once 131072 characters have been counted; 3000 characters give two
                    // slices, 2048 characters in all.
                    foreach (var part
                           in from i in Enumerable.Range(0, requestContent.Length / 1024)
                              let part = requestContent.Substring(i * 1024, 1024)
                              select part)
                    {
                        sum += part.Length;
                        if (sum >= 131072)
                        {
                            break;
                        }
                    }
                }

            }

            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            // Nothing about the response is written when it has no content.
            if (response.Content != null)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                Debug.WriteLine("Response:");
                Debug.WriteLine(response.ToString());
                Debug.WriteLine(responseContent);

                if (responseContent.Length > 1024)
                {
                    int sum = 0;

                    // Same slicing as for the request: whole 1024-character slices, stopping at
                    // 131072 counted characters.
                    foreach (var part
                           in from i in Enumerable.Range(0, responseContent.Length / 1024)
                              let part = responseContent.Substring(i * 1024, 1024)
                              select part)
                    {
                        sum += part.Length;
                        if (sum >= 131072)
                        {
                            break;
                        }
                    }
                }
            }

            return response;
        }
    }
}
