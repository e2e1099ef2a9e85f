using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Projects;
using MvvmCross;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Document roots end with a separator, as the project paths from the server do, so that
    /// SeldenorPath can append folder names straight after the prefix.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class DocumentsContainerExtensions
    {
        /// <summary>
        /// A company's documents live under "adressen\&lt;ADRNR&gt;\", the folder the Android
        /// provider lists for it.
        /// </summary>
        public static DocumentsContainer CreateDocumentsContainer(this QAddressDbfModel model)
            => new DocumentsContainer($"{DocumentsProviderRoots.Addresses}{SeldenorPath.Separator}{model.AddressNr}{SeldenorPath.Separator}");

        public static DocumentsContainer CreateDocumentsContainer(this ProjectModel model)
            => new DocumentsContainer(model.ProjectDocPath);
    }
}
