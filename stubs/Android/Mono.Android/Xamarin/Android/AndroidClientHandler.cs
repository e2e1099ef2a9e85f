// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Xamarin's Android HTTP handler as a real HttpClientHandler. As a device's hosts file and proxy would,
// a request to a host in the device's host map (ANDROID_HOSTS, Device.HostMap) goes to the mapped
// address, path and query kept. ConnectTimeout bounds connecting, ReadTimeout each wait for data (the
// response headers count as the first read). While the device is offline requests fail as on a phone.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        public AndroidClientHandler()
        {
        }

        /// <summary>The longest time connecting may take (with the first read, the wait for the response headers).</summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(120);

        /// <summary>The longest wait for data from the server.</summary>
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromSeconds(100);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var requested = request.RequestUri;
            if (!Device.IsOnline)
            {
                throw new HttpRequestException("Unable to resolve host \"" + requested?.Host + "\": No address associated with hostname",
                    new Java.IO.IOException("UnknownHostException: " + requested?.Host));
            }

            request.RequestUri = Device.MapUri(requested);
            Device.HttpStarted();
            try
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // Xamarin.Android hands ConnectTimeout and ReadTimeout to the Java connection
                    // as two separate limits. This stub gives the whole send, up to the response
                    // headers, one limit that is their sum, so a slow connect uses up time meant
                    // for reading. With the defaults that limit is 120 s + 100 s = 220 s.
                    var headersTimeout = ConnectTimeout + ReadTimeout;
                    if (headersTimeout > TimeSpan.Zero && headersTimeout < Timeout.InfiniteTimeSpan.Duration())
                    {
                        timeout.CancelAfter(headersTimeout);
                    }

                    HttpResponseMessage response;
                    try
                    {
                        // The request goes through the managed networking stack of
                        // HttpClientHandler, unlike Xamarin.Android's AndroidClientHandler, which
                        // sends it through Java's HttpURLConnection.
                        response = await base.SendAsync(request, timeout.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
                    {
                        throw new TaskCanceledException("The server at " + requested?.Host + " did not answer within " + headersTimeout.TotalSeconds + " s.",
                            new TimeoutException(e.Message, e));
                    }

                    if (response.Content != null && ReadTimeout > TimeSpan.Zero)
                    {
                        response.Content = new ReadTimeoutContent(response.Content, ReadTimeout);
                    }

                    return response;
                }
            }
            finally
            {
                // The request keeps the address the app asked for.
                request.RequestUri = requested;
                Device.HttpEnded();
            }
        }

        /// <summary>Response content whose stream gives up when a read waits longer than the read timeout.</summary>
        sealed class ReadTimeoutContent : HttpContent
        {
            readonly HttpContent _inner;
            readonly TimeSpan _readTimeout;

            public ReadTimeoutContent(HttpContent inner, TimeSpan readTimeout)
            {
                _inner = inner;
                _readTimeout = readTimeout;
                foreach (var header in inner.Headers)
                {
                    Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            protected override async Task<Stream> CreateContentReadStreamAsync() =>
                new TimeoutStream(await _inner.ReadAsStreamAsync().ConfigureAwait(false), _readTimeout);

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                using (var source = new TimeoutStream(await _inner.ReadAsStreamAsync().ConfigureAwait(false), _readTimeout))
                {
                    await source.CopyToAsync(stream).ConfigureAwait(false);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                var known = _inner.Headers.ContentLength;
                length = known ?? 0;
                return known.HasValue;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        sealed class TimeoutStream : Stream
        {
            readonly Stream _inner;
            readonly TimeSpan _timeout;

            public TimeoutStream(Stream inner, TimeSpan timeout)
            {
                _inner = inner;
                _timeout = timeout;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => _inner.Length;
            public override long Position { get => _inner.Position; set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
                ReadAsync(new Memory<byte>(buffer, offset, count), cancellationToken).AsTask();

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    timeout.CancelAfter(_timeout);
                    try
                    {
                        return await _inner.ReadAsync(buffer, timeout.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
                    {
                        throw new IOException("Read timed out after " + _timeout.TotalSeconds + " s.", new TimeoutException(e.Message, e));
                    }
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
