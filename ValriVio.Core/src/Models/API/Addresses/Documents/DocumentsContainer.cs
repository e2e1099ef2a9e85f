/*
 * Holds a document path prefix that the constructor sets once and that can only be read
 * afterwards, since the property has no setter.
 */
namespace ValriVio.Core.Models.API.Addresses.Documents
{
    using Acr.UserDialogs;
    using MvvmCross;

    [Preserve(AllMembers = true)]
    public sealed class DocumentsContainer
    {
        public string PathPrefix
        {
            get;
        }

        public DocumentsContainer(string pathPrefix)
        {
            this.PathPrefix = pathPrefix;
        }
    }
}
