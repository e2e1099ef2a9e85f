using MvvmCross;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Values of AddressDocumentModel.Access. Plain int constants, because Access is an Int32
    /// read straight from the server's "access". The server's 1 hides an entry from listings.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class AccessType
    {
        /// <summary>
        /// Full access, as for an entry created in the app (CreateNewDirectoryAsync uses it too).
        /// </summary>
        public const int Modify = 0;
    }
}
