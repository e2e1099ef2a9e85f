/*
 * Holds the signed-in user's identity, credentials, backend address, domains, usergroups,
 * permissions, and remembered navigation and sync state. Identity, credential and backend values
 * are get-only here. The interface changes them only through SaveUserInformation,
 * SaveLicenseInformation and UpdateDomain, while the navigation and sync members have setters.
 */
using ValriVio.Core.Models;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.Storage;
using System;

namespace ValriVio.Core.Adapters
{
    public interface ISettingsAdapter
    {
        bool UsePermanentSettings { get; set; }

        string UserFullName { get; }

        string UserId { get; }

        string SeldenorDataUsername { get; }

        string SeldenorDomain { get; }

        string SeldenorWebserviceURL { get; }

        string SeldenorAdrNr { get; }

        string Login { get; }

        string Password { get; }

        string[] Domains { get; }

        string UsergroupMaster { get; }

        string[] Usergroups { get; }

        bool IsContactsAllowed { get; }

        bool IsDocumentsAllowed { get; }

        Guid WebApiClientId { get; set; }

        /// <summary>
        /// LastOpenedAddress and LastOpenedProject are nullable, so readers must handle a missing
        /// value.
        /// </summary>
        AddressIdModel? LastOpenedAddress { get; set; }

        string? LastOpenedProject { get; set; }

        AppMenuType LastOpenedMenu { get; set; }

        DateTime LastCacheSyncUtc { get; set; }

        bool IsOfflineSyncOnWifiOnly { get; set; }

        DateTime LastCredentialsCheckUtc { get; set; }

        void Flush();

        /// <summary>
        /// The login response, chosen domain and usergroup are all passed together, so one call
        /// stores all of them.
        /// </summary>
        void SaveUserInformation(string login, string password, LoginResponseModel model, LoginResponseModel.DomainModel domain, UsergroupResponseModel usergroup);

        void SaveLicenseInformation(LicenseModel license);

        void UpdateDomain(string domain, UsergroupResponseModel usergroup);
    }
}
