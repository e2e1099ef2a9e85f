/*
 * Loads contacts as AddressItemViewModel items, either through GetAllContactsAsync or from the
 * cache only, and fetches details for one address item. Each result is an ApiClientResponse
 * pairing the data with a string, and each call takes an optional CancellationToken.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.ViewModels.Addresses;
using MvvmCross;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public interface IAddressesService
    {
        Task<ApiClientResponse<IList<AddressItemViewModel>, string>> GetAllContactsAsync(CancellationToken cancellationToken = default);

        Task<ApiClientResponse<IList<AddressItemViewModel>, string>> GetAllContactsFromCacheAsync(CancellationToken cancellationToken = default);

        Task<ApiClientResponse<AddressDetailsContainer, string>> GetDetailsAsync(IAddressItemModel item, CancellationToken cancellationToken = default);
    }
}
