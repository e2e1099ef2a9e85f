/*
 * Identifies an address record by its record id together with the table it comes from, serialised
 * with Json.NET under the names RecordId and TableType.
 */
using System;
using MvvmCross;
using ValriVio.Core.Models.API.Addresses;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    public struct AddressIdModel
    {
        [JsonProperty("RecordId")]
        public long RecordId { get; }

        [JsonProperty("TableType")]
        public AddressItemTable TableType { get; }

        public AddressIdModel(long recordId, AddressItemTable tableType)
        {
            RecordId = recordId;
            TableType = tableType;
        }

        public AddressIdModel(IAddressItemModel item)
        {
            RecordId = item.RecordId;
            // The table is chosen from the item's runtime type, and any type outside the three
            // listed throws NotSupportedException.
            TableType = item switch
            {
                QAddressDbfModel _ => AddressItemTable.QAdressDbf,
                QAddressAqbezModel _ => AddressItemTable.QAdressAqbez,
                DomPersDbfModel _ => AddressItemTable.DomPersDb,
                _ => throw new NotSupportedException($"Type {item?.GetType()} is not supported")
            };
        }
    }
}
