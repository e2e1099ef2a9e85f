/*
 * Lists the project list modes. Default is 0 and so is the enum's default value.
 */
using MvvmCross;
using MvvmCross.Plugin;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
    [Preserve(AllMembers = true)]
    public enum ProjectsListMode
    {
        Default,
        Active,
        ActiveMain
    }
}
