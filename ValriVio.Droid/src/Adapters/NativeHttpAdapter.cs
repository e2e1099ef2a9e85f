/*
 * Builds the platform HTTP handler that shared code uses for network calls, backed by the native
 * Android client. It asks for gzip or deflate responses and decompresses them, and it gives up
 * connecting after 20 seconds and reading after 30.
 */
using System;
using System.Net;
using System.Net.Http;
using ValriVio.Core.Adapters;
using Xamarin.Android.Net;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    [Preserve(AllMembers = true)]
    public class NativeHttpAdapter : INativeHttpAdapter
    {
        public HttpMessageHandler HttpMessageHandler
        {
            get
            {
                // Each read of the property creates a new handler, so callers should keep the one
                // they get.
                var httpClientHandler = new AndroidClientHandler()
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                    ConnectTimeout = ServerTimeout,
                    ReadTimeout = MaximumExecutionTime,
                };

                return httpClientHandler;
            }
        }

        public TimeSpan ServerTimeout => TimeSpan.FromSeconds(20);

        public TimeSpan MaximumExecutionTime => TimeSpan.FromSeconds(30);
    }
}
