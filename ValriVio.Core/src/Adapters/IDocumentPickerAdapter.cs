/*
 * Asks the platform for a document, an image, a new photo or several documents, each handed back
 * as an ILocalDocumentModel whose content is read through OpenAsync.
 */
using ValriVio.Core.Models.Documents;
using MvvmCross;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IDocumentPickerAdapter
    {
        Task<ILocalDocumentModel> PickDocumentAsync();

        Task<ILocalDocumentModel> PickImageAsync();

        Task<ILocalDocumentModel> TakePhotoAsync();

        Task<IList<ILocalDocumentModel>> PickDocumentsAsync();
    }
}
