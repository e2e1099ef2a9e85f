/*
 * Produces ready-made query objects for the web API's database access, one factory method per
 * request shape. Each method returns a new SeldenorDatabaseMultiItemQuery built from a command
 * name (GetRecords, GetDirectory or OnEvent) and a collection initializer of string key/value
 * pairs. Because each call builds a fresh object, a caller that adds or changes entries does not
 * affect later calls. Record IDs and address numbers are spliced into the values as decimal text,
 * either as a plain RecID value or inside a small JSON object under Where. The class holds no
 * state.
 */
using MvvmCross;
using ValriVio.Core.Models.API.Addresses.Queries;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public class AddressesQueryFactory : IAddressesQueryFactory
    {
        public AddressesQueryFactory()
        {
        }

        /// <summary>
        /// Several path and access values keep their single quotes inside the string, so the quotes
        /// are sent to the server as part of the value.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetQAddressDbfQuery()
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'..Aqdat/qadress.dbf'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields","VORNAME,NAME,ZNAME,ADRNR,INAKTIV"},
            };
        }

        /// <summary>
        /// Same shape as GetQAddressDbfQuery but against the .aqbez file, with DBDoc still ".dbf"
        /// and without the ZNAME field.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetQAddressAqbezQuery()
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'..Aqdat/qadress.aqbez'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields","VORNAME,NAME,ADRNR,INAKTIV"},
            };
        }

        public SeldenorDatabaseMultiItemQuery GetDomPersDbQuery()
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'..aqdat/kfm/dom_pers.dbf'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields","PERS_VNAME,PERS_NAME,INAKTIV"},
            };
        }

        /// <summary>
        /// The Where value is a JSON object; for recordId 42 it becomes {"RECID":42}. Path here is
        /// the unquoted [tblContacts], while GetNoteQuery sends it in single quotes.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetQAddressDbfPictureQuery(long recordId)
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","[tblContacts]"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields","PICTURE1"},
                {"Pictures","PICTURE1"},
                { "Where", "{\"RECID\":" + recordId + "}" }
            };
        }

        /// <summary>
        /// Uses GetDirectory instead of GetRecords, so there are no Fields or Where entries;
        /// IncludeSubDirs is passed as the string "true".
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetDomPersDbfPicturesQuery()
        {
            return new SeldenorDatabaseMultiItemQuery("GetDirectory")
            {
                {"Path","'../AQDAT/KFM/dom_pers/Doks/'"},
                {"Pattern","'*.*'"},
                {"IncludeSubDirs","true"},
            };
        }

        /// <summary>
        /// OnEvent queries pass RecID as a plain number string, for example "42", instead of the
        /// JSON Where form used by the GetRecords methods; the three details methods differ only in
        /// Path.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetQAddressDbfDetailsQuery(long recordId)
        {
            return new SeldenorDatabaseMultiItemQuery("OnEvent")
            {
                {"Path","'..Aqdat/QAdress.dbf'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"RecID",recordId.ToString()},
                {"Event","OnDialogLayout"},
                {"FieldInfo","true"},
                {"FieldValues","true"},
                {"ComboValues","false"},
                {"FieldLayout","true"}
            };
        }

        public SeldenorDatabaseMultiItemQuery GetQAddressAqbezDetailsQuery(long recordId)
        {
            return new SeldenorDatabaseMultiItemQuery("OnEvent")
            {
                {"Path","'..Aqdat/qadress.aqbez'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"RecID",recordId.ToString()},
                {"Event","OnDialogLayout"},
                {"FieldInfo","true"},
                {"FieldValues","true"},
                {"ComboValues","false"},
                {"FieldLayout","true"}
            };
        }

        public SeldenorDatabaseMultiItemQuery GetDomPersDbfDetailsQuery(long recordId)
        {
            return new SeldenorDatabaseMultiItemQuery("OnEvent")
            {
                {"Path","'..aqdat/kfm/dom_pers.dbf'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"RecID",recordId.ToString()},
                {"Event","OnDialogLayout"},
                {"FieldInfo","true"},
                {"FieldValues","true"},
                {"ComboValues","false"},
                {"FieldLayout","true"}
            };
        }

        /// <summary>
        /// Returns ADRNR together with the MEMO1 memo field of the one record selected by RECID.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetNoteQuery(long recordId)
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'[tblContacts]'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields","ADRNR"},
                {"MEMO","MEMO1"},
                { "Where", "{\"RECID\":" + recordId + "}" }
            };
        }

        /// <summary>
        /// Filters by ADRNR instead of RECID; addressNr 1007 yields the Where value {"ADRNR":1007},
        /// and a negative number is spliced in with its minus sign.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetQAddressAqbezPersonsQuery(long addressNr)
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'..Aqdat/qadress.aqbez'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields", "ANREDE,VORNAME,NAME,STRASSE,PLZ,ORT,ADRNR" },
                { "Where", "{\"ADRNR\":" + addressNr + "}" }
            };
        }

        /// <summary>
        /// Same filter as GetQAddressAqbezPersonsQuery against the .dbf file, with ZNAME in the
        /// field list where that method has ANREDE.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetQAddressDbfPersonsQuery(long addressNr)
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'..Aqdat/qadress.dbf'"},
                {"DBDoc",".dbf"},
                {"Access","'Share'"},
                {"Fields", "VORNAME,NAME,ZNAME,STRASSE,PLZ,ORT,ADRNR" },
                { "Where", "{\"ADRNR\":" + addressNr + "}" }
            };
        }

        /// <summary>
        /// Uses DBDoc ".pro" and a path under NetDir instead of Aqdat, and returns ADRNR and PRJKEY
        /// for the given address number.
        /// </summary>
        public SeldenorDatabaseMultiItemQuery GetProjectsPraQuery(long addressNr)
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecords")
            {
                {"Path","'..NetDir/Replica/standard.pra'"},
                {"DBDoc",".pro"},
                {"Access","'Share'"},
                {"Fields", "ADRNR,PRJKEY" },
                { "Where", "{\"ADRNR\":" + addressNr + "}" }
            };
        }
    }
}
