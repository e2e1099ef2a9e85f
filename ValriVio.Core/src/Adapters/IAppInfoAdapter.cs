/*
 * Gives shared code the app version as a read-only string from the platform side.
 */
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IAppInfoAdapter
    {
        string AppVersion { get; }
    }
}
