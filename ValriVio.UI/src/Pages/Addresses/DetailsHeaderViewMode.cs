/*
 * Two modes, Addresses (0) and Projects (1); an unset value is Addresses.
 */
using MvvmCross;

namespace ValriVio.UI.Pages.Addresses
{
    [Preserve(AllMembers = true)]
    public enum DetailsHeaderViewMode
    {
        Addresses,
        Projects
    }
}
