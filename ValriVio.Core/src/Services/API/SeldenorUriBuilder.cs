/*
 * Builds web API request URLs as plain strings by concatenation. The two function builders share
 * the same base handling: a slash is appended to the web service URI only when it does not already
 * end with one. Arguments are appended verbatim, with no encoding, so each must already be a
 * complete key=value pair. The remaining members return fixed or interpolated addresses for login,
 * password reset, user group settings, license information and the version endpoint.
 */
using System;
using System.Text;
using MvvmCross;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public sealed class SeldenorUriBuilder : ISeldenorUriBuilder
    {
        public string UriForFunction(string function, string webserviceUri, string domain, params string[] args)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(webserviceUri);
            if (!webserviceUri.EndsWith("/", StringComparison.Ordinal))
            {
                builder.Append("/");
            }

            builder.Append("webapi/").Append(domain).Append("/");
            // Example: function "X", base "host", domain "d" and args ["a=1","b=2"] give
            // "host/webapi/d/?sFunction=X&a=1&b=2".
            builder.Append("?sFunction=").Append(function);

            if (args != null)
            {
                foreach (string arg in args)
                {
                    builder.Append("&").Append(arg);
                }
            }
            return builder.ToString();
        }

        public string UriForFunctionV2(string function, string webserviceUri, params string[] args)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(webserviceUri);
            if (!webserviceUri.EndsWith("/", StringComparison.Ordinal))
            {
                builder.Append("/");
            }

            builder.Append("webapi/v2/").Append(function);

            // An empty args array adds no '?'; function "f" with args ["a=1","b=2"] gives a result
            // ending in "webapi/v2/f?a=1&b=2".
            if (args != null && args.Length > 0)
            {
                builder.Append("?");

                bool firstParam = true;
                foreach (string arg in args)
                {
                    if (firstParam)
                    {
                        firstParam = false;
                    }
                    else
                    {
                        builder.Append("&");
                    }

                    builder.Append(arg);
                }
            }
            return builder.ToString();
        }

        public string UriForLogin => "https://login.vendor.example/authentication/login";

        public string UriForPasswordReset => "https://info.vendor.example/authentication/PWResetRequest";

        public string UriForUsergroup(string kundenNr, string username, string domain, string setting)
        {
            return $"https://info.vendor.example:443/Settings/Setting/Organization:{ kundenNr }&user:{ username }&domain:{ domain }&Setting:{ setting }";
        }

        public string UriForLicenseInfo(string kundenNr, Guid userGuid, bool licenseFilter)
        {
            if (kundenNr == null)
                throw new ArgumentNullException(nameof(kundenNr));
            // licenseFilter becomes 1 or 0 in the LicRequestFilter parameter, and userGuid is
            // written in Guid's default string form.
            return $"https://info.vendor-alt.example/workspace/{ kundenNr }/{ userGuid }" + "/Licenseinfos?LicRequestFilter=" + (licenseFilter ? 1 : 0);
        }

        public string UriForValriVioVersion(string webserviceUrl)
        {
            // Unlike the function builders, no slash check is made here, so a base ending in '/'
            // yields a double slash before webapi.
            return $"{ webserviceUrl }/webapi/version";
        }
    }
}
