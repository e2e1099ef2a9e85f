/*
 * Adds title, street, zip code and place to an address item, all marked JsonIgnore like the base
 * members.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
    [Preserve(AllMembers = true)]
    public interface IAddressPersonModel : IAddressItemModel
    {
        [JsonIgnore]
        string Title { get; }

        [JsonIgnore]
        string Street { get; }

        [JsonIgnore]
        string ZipCode { get; }

        [JsonIgnore]
        string Place { get; }
    }
}
