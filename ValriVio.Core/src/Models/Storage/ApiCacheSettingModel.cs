/*
 * SQLite table of cached address and project entries per user and domain. Each row records the
 * model's type string, id, display name, documents path and a removal flag. Query helpers filter
 * those rows.
 */
using MvvmCross;
using SQLite;

namespace ValriVio.Core.Models.Storage
{
    [Preserve(AllMembers = true)]
    [Table("api_cache_settings_v1")]
    public class ApiCacheSettingModel : SQLiteModelBase
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public long Id { get; set; }

        [Column("MODEL_TYPE")]
        public string ModelType { get; set; }

        [Column("MODEL_ID")]
        public string ModelId { get; set; }

        [Column("MODEL_NAME")]
        public string ModelName { get; set; }

        [Column("MODEL_DOCPATH")]
        public string ModelDocumentsPath { get; set; }

        [Column("MODEL_IS_REMOVED")]
        public bool IsRemoved { get; set; }
    }

    [Preserve(AllMembers = true)]
    public static class ApiCacheSettingModelExtensions
    {
        /// <summary>
        /// Matches the "project" type string that GetModelTypeForCache gives a ProjectModel.
        /// </summary>
        public static AsyncTableQuery<ApiCacheSettingModel> QueryProjects(this AsyncTableQuery<ApiCacheSettingModel> self,
            string userId,
            string domain)
            => self.Where(next =>
                next.SeldenorUserId == userId &&
                next.SeldenorDomain == domain &&
                next.ModelType == "project");

        /// <summary>
        /// These three type strings are the ones GetModelTypeForCache produces for the address
        /// models; a new address type has to be added in both places.
        /// </summary>
        public static AsyncTableQuery<ApiCacheSettingModel> QueryAddresses(this AsyncTableQuery<ApiCacheSettingModel> self,
            string userId,
            string domain)
            => self.Where(next =>
                next.SeldenorUserId == userId &&
                next.SeldenorDomain == domain &&
                (next.ModelType == "QAdressDbf" ||
                 next.ModelType == "QAdressAqbez" ||
                 next.ModelType == "DomPersDb")
            );
    }
}
