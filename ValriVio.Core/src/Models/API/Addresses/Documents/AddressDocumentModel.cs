using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public class AddressDocumentModel
    {
        /// <summary>
        /// Anzeigename.
        /// </summary>
        [JsonProperty("displayname")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Pfad und Name des Dokuments.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Größe der Datei in Bytes.
        /// </summary>
        [JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
        public long Size { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore a null from the server leaves the default value instead of
        /// failing to deserialize.
        /// </summary>
        [JsonProperty("modifiedtime", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime ChangeDateTime { get; set; }

        [JsonProperty("access", NullValueHandling = NullValueHandling.Ignore)]
        public Int32 Access { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Auflistung von Verzeichnissen und/oder Dokumenten
        /// </summary>
        [JsonProperty("items")]
        public IList<AddressDocumentModel> Items { get; set; }
    }
}
