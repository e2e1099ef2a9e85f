/*
 * Common read view over address records from any table: names, an inactive flag, the record id,
 * the address number and the table kind. Every member is marked JsonIgnore.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
    [Preserve(AllMembers = true)]
    public interface IAddressItemModel
    {
        [JsonIgnore]
        string FirstName { get; }

        [JsonIgnore]
        string Name { get; }

        [JsonIgnore]
        string ZName { get; }

        [JsonIgnore]
        bool Inactive { get; }

        /// <summary>
        /// RecordId and AddressNr are separate numbers, and the query factory keys its queries on
        /// one or the other.
        /// </summary>
        [JsonIgnore]
        long RecordId { get; }

        [JsonIgnore]
        long AddressNr { get; }

        [JsonIgnore]
        AddressItemTable TableType { get; }
    }
}
