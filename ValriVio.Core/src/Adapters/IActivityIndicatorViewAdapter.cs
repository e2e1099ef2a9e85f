/*
 * Exposes one read-write flag for whether a platform activity indicator is running.
 */
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IActivityIndicatorViewAdapter
    {
        bool IsRunning { get; set; }
    }
}
