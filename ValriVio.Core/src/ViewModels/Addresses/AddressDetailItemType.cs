/*
 * Lists the kinds of address detail entries. The values are implicit, starting at 0 with Phone.
 */
using MvvmCross;
using MvvmCross.Plugin;

namespace ValriVio.Core.ViewModels.Addresses
{
    [Preserve(AllMembers = true)]
    public enum AddressDetailItemType
    {
        Phone,
        MainPhone,
        Email,
        Website,
        Address,
        Other
    }
}
