/*
 * String constants that make up document-provider IDs: the "root:" and "temp:" prefixes, the two
 * folder names, and their prefixed forms, which are written out literally.
 */
namespace ValriVio.Core.Services.Addresses.Documents
{
    [MvvmCross.Preserve(AllMembers = true)]
    public static class DocumentsProviderRoots
    {
        public const string Root = "root:";
        public const string RootNoPath = "root";
        public const string Temp = "temp:";

        public const string Addresses = "adressen";
        public const string Projects = "projekte";

        public const string RootAddresses = "root:adressen";
        public const string RootProjects = "root:projekte";

        /// <summary>
        /// Folders that IsReadonlyDirectory treats as read-only.
        /// </summary>
        public static readonly string[] ReadonlyFolders =
        {
            Root, RootAddresses, RootProjects
        };
    }
}
