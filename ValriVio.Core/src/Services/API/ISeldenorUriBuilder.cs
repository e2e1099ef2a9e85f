/*
 * Builds backend URI strings. Login and password reset URIs are fixed, while the others are
 * composed from customer number, user, domain, license filter, web service URL or function
 * arguments.
 */
using MvvmCross;
using System;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public interface ISeldenorUriBuilder
    {
        string UriForLogin { get; }

        string UriForPasswordReset { get; }

        string UriForUsergroup(string kundenNr, string username, string domain, string setting);

        string UriForLicenseInfo(string kundenNr, Guid userGuid, bool licenseFilter);

        string UriForValriVioVersion(string webserviceUrl);

        string UriForFunction(string function, string webserviceUri, string domain, params string[] args);
    }
}
