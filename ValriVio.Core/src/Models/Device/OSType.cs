/*
 * Platform kinds. Unknown is -1, so default(OSType) is iOS, not Unknown.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Device
{
    [Preserve(AllMembers = true)]
    public enum OSType : int
    {
        iOS = 0,

        Android = 1,

        Windows = 2,

        Unknown = -1,
    }
}
