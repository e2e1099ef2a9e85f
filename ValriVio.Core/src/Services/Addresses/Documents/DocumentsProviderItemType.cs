/*
 * Kinds of nodes a documents provider can list: roots, temporary, a single address or project, or
 * Unknown, which is the default value.
 */
using MvvmCross;

namespace ValriVio.Core.Services.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public enum DocumentsProviderItemType
    {
        Unknown,
        Temp,
        Root,
        AddressesRoot,
        ProjectsRoot,
        Address,
        Project,
    }
}
