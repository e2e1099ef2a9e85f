/*
 * SQLite row tracking a document's offline state, keyed by its remote path: whether it was
 * uploaded, its change status and a pending new display name. The extension methods read the
 * status to tell created, modified and deleted documents apart. IsRenamed combines the status with
 * whether a new name is set.
 */
using System;
using MvvmCross;
using SQLite;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    [Table("document_cache_v1")]
    public class OfflineDocumentItemModel : SQLiteModelBase
    {
        [PrimaryKey]
        [Unique]
        [Column("REMOTE_PATH")]
        public string RemotePath { get; set; }

        [Column("IS_UPLOADED")]
        public bool IsUploaded { get; set; }

        [Column("STATUS")]
        public OfflineDocumentItemStatus Status { get; set; }

        [Column("NEW_DISPLAYED_NAME")]
        public string NewDisplayName { get; set; }
    }

    [Preserve(AllMembers = true)]
    public static class OfflineDocumentItemModelExtensions
    {
        /// <summary>
        /// The checks are independent, so an item created offline that also has a pending name
        /// counts as both newly created and renamed.
        /// </summary>
        public static bool IsNewlyCreated(this OfflineDocumentItemModel self)
            => self.Status == OfflineDocumentItemStatus.Created;

        public static bool IsExistingModified(this OfflineDocumentItemModel self)
            => self.Status == OfflineDocumentItemStatus.Modified;

        public static bool IsExistingDeleted(this OfflineDocumentItemModel self)
            => self.Status == OfflineDocumentItemStatus.Deleted;

        /// <summary>
        /// Created, Modified and Unmodified count as renamed only when NewDisplayName is non-empty.
        /// Deleted returns false. Any other status throws NotSupportedException.
        /// </summary>
        public static bool IsRenamed(this OfflineDocumentItemModel self)
        {
            // For example, Modified with NewDisplayName "Report.docx" gives true, Modified with ""
            // gives false, and Deleted with any name gives false.
            return self.Status switch
            {
                OfflineDocumentItemStatus.Created => !string.IsNullOrEmpty(self.NewDisplayName),
                OfflineDocumentItemStatus.Modified => !string.IsNullOrEmpty(self.NewDisplayName),
                OfflineDocumentItemStatus.Unmodified => !string.IsNullOrEmpty(self.NewDisplayName),
                OfflineDocumentItemStatus.Deleted => false,
                _ => throw new NotSupportedException($"{self.Status} is not supported.")
            };
        }
    }
}
