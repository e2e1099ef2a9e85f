/*
 * Lists the three table kinds that an IAddressItemModel reports through TableType.
 */
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
    [Preserve(AllMembers = true)]
    public enum AddressItemTable
    {
        QAdressDbf,
        QAdressAqbez,
        DomPersDb,
    }
}
