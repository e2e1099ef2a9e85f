/*
 * Declares three document-creation calls, one per document kind. Each takes a document name and
 * returns the new document as an ILocalDocumentModel inside an ApiClientResponse.
 */
using MvvmCross;
using MvvmCross.Plugin;
using System.Threading.Tasks;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.Documents;

namespace ValriVio.Core.Services.Documents
{
    [Preserve(AllMembers = true)]
    public interface IDocumentGeneratorService
    {
        Task<ApiClientResponse<ILocalDocumentModel, string>> GenerateNewWordDocumentAsync(string documentName);
        Task<ApiClientResponse<ILocalDocumentModel, string>> GenerateNewExcelDocumentAsync(string documentName);
        Task<ApiClientResponse<ILocalDocumentModel, string>> GenerateNewTextDocumentAsync(string documentName);
    }
}
