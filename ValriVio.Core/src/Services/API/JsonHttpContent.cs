/*
 * Provides HTTP content that serializes an object to JSON directly into the outgoing request
 * stream, without building a string first. The static Create helper fixes the defaults:
 * application/json, UTF-8 without a byte order mark, and a new serializer on each call. The
 * generic class stores the object, sets the Content-Type header from the media type and encoding,
 * and writes the JSON when the transport asks for the body.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public static class JsonHttpContent
    {
        private const string DefaultMediaType = "application/json";
        /// <summary>
        /// false means no byte order mark is written before the JSON.
        /// </summary>
        private static readonly Encoding DefaultEncoding = new UTF8Encoding(false);

        public static JsonHttpContent<T> Create<T>(T content)
        {
            return new JsonHttpContent<T>(content, DefaultEncoding, DefaultMediaType, new JsonSerializer());
        }
    }

    [Preserve(AllMembers = true)]
    public sealed class JsonHttpContent<T> : HttpContent
    {
        private readonly Encoding _encoding;
        private readonly JsonSerializer _serializer;

        public JsonHttpContent(
            T content,
            Encoding encoding,
            string mediaType,
            JsonSerializer serializer)
        {
            // CharSet takes the encoding's web name, so the defaults give application/json;
            // charset=utf-8.
            Headers.ContentType =
                new MediaTypeHeaderValue(mediaType)
                {
                    CharSet = encoding.WebName
                };

            Content = content;
            _encoding = encoding;
            _serializer = serializer;
        }

        public T Content
        {
            get;
        }

        protected override bool TryComputeLength(out long length)
        {
            // Returning false reports the length as unknown, because it is only known after
            // serializing, so no Content-Length is computed up front.
            length = 0;
            return false;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Serialization is synchronous and has already finished when the completed task is
            // returned.
            SerializeTo(stream);
            return Task.CompletedTask;
        }

        private void SerializeTo(Stream stream)
        {
            // leaveOpen and CloseOutput = false keep the transport's stream open after the writers
            // are disposed, and disposing them flushes the buffered JSON into that stream.
            using (var streamWriter = new StreamWriter(stream, _encoding, 1024, true))
            using (var jsonWriter = new JsonTextWriter(streamWriter) { CloseOutput = false })
            {
                _serializer.Serialize(jsonWriter, Content);
            }
        }
    }
}
