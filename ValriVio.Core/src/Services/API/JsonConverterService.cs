/*
 * Reads and writes JSON with one shared Newtonsoft serializer. Stream input and string input both
 * go through a single TextReader-based Deserialize. For the four listed generic backend response
 * types only, that method plugs a shared property-name table and a pooled char buffer into the
 * reader, so repeated property names and buffers are reused across calls. Serialization writes
 * compact JSON into a string builder.
 */
using MvvmCross;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using Newtonsoft.Json;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class JsonConverterService : IJsonConverterService
    {
        private readonly JsonSerializer _serializer;
        private readonly IArrayPool<char> _jsonArrayPool;
        private readonly DefaultJsonNameTable _jsonNameTable;
        private readonly HashSet<Type> _eligibleForJsonNameTable;

        public JsonConverterService()
        {
            _serializer = new JsonSerializer();
            _jsonArrayPool = new JsonArrayPool();
            _jsonNameTable = new AutomaticJsonNameTable(100);
            // Membership is by exact closed type: a different type argument or a subclass gets a
            // plain reader.
            _eligibleForJsonNameTable = new HashSet<Type>
            {
                typeof(SeldenorBackendGenericResponseModel<QAddressDbfModel>),
                typeof(SeldenorBackendGenericResponseModel<QAddressAqbezModel>),
                typeof(SeldenorBackendGenericResponseModel<DomPersDbfModel>),
                typeof(SeldenorBackendGenericResponseModel<AddressProjectIntermediateModel>)
            };
        }

        public T Deserialize<T>(Stream stream)
        {
            // Disposing the StreamReader also closes the stream passed in, so the stream cannot be
            // reused afterwards.
            using (var reader = new StreamReader(stream))
            {
                return Deserialize<T>(reader);
            }
        }

        public T Deserialize<T>(string value)
        {
            using (var reader = new StringReader(value))
            {
                return Deserialize<T>(reader);
            }
        }

        public string Serialize<T>(T value)
        {
            var stringBuilder = new StringBuilder();
            using (var jsonWriter = new JsonTextWriter(new StringWriter(stringBuilder)))
            {
                // No indentation, so the output has no whitespace between tokens.
                jsonWriter.Formatting = Formatting.None;
                _serializer.Serialize(jsonWriter, value);
            }
            return stringBuilder.ToString();
        }

        private T Deserialize<T>(TextReader reader)
        {
            using (var jsonReader = new JsonTextReader(reader))
            {
                // The table and the pool are fields, so every eligible call shares the same
                // instances.
                if (ShouldUseJsonNameTable<T>())
                {
                    jsonReader.PropertyNameTable = _jsonNameTable;
                    jsonReader.ArrayPool = _jsonArrayPool;
                }
                return _serializer.Deserialize<T>(jsonReader);
            }
        }

        private bool ShouldUseJsonNameTable<T>()
            => _eligibleForJsonNameTable.Contains(typeof(T));
    }
}
