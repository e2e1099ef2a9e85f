/*
 * Offers refresh and flush of domain state, plus two asynchronous checks for whether backend
 * features are available.
 */
using MvvmCross;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public interface ISeldenorDomainService
    {
        Task RefreshAsync();

        Task FlushAsync();

        Task<bool> IsExtendedInventoryInfoAvailableAsync();

        Task<bool> IsAppointmentGroupsFeatureAvailableAsync();
    }
}
