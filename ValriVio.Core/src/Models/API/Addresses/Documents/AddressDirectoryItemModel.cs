/*
 * Maps one directory entry from JSON with its path, its size, and a change time whose converter is
 * given the "dd.MM.yyyy HH:mm:ss" pattern.
 */
using System;
using Newtonsoft.Json;
using MvvmCross;
using ValriVio.Core.Helpers;

namespace ValriVio.Core.Models.API.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public class AddressDirectoryItemModel
    {
        [JsonProperty("Path")]
        public string Path { get; set; }

        [JsonProperty("Size")]
        public long Size { get; set; }

        [JsonProperty("ChangeTime")]
        [JsonConverter(typeof(DateFormatConverter), "dd.MM.yyyy HH:mm:ss")]
        public DateTime ChangeDateTime { get; set; }
    }
}
