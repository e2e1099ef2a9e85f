/*
 * Produces SeldenorDatabaseMultiItemQuery objects. There are three parameterless list queries, one
 * per AddressItemTable kind, plus picture, detail and note queries keyed by a record id, and
 * person and project queries keyed by an address number.
 */
using ValriVio.Core.Models.API.Addresses.Queries;
using MvvmCross;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public interface IAddressesQueryFactory
    {
        SeldenorDatabaseMultiItemQuery GetQAddressDbfQuery();

        SeldenorDatabaseMultiItemQuery GetQAddressAqbezQuery();

        SeldenorDatabaseMultiItemQuery GetDomPersDbQuery();

        SeldenorDatabaseMultiItemQuery GetQAddressDbfPictureQuery(long recordId);

        /// <summary>
        /// Unlike the QAdressDbf picture query, this one takes no record id.
        /// </summary>
        SeldenorDatabaseMultiItemQuery GetDomPersDbfPicturesQuery();

        SeldenorDatabaseMultiItemQuery GetQAddressDbfDetailsQuery(long recordId);

        SeldenorDatabaseMultiItemQuery GetQAddressAqbezDetailsQuery(long recordId);

        SeldenorDatabaseMultiItemQuery GetDomPersDbfDetailsQuery(long recordId);

        SeldenorDatabaseMultiItemQuery GetNoteQuery(long recordId);

        SeldenorDatabaseMultiItemQuery GetQAddressAqbezPersonsQuery(long addressNr);

        SeldenorDatabaseMultiItemQuery GetQAddressDbfPersonsQuery(long addressNr);

        SeldenorDatabaseMultiItemQuery GetProjectsPraQuery(long addressNr);
    }
}
