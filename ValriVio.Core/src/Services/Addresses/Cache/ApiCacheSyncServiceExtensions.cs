/*
 * Derives the type, id, display name and documents path stored in a cache settings row, from
 * either an address item or a project. The type strings are the ones the settings queries filter
 * on, so the two must stay in step.
 */
using System;
using MvvmCross;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Services.Addresses.Documents;

namespace ValriVio.Core.Services.Addresses.Cache
{
    [Preserve(AllMembers = true)]
    public static class ApiCacheSyncServiceExtensions
    {
        public static string GetModelTypeForCache(this IAddressItemModel model)
            => model switch
            {
                QAddressDbfModel _ => "QAdressDbf",
                QAddressAqbezModel _ => "QAdressAqbez",
                DomPersDbfModel _ => "DomPersDb",
                _ => throw new NotSupportedException($"Type {model?.GetType()} is not supported")
            };

        /// <summary>
        /// Record ids are stored as text, so 42 becomes "42", because the settings column is a
        /// string.
        /// </summary>
        public static string GetModelIdForCache(this IAddressItemModel model)
            => model.RecordId.ToString();

        public static string GetModelNameForCache(this IAddressItemModel model)
            => model.GetDisplayedName();

        /// <summary>
        /// Only the QAddressDbfModel address type yields a documents path here; the other two give
        /// null.
        /// </summary>
        public static string GetModelDocumentsPathForCache(this IAddressItemModel model)
            => model is QAddressDbfModel dbf
                ? dbf.CreateDocumentsContainer().PathPrefix
                : null;

        public static string GetModelTypeForCache(this ProjectModel _)
            => "project";

        public static string GetModelIdForCache(this ProjectModel model)
            => model.ProjectKey;

        public static string GetModelNameForCache(this ProjectModel model)
            => model.GetDisplayedName();

        public static string GetModelDocumentsPathForCache(this ProjectModel model)
            => model.ProjectDocPath;
    }
}
