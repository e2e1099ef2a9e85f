using MvvmCross;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    public enum OfflineDocumentItemStatus
    {
        /// <summary>
        /// Created is first, so an unset status defaults to Created.
        /// </summary>
        Created,
        Modified,
        Deleted,
        Unmodified,
    }
}
