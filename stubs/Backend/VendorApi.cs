// Part of the stand-in for the vendor's servers: login, password reset, usergroup settings, licence info and the
// backend's version route.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed class VendorApi
    {
        private readonly DataStore _store;

        public VendorApi(DataStore store)
        {
            _store = store;
        }

        /// <summary>
        /// POST /authentication/login {"username","password"}. A wrong login or password is refused with
        /// HTTP 200 and isSuccess false, whose "result" the app shows. On success "result" is null and
        /// dblibWebSrvcURI is this server's own address.
        /// </summary>
        public async Task LoginAsync(HttpContext context)
        {
            var body = await Reply.ReadJsonObjectAsync(context.Request);
            if (body == null)
            {
                await Reply.JsonAsync(context, new JObject { ["isSuccess"] = false, ["result"] = "Invalid request.", ["data"] = null }, 400);
                return;
            }
            var user = _store.CheckCredentials(Reply.Value(body, "username"), Reply.Value(body, "password"));
            if (user == null)
            {
                await Reply.JsonAsync(context, new JObject { ["isSuccess"] = false, ["result"] = "Wrong user name or password.", ["data"] = null });
                return;
            }
            await Reply.JsonAsync(context, new JObject
            {
                ["isSuccess"] = true,
                ["result"] = null,
                ["data"] = new JObject
                {
                    ["adrNr"] = user.AdrNr,
                    ["guid"] = new JArray(user.Guid.ToString()),
                    ["dblibWebSrvcURI"] = OwnAddress(context),
                    ["username"] = user.Username,
                    ["name"] = user.Name,
                    ["prename"] = user.Prename,
                    ["seldenorUserUsername"] = user.SeldenorUserUsername,
                    ["seldenorUserPassword"] = user.SeldenorUserPassword,
                    ["domains"] = new JArray(user.Domains.Select(d => new JObject { ["name"] = d })),
                },
            });
        }

        /// <summary>
        /// POST /authentication/PWResetRequest {"userName_or_email","send2sms"}. Known accounts get a reset
        /// message, written to password-resets.log in the working folder.
        /// </summary>
        public async Task PasswordResetAsync(HttpContext context)
        {
            var body = await Reply.ReadJsonObjectAsync(context.Request);
            if (body == null)
            {
                await Reply.JsonAsync(context, new JObject { ["isSuccess"] = false, ["result"] = "Invalid request." }, 400);
                return;
            }
            var user = _store.FindUser(Reply.Value(body, "userName_or_email"));
            var bySms = string.Equals(Reply.Value(body, "send2sms"), "true", StringComparison.OrdinalIgnoreCase);
            string result;
            if (user == null)
            {
                await Reply.JsonAsync(context, new JObject { ["isSuccess"] = false, ["result"] = "No account was found for this user name or e-mail address." });
                return;
            }
            if (bySms)
            {
                if (string.IsNullOrEmpty(user.Mobile))
                {
                    await Reply.JsonAsync(context, new JObject { ["isSuccess"] = false, ["result"] = "No mobile number is stored for this account." });
                    return;
                }
                result = $"A text message with a reset code has been sent to {Mask(user.Mobile)}.";
            }
            else
            {
                result = $"An e-mail with a link to reset the password has been sent to {Mask(user.Email)}.";
            }
            lock (_store)
                File.AppendAllText(Path.Combine(_store.Root, "password-resets.log"),
                    $"{DateTime.Now:yyyy-MM-dd'T'HH:mm:ss}\t{user.Username}\t{(bySms ? "sms" : "email")}\t{(bySms ? user.Mobile : user.Email)}{Environment.NewLine}");
            await Reply.JsonAsync(context, new JObject { ["isSuccess"] = true, ["result"] = result });
        }

        /// <summary>
        /// GET /Settings/Setting/Organization:{adrNr}&amp;user:{login}&amp;domain:{domain}&amp;Setting:{name}, all in
        /// the path. The app reads "data" without checking it, so a refusal still carries an empty one.
        /// </summary>
        public Task Usergroup(HttpContext context)
        {
            var spec = context.Request.Path.Value ?? "";
            spec = spec.Substring(spec.IndexOf("/Setting/", StringComparison.OrdinalIgnoreCase) + "/Setting/".Length);
            var parts = spec.Split('&')
                .Select(p => p.Split(':', 2))
                .Where(p => p.Length == 2)
                .GroupBy(p => p[0].Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First()[1], StringComparer.OrdinalIgnoreCase);
            parts.TryGetValue("Organization", out var organization);
            parts.TryGetValue("user", out var login);
            parts.TryGetValue("domain", out var domain);
            parts.TryGetValue("Setting", out var setting);

            JObject Refuse(string text) => new JObject
            {
                ["isSuccess"] = false,
                ["errorMessage"] = text,
                ["data"] = new JObject { ["valueText"] = null, ["valueArray"] = new JArray() },
            };

            var user = _store.FindUser(login);
            if (user == null || organization != user.AdrNr.ToString())
                return Reply.JsonAsync(context, Refuse("Unknown organization or user."));
            if (_store.GetDomain(user, domain) == null)
                return Reply.JsonAsync(context, Refuse($"User {user.Username} has no access to domain {domain}."));
            if (!string.Equals(setting, "USER_ROLES", StringComparison.OrdinalIgnoreCase))
                return Reply.JsonAsync(context, Refuse($"Unknown setting {setting}."));
            var groups = user.Usergroups.TryGetValue(domain, out var found) ? found : new UsergroupRecord { ValueText = "" };
            return Reply.JsonAsync(context, new JObject
            {
                ["isSuccess"] = true,
                ["errorMessage"] = null,
                ["data"] = new JObject { ["valueText"] = groups.ValueText, ["valueArray"] = new JArray(groups.ValueArray) },
            });
        }

        /// <summary>
        /// GET /workspace/{adrNr}/{guid}/Licenseinfos. No user of this stand-in holds an app licence: the
        /// reply is well formed but its list never carries a V_AQ_APP or V_AQ_APP_DOC entry, so the app's
        /// licence check always ends in "no licence". An unknown customer/user pair is not found.
        /// </summary>
        public Task License(HttpContext context)
        {
            var adrNr = context.Request.RouteValues["adrNr"] as string;
            var guid = context.Request.RouteValues["guid"] as string;
            var known = Guid.TryParse(guid, out var userGuid)
                && _store.Users.Any(u => u.AdrNr.ToString() == adrNr && u.Guid == userGuid);
            if (!known)
                return Reply.JsonAsync(context, new JObject { ["data"] = null, ["errorMessage"] = "Unknown customer or user." }, 404);
            return Reply.JsonAsync(context, new JObject
            {
                ["data"] = new JObject { ["ignoreAppLicenses"] = false, ["appIDs"] = new JArray() },
            });
        }

        /// <summary>GET /webapi/version.</summary>
        public Task Version(HttpContext context) =>
            Reply.JsonAsync(context, new JObject { ["Build"] = _store.Server.Build, ["Version"] = _store.Server.Version });

        /// <summary>
        /// This server's own base address, from the local end of the connection (requests for the vendor's
        /// host names arrive here with those names in the Host header), without a trailing slash.
        /// </summary>
        private static string OwnAddress(HttpContext context)
        {
            var address = context.Connection.LocalIpAddress;
            if (address == null)
                return $"{context.Request.Scheme}://{context.Request.Host}";
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            var host = address.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{address}]" : address.ToString();
            return $"{context.Request.Scheme}://{host}:{context.Connection.LocalPort}";
        }

        private static string Mask(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var at = text.IndexOf('@');
            if (at > 0)
                return text.Substring(0, 1) + "***" + text.Substring(at);
            return text.Length > 4 ? new string('*', text.Length - 2) + text.Substring(text.Length - 2) : text;
        }
    }
}
