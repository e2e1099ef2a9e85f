/*
 * SQLite row for one cached file or directory entry, keyed by its remote path and linked to its
 * parent by ParentPath, with its display name, a directory flag and a size held as a long.
 */
using MvvmCross;
using SQLite;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    [Table("provider_document_cache_v1")]
    public class OfflineDocumentProviderItemModel : SQLiteModelBase
    {
        [PrimaryKey]
        [Unique]
        [Column("REMOTE_PATH")]
        public string RemotePath { get; set; }

        [Column("PARENT_PATH")]
        public string ParentPath { get; set; }

        [Column("DISPLAYED_NAME")]
        public string DisplayName { get; set; }

        [Column("IS_DIRECTORY")]
        public bool IsDirectory { get; set; }

        [Column("FILE_SIZE")]
        public long Size { get; set; }
    }
}
