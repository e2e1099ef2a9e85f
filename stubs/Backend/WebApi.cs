// Part of the stand-in for the customer's backend: "WebAPI v2" at /webapi/v2/default (the client-id handshake,
// the project list as DataSet XML, and the document functions DOCS_*, the upload coming as a POST).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using XmlException = System.Xml.XmlException;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed class WebApi
    {
        private sealed class Client
        {
            public string User;
            public string Domain;
            public string Os;
            public string AppVersion;
            public DateTime LastUse;
        }

        private readonly DataStore _store;
        private readonly ConcurrentDictionary<Guid, Client> _clients = new ConcurrentDictionary<Guid, Client>();

        public WebApi(DataStore store)
        {
            _store = store;
        }

        /// <summary>
        /// GET with Username, Password, Domain, Environment, Action=WebAPICALL, sClientID…: the handshake when
        /// there is no sFunctionName (it carries OS and sAppVersion), else the function sFunctionName with its
        /// sInputData. The answer is always HTTP 200; the app reads failures from the JSON.
        /// </summary>
        public Task Get(HttpContext context)
        {
            var query = context.Request.Query;
            var function = (string)query["sFunctionName"];
            if (string.IsNullOrEmpty(function))
                return Reply.JsonAsync(context, Handshake(query));
            return Reply.JsonAsync(context, Call(query, function, query["sInputData"], query["sClientID"]));
        }

        /// <summary>
        /// POST with the same query (without sFunctionName) and a body {"sAppName","sClientID","Language",
        /// "sPostGUID","bIgnoreShakeHands","bCompressed","sFunctionName","sInputData","byInputData",
        /// "iWaitMinutes","bKeepProcessAlive"}; the app posts DOCS_FILE_UPLOAD this way.
        /// </summary>
        public async Task PostAsync(HttpContext context)
        {
            var query = context.Request.Query;
            var body = await Reply.ReadJsonObjectAsync(context.Request);
            if (body == null)
            {
                await Reply.JsonAsync(context, Failure("The request body is not valid JSON."));
                return;
            }
            if (string.Equals(Reply.Value(body, "bCompressed"), "true", StringComparison.OrdinalIgnoreCase))
            {
                await Reply.JsonAsync(context, Failure("Compressed input data is not supported."));
                return;
            }
            var function = Reply.Value(body, "sFunctionName") ?? query["sFunctionName"];
            var clientId = Reply.Value(body, "sClientID") ?? query["sClientID"];
            await Reply.JsonAsync(context, Call(query, function, Reply.Value(body, "sInputData"), clientId));
        }

        /// <summary>
        /// Checks the credentials and domain and registers the client id for them. ReturnCode 0 with
        /// isSuccess true accepts it; anything else makes the app keep no id.
        /// </summary>
        private JObject Handshake(IQueryCollection query)
        {
            JObject Refuse(int code, string text) => new JObject
            {
                ["ReturnCode"] = code, ["Message"] = text, ["Result"] = text, ["isSuccess"] = false,
                ["ServerVersion"] = null, ["SeldenorMobileDataVersion"] = 0,
            };

            if (!string.Equals(query["Action"], "WebAPICALL", StringComparison.OrdinalIgnoreCase))
                return Refuse(1, $"Unknown action '{query["Action"]}'.");
            var (user, domain, refusal) = Authenticate(query);
            if (refusal != null)
                return Refuse(2, refusal);
            if (!Guid.TryParse(query["sClientID"], out var clientId) || clientId == Guid.Empty)
                return Refuse(3, "Invalid client ID.");
            _clients[clientId] = new Client
            {
                User = user.Username, Domain = domain.Name, Os = query["OS"], AppVersion = query["sAppVersion"], LastUse = DateTime.UtcNow,
            };
            return new JObject
            {
                ["ReturnCode"] = 0, ["Message"] = null, ["Result"] = "OK", ["isSuccess"] = true,
                ["ServerVersion"] = _store.Server.Version, ["SeldenorMobileDataVersion"] = 1,
            };
        }

        /// <summary>
        /// Runs one function for an authenticated caller. A client id the handshake has not registered is
        /// registered on first use (the app keeps its id across restarts of this server); an empty or
        /// malformed one is refused.
        /// </summary>
        private JObject Call(IQueryCollection query, string function, string input, string clientIdText)
        {
            if (!string.Equals(query["Action"], "WebAPICALL", StringComparison.OrdinalIgnoreCase))
                return Failure($"Unknown action '{query["Action"]}'.");
            var (user, domain, refusal) = Authenticate(query);
            if (refusal != null)
                return Failure(refusal);
            if (!Guid.TryParse(clientIdText, out var clientId) || clientId == Guid.Empty)
                return Failure("Invalid client ID.");
            var client = _clients.GetOrAdd(clientId, _ => new Client());
            lock (client)
            {
                client.User = user.Username;
                client.Domain = domain.Name;
                client.LastUse = DateTime.UtcNow;
            }

            try
            {
                switch ((function ?? "").ToUpperInvariant())
                {
                    case "PROJEKT_WITH_DOCPATH_EX":
                        return Success("OK", ProjectsXml(domain));
                    case "DOCS_GET_FILELIST":
                    {
                        var args = Input(input);
                        var node = domain.Documents.List((string)args["path"], (string)args["pattern"], IsTrue(args["subdirs"]),
                            args["withattributes"] == null || IsTrue(args["withattributes"]), IsTrue(args["withhash"]));
                        return Success("OK", node.ToString(Formatting.None));
                    }
                    case "DOCS_FILE_DOWNLOAD":
                    {
                        var args = Input(input);
                        return Success("OK", domain.Documents.Download((string)args["path"], IsTrue(args["withhash"])).ToString(Formatting.None));
                    }
                    case "DOCS_FILE_UPLOAD":
                    {
                        var args = Input(input);
                        domain.Documents.Upload((string)args["path"], (string)args["data"]);
                        return Success("File saved.", null);
                    }
                    case "DOCS_FILE_DELETE":
                        domain.Documents.Delete((string)Input(input)["path"]);
                        return Success("File deleted.", null);
                    case "DOCS_FILE_RENAME":
                    {
                        var args = Input(input);
                        domain.Documents.RenameFile((string)args["fromfile"], (string)args["tofile"]);
                        return Success("File renamed.", null);
                    }
                    case "DOCS_DIRECTORY_RENAME":
                    {
                        var args = Input(input);
                        domain.Documents.RenameDirectory((string)args["frompath"], (string)args["topath"]);
                        return Success("Directory renamed.", null);
                    }
                    default:
                        return Failure($"Unknown function '{function}'.");
                }
            }
            catch (DocumentException e)
            {
                return Failure(e.Message);
            }
            catch (IOException e)
            {
                return Failure(e.Message);
            }
        }

        /// <summary>
        /// The domain's project list: the DataSet (its root element with the inline schema first) of
        /// projects.xml, without what stands before the root; empty when the domain has none.
        /// </summary>
        private static string ProjectsXml(DomainData domain)
        {
            if (!File.Exists(domain.ProjectsXmlPath))
                return "";
            try
            {
                return XDocument.Load(domain.ProjectsXmlPath).Root.ToString(SaveOptions.DisableFormatting);
            }
            catch (XmlException e)
            {
                throw new DocumentException("projects.xml is not valid XML: " + e.Message);
            }
        }

        private (UserRecord User, DomainData Domain, string Refusal) Authenticate(IQueryCollection query)
        {
            var user = _store.CheckCredentials(query["Username"], query["Password"]);
            if (user == null)
                return (null, null, "Wrong user name or password.");
            var domain = _store.GetDomain(user, query["Domain"]);
            if (domain == null)
                return (null, null, $"User {user.Username} has no access to domain '{query["Domain"]}'.");
            if (!string.Equals(query["Environment"], domain.Record.Environment ?? "Work", StringComparison.OrdinalIgnoreCase))
                return (null, null, $"Unknown environment '{query["Environment"]}'.");
            return (user, domain, null);
        }

        /// <summary>sInputData: a JSON object (the app writes paths in it with doubled backslashes).</summary>
        private static JObject Input(string input)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(input ?? "")) { DateParseHandling = DateParseHandling.None })
                {
                    if (JToken.ReadFrom(reader) is JObject result)
                        return result;
                }
            }
            catch (JsonException)
            {
            }
            throw new DocumentException("The input data is not a valid JSON object.");
        }

        private static bool IsTrue(JToken token) =>
            token != null && (token.Type == JTokenType.Boolean ? (bool)token : string.Equals(token.ToString(), "true", StringComparison.OrdinalIgnoreCase));

        private static JObject Success(string result, string data) =>
            new JObject { ["isSuccess"] = true, ["Result"] = result, ["strData"] = data, ["strByteData"] = null };

        private static JObject Failure(string result) =>
            new JObject { ["isSuccess"] = false, ["Result"] = result, ["strData"] = null, ["strByteData"] = null };
    }
}
