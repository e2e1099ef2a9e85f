/*
 * Hands files, URLs, phone numbers, free-text addresses and e-mail data to the platform to open or
 * share. Calls returning bool report an outcome, while the others return only a Task.
 */
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.Documents;
using MvvmCross;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface ISharingAdapter
    {
        Task<bool> CopyFileToDownloadsAndOpenAsync(string filePath, string fileName, string? mimeType = null);

        Task OpenUrlAsync(string url);

        Task OpenPhoneNumberAsync(string phone);

        Task<bool> ShareEmail(SharingDataModel model);

        Task<bool> OpenLocalFileAsync(string filePath);

        Task<bool> OpenAddressDocumentAsync(AddressDocumentModel model, string localFilePath);

        Task OpenAddressAsync(string freeTextAddress);
    }
}
