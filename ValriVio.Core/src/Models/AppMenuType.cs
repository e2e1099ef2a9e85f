/*
 * App menu sections with fixed codes. ISettingsAdapter stores the last one opened.
 */
using MvvmCross;

namespace ValriVio.Core.Models
{
    [Preserve(AllMembers = true)]
    public enum AppMenuType : int
    {
        Settings = 0,

        Addresses = 1,

        Projects = 2,
    }
}
