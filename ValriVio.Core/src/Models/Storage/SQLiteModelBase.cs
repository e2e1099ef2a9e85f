/*
 * Base for the SQLite row classes, giving each row the user id and domain columns that queries
 * filter on.
 */
using MvvmCross;
using SQLite;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    public abstract class SQLiteModelBase
    {
        [Column("SELDENOR_USER_ID")]
        public string SeldenorUserId { get; set; }

        [Column("SELDENOR_DOMAIN")]
        public string SeldenorDomain { get; set; }
    }
}
