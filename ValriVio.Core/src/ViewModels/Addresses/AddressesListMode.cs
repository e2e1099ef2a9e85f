/*
 * Lists the address list modes. Default is 0 and so is the enum's default value.
 */
using MvvmCross;
using MvvmCross.Plugin;

namespace ValriVio.Core.ViewModels.Addresses
{
    [Preserve(AllMembers = true)]
    public enum AddressesListMode
    {
        Default,
        Addresses,
        Persons,
        Employees
    }
}
