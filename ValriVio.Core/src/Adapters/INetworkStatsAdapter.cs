/*
 * Records how long a named network call took, in milliseconds.
 */
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface INetworkStatsAdapter
    {
        void LogNetworkCall(string name, long milliseconds);
    }
}
