using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses.Documents
{
    /// <summary>
    /// Response body for a download: the document path and its content as Base64 text.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AddressDocumentDownloadModel
    {
        /// <summary>
        /// Pfad und Name des Dokuments.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Datei-Inhalt des Dokuments in BASE64 encoded.
        /// </summary>
        [JsonProperty("data")]
        public string Base64Data { get; set; }
    }
}
