/*
 * Lets shared code check whether a StoreApp is available and open its store listing, which reports
 * success as a bool.
 */
using ValriVio.Core.Models.Enums;
using MvvmCross;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IAppStoreAdapter
    {
        bool IsAppAvailable(StoreApp app);

        Task<bool> OpenStoreListingAsync(StoreApp app);
    }
}
