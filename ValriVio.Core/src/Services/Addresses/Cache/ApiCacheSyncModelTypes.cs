/*
 * String keys naming cached model types. The three address keys equal the AddressItemTable member
 * names, while Project is the lowercase "project".
 */
using MvvmCross;

namespace ValriVio.Core.Services.Addresses.Cache
{
    [Preserve(AllMembers = true)]
    public static class ApiCacheSyncModelTypes
    {
        public const string QAdressDbf = "QAdressDbf";

        public const string QAdressAqbez = "QAdressAqbez";

        public const string DomPersDb = "DomPersDb";

        public const string Project = "project";
    }
}
