/*
 * SQLite row for one cached API response: an auto-increment id, the task name, its parameters, the
 * response text and the time of the last update, plus the user and domain columns from the base
 * class.
 */
using System;
using MvvmCross;
using SQLite;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    [Table("api_cache_v2")]
    public class ApiCacheModel : SQLiteModelBase
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public long Id { get; set; }

        [Column("TASK")]
        public string Task { get; set; }

        [Column("PARAMETERS")]
        public string Parameters { get; set; }

        [Column("RESPONSE")]
        public string Response { get; set; }

        [Column("LAST_UPDATED")]
        public DateTime LastUpdated { get; set; }
    }
}
