/*
 * Parses the file at a given path into an EmailMessageModel wrapped in an ApiClientResponse. A
 * separate call clears the parser's cache.
 */
using MvvmCross;
using MvvmCross.Plugin;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Services.UserAuth;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Documents
{
    [Preserve(AllMembers = true)]
    public interface IEmailParserService
    {
        Task<ApiClientResponse<EmailMessageModel, string>> ParseAsync(string filePath);
        Task ClearCacheAsync();
    }
}
