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
        /// <summary>
        /// Last, so the numbers stored in the STATUS column keep their meaning (Created 0 to
        /// Unmodified 3).
        /// </summary>
        Unspecified,
    }
}
