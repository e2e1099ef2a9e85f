/*
 * A local file known by name, whose content is read through the Stream that OpenAsync returns.
 */
using MvvmCross;
using System.IO;
using System.Threading.Tasks;

namespace ValriVio.Core.Models.Documents
{
    [Preserve(AllMembers = true)]
    public interface ILocalDocumentModel
    {
        string Name { get; }

        Task<Stream> OpenAsync();
    }
}
