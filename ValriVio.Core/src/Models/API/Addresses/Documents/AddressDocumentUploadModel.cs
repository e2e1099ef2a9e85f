using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses.Documents
{
    /// <summary>
    /// Request body for an upload: the target directory and the content as Base64 text.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AddressDocumentUploadModel
    {
        /// <summary>
        /// Ziel-Verzeichnis des Dokumentes.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Datei-Inhalt des Dokuments in BASE64 encoded.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
