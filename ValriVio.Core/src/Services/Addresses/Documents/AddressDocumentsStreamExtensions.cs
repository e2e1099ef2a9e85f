using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public static class AddressDocumentsStreamExtensions
    {
        /// <summary>
        /// Characters decoded per step; a multiple of 4, though the transform also copes with
        /// any split.
        /// </summary>
        private const int ChunkLength = 16 * 1024;

        /// <summary>
        /// Reads a download answer of the form {"path":"..","data":"<base64>"} and writes the
        /// decoded bytes of "data" into output, chunk by chunk. The output stream is left open. A
        /// body without "data" writes nothing.
        /// </summary>
        public static void ParseDocumentBase64Json(Stream json, Stream output, CancellationToken cancellationToken)
        {
            using (var streamReader = new StreamReader(json, Encoding.UTF8, true, 4096, leaveOpen: true))
            using (var reader = new JsonTextReader(streamReader))
            {
                while (reader.Read())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (reader.TokenType != JsonToken.PropertyName || reader.Depth != 1 ||
                        !string.Equals((string)reader.Value, "data", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var base64 = reader.ReadAsString();
                    if (base64 == null)
                    {
                        return;
                    }

                    using (var decoder = new CryptoStream(output, new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces),
                        CryptoStreamMode.Write, leaveOpen: true))
                    {
                        for (var offset = 0; offset < base64.Length; offset += ChunkLength)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            var bytes = Encoding.ASCII.GetBytes(base64.Substring(offset, Math.Min(ChunkLength, base64.Length - offset)));
                            decoder.Write(bytes, 0, bytes.Length);
                        }
                    }
                    return;
                }
            }
        }
    }
}
