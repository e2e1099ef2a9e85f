// Part of the stand-in for the customer's backend: the session-based "RestAPI" (GetSessionID and TaskAdd with
// the database tasks the app sends: GetRecords, GetRecordsAndFields, OnEvent/OnDialogLayout, GetDirectory).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed class RestApi
    {
        private sealed class Session
        {
            public UserRecord User;
            public DomainData Domain;
            public DateTime LastUse;
        }

        /// <summary>An error answered inside one task's RESPONSE.</summary>
        private sealed class TaskException : Exception
        {
            public TaskException(int family, string layer, int code, string text) : base(text)
            {
                Family = family;
                Layer = layer;
                Code = code;
            }

            public int Family { get; }
            public string Layer { get; }
            public int Code { get; }
        }

        private static readonly Regex ParameterSplit = new Regex("&(?=[A-Za-z_][A-Za-z0-9_]*=)", RegexOptions.Compiled);
        private readonly DataStore _store;
        private readonly TimeSpan _sessionLifetime;
        private readonly ConcurrentDictionary<Guid, Session> _sessions = new ConcurrentDictionary<Guid, Session>();

        public RestApi(DataStore store, TimeSpan sessionLifetime)
        {
            _store = store;
            _sessionLifetime = sessionLifetime;
        }

        /// <summary>
        /// GET /RestAPI: Action=/GetSessionID with Domain, Environment, Username, Password, Language; or a
        /// single database task given in the query string next to its SessionID.
        /// </summary>
        public Task GetAsync(HttpContext context)
        {
            var query = context.Request.Query;
            var action = ((string)query["Action"] ?? "").Trim().TrimStart('/');
            if (string.Equals(action, "GetSessionID", StringComparison.OrdinalIgnoreCase))
                return Reply.JsonAsync(context, CreateSession(query));
            if (!query.ContainsKey("SessionID"))
                return Reply.JsonAsync(context, Error(0, "Server(call)", 1, $"Unknown action '{action}'."));
            var session = FindSession(query["SessionID"]);
            if (session == null)
                return Reply.JsonAsync(context, SessionError());
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Where(p => !p.Key.Equals("SessionID", StringComparison.OrdinalIgnoreCase) && !p.Key.Equals("Action", StringComparison.OrdinalIgnoreCase)))
                parameters[pair.Key] = Unquote(pair.Value);
            return Reply.JsonAsync(context, RunTask(session, action, parameters));
        }

        /// <summary>
        /// POST /RestAPI?SessionID=&lt;g&gt;&amp;Action=/TaskAdd&amp;Tasks= with {"Task":[{"ID","REQUEST"}]}: runs each
        /// task and answers {"TASK":[{"ID","RESPONSE"}]} with the IDs echoed. An unknown or expired session is
        /// answered with error family 3, code 51, so the app fetches a new one.
        /// </summary>
        public async Task PostAsync(HttpContext context)
        {
            var query = context.Request.Query;
            var session = FindSession(query["SessionID"]);
            if (session == null)
            {
                await Reply.JsonAsync(context, SessionError());
                return;
            }
            var action = ((string)query["Action"] ?? "").Trim().TrimStart('/');
            if (!string.Equals(action, "TaskAdd", StringComparison.OrdinalIgnoreCase))
            {
                await Reply.JsonAsync(context, Error(0, "Server(call)", 1, $"Unknown action '{action}'."));
                return;
            }
            var body = await Reply.ReadJsonObjectAsync(context.Request);
            var tasks = body?.GetValue("Task", StringComparison.OrdinalIgnoreCase) as JArray;
            if (tasks == null)
            {
                await Reply.JsonAsync(context, Error(0, "Server(call)", 2, "The request holds no task list."));
                return;
            }
            var answers = new JArray();
            foreach (var task in tasks.OfType<JObject>())
            {
                var id = task.GetValue("ID", StringComparison.OrdinalIgnoreCase);
                var request = (string)task.GetValue("REQUEST", StringComparison.OrdinalIgnoreCase) ?? "";
                var (taskAction, parameters) = ParseRequest(request);
                answers.Add(new JObject { ["ID"] = id?.DeepClone(), ["RESPONSE"] = RunTask(session, taskAction, parameters) });
            }
            await Reply.JsonAsync(context, new JObject { ["TASK"] = answers });
        }

        private JObject CreateSession(IQueryCollection query)
        {
            var user = _store.CheckCredentials(query["Username"], query["Password"]);
            if (user == null)
                return Error(1, "Server(auth)", 10, "Wrong user name or password.");
            var domain = _store.GetDomain(user, query["Domain"]);
            if (domain == null)
                return Error(1, "Server(auth)", 11, $"User {user.Username} has no access to domain '{query["Domain"]}'.");
            if (!string.Equals(query["Environment"], domain.Record.Environment ?? "Work", StringComparison.OrdinalIgnoreCase))
                return Error(1, "Server(auth)", 12, $"Unknown environment '{query["Environment"]}'.");
            var id = Guid.NewGuid();
            _sessions[id] = new Session { User = user, Domain = domain, LastUse = DateTime.UtcNow };
            return new JObject
            {
                ["Session"] = new JObject
                {
                    ["SessionID"] = id.ToString(),
                    ["BuildVersion"] = _store.Server.Build,
                    ["BuildDate"] = _store.Server.BuildDate,
                    ["ServerPath"] = _store.Root,
                    ["SubDomainPath"] = domain.Name,
                    ["AbsoluteDomainPath"] = domain.Folder,
                },
            };
        }

        /// <summary>The live session of that id, its lifetime renewed; null for an unknown or expired one.</summary>
        private Session FindSession(string sessionId)
        {
            if (!Guid.TryParse(sessionId, out var id) || !_sessions.TryGetValue(id, out var session))
                return null;
            var now = DateTime.UtcNow;
            lock (session)
            {
                if (now - session.LastUse > _sessionLifetime)
                {
                    _sessions.TryRemove(id, out _);
                    return null;
                }
                session.LastUse = now;
            }
            return session;
        }

        private static JObject SessionError() => Error(3, "Server(session)", 51, "The session ID is unknown or has expired.");

        private static JObject Error(int family, string layer, int code, string text) =>
            new JObject { ["error"] = new JObject { ["family"] = family, ["layer"] = layer, ["code"] = code, ["text"] = text } };

        /// <summary>
        /// "&lt;Action&gt;&amp;k=v&amp;k=v…", not encoded. A "&amp;" splits only where a new "name=" follows, so a
        /// Where value may hold one. Values in single quotes are unquoted.
        /// </summary>
        private static (string Action, Dictionary<string, string> Parameters) ParseRequest(string request)
        {
            var parts = ParameterSplit.Split(request);
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var action = "";
            for (var i = 0; i < parts.Length; i++)
            {
                var equals = parts[i].IndexOf('=');
                if (i == 0 && equals < 0)
                {
                    action = parts[i].Trim();
                    continue;
                }
                if (equals > 0)
                    parameters[parts[i].Substring(0, equals).Trim()] = Unquote(parts[i].Substring(equals + 1));
            }
            return (action, parameters);
        }

        private static string Unquote(string value)
        {
            value = (value ?? "").Trim();
            return value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'' ? value.Substring(1, value.Length - 2) : value;
        }

        private JObject RunTask(Session session, string action, Dictionary<string, string> parameters)
        {
            try
            {
                switch (action.ToLowerInvariant())
                {
                    case "getrecords":
                        return GetRecords(session.Domain, parameters, withFields: false);
                    case "getrecordsandfields":
                        return GetRecords(session.Domain, parameters, withFields: true);
                    case "onevent":
                        return OnEvent(session.Domain, parameters);
                    case "getdirectory":
                        return GetDirectory(session.Domain, parameters);
                    default:
                        throw new TaskException(0, "Server(call)", 1, $"Unknown action '{action}'.");
                }
            }
            catch (TaskException e)
            {
                return Error(e.Family, e.Layer, e.Code, e.Message);
            }
            catch (DocumentException e)
            {
                return Error(2, "Server(file)", 4, e.Message);
            }
        }

        /// <summary>
        /// The table a Path names, by its file name ("..Aqdat/qadress.dbf", "'..aqdat/kfm/dom_pers.dbf'",
        /// ...), ignoring case; "[tblContacts]" is qadress.dbf.
        /// </summary>
        private static Table GetTable(DomainData domain, Dictionary<string, string> parameters)
        {
            parameters.TryGetValue("Path", out var path);
            path = (path ?? "").Trim();
            var file = string.Equals(path, "[tblContacts]", StringComparison.OrdinalIgnoreCase)
                ? "qadress.dbf"
                : path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1).ToLowerInvariant();
            var table = file.Length == 0 ? null : domain.GetTable(file);
            if (table == null)
                throw new TaskException(2, "Server(dbf)", 3, $"Table '{path}' not found.");
            return table;
        }

        /// <summary>
        /// GetRecords: the rows matching Where (equality on every key), with the columns in Fields (all
        /// plain columns without Fields) and always RECID. A picture column in Fields tells whether the
        /// row has a picture; Pictures=C adds "picture" and MEMO=C adds "memo", one entry per row.
        /// GetRecordsAndFields: every column plus "fields", the column descriptions.
        /// </summary>
        private static JObject GetRecords(DomainData domain, Dictionary<string, string> parameters, bool withFields)
        {
            var table = GetTable(domain, parameters);
            var rows = Filter(table, parameters).ToList();
            var columns = !withFields && parameters.TryGetValue("Fields", out var fields) && !string.IsNullOrWhiteSpace(fields)
                ? SplitList(fields)
                : table.Fields.Select(f => (string)f["name"]).Where(n => !IsBlobType(table.FieldType(n))).ToList();

            var data = new JArray();
            foreach (var row in rows)
            {
                var record = new JObject();
                foreach (var column in columns)
                {
                    var value = Column(row, column);
                    record[column.ToUpperInvariant()] = table.FieldType(column) == "P" ? HasValue(value) : value?.DeepClone() ?? JValue.CreateNull();
                }
                record["RECID"] = Column(row, "RECID")?.DeepClone();
                data.Add(record);
            }
            var result = new JObject { ["data"] = data };
            if (parameters.TryGetValue("Pictures", out var pictures) && !string.IsNullOrWhiteSpace(pictures))
                result["picture"] = BlobList(rows, SplitList(pictures));
            if (parameters.TryGetValue("MEMO", out var memos) && !string.IsNullOrWhiteSpace(memos))
                result["memo"] = BlobList(rows, SplitList(memos));
            if (withFields)
                result["fields"] = new JArray(table.Fields.Select(FieldInfo));
            return result;
        }

        private static JArray BlobList(List<JObject> rows, List<string> columns)
        {
            var list = new JArray();
            foreach (var row in rows)
            {
                var entry = new JObject();
                foreach (var column in columns)
                {
                    var value = Column(row, column);
                    entry[column.ToUpperInvariant()] = value == null || (value.Type == JTokenType.String && (string)value == "") ? JValue.CreateNull() : value.DeepClone();
                }
                entry["RECID"] = Column(row, "RECID")?.DeepClone();
                list.Add(entry);
            }
            return list;
        }

        /// <summary>
        /// OnEvent with Event=OnDialogLayout: the table's input dialog for record RecID. A table laid out in
        /// tabs answers {"title","type","tabs":[{"tabtitle","dialog"}]}, a single dialog {"title","type","dialog"};
        /// each dialog holds its fields (FieldInfo=true) and the record's values (FieldValues=true).
        /// </summary>
        private static JObject OnEvent(DomainData domain, Dictionary<string, string> parameters)
        {
            var table = GetTable(domain, parameters);
            parameters.TryGetValue("Event", out var eventName);
            if (!string.Equals(eventName, "OnDialogLayout", StringComparison.OrdinalIgnoreCase))
                throw new TaskException(0, "Server(event)", 5, $"Unknown event '{eventName}'.");
            if (table.Layout == null)
                throw new TaskException(0, "Server(event)", 6, $"Table '{table.Name}' has no dialog.");
            parameters.TryGetValue("RecID", out var recId);
            var row = table.Rows.FirstOrDefault(r => Same(Column(r, "RECID"), new JValue(recId ?? "")));
            var withFields = !parameters.TryGetValue("FieldInfo", out var fieldInfo) || IsTrue(fieldInfo);
            var withValues = !parameters.TryGetValue("FieldValues", out var fieldValues) || IsTrue(fieldValues);
            parameters.TryGetValue("Access", out var access);

            JObject Dialog(JToken names)
            {
                var columns = (names as JArray ?? new JArray()).Select(n => (string)n).ToList();
                var data = new JArray();
                if (withValues && row != null)
                {
                    var record = new JObject();
                    foreach (var column in columns)
                        record[column] = Column(row, column)?.DeepClone() ?? JValue.CreateNull();
                    record["RECID"] = Column(row, "RECID")?.DeepClone();
                    data.Add(record);
                }
                return new JObject
                {
                    ["table"] = table.Name,
                    ["access"] = access ?? "Share",
                    ["dbdoc"] = table.DbDoc,
                    ["fields"] = withFields ? new JArray(columns.Select(c => table.Field(c)).Where(f => f != null).Select(FieldInfo)) : new JArray(),
                    ["data"] = data,
                };
            }

            var result = new JObject { ["title"] = table.Layout["title"]?.DeepClone(), ["type"] = table.Layout["type"]?.DeepClone() };
            if (table.Layout["tabs"] is JArray tabs)
                result["tabs"] = new JArray(tabs.OfType<JObject>().Select(tab => new JObject { ["tabtitle"] = tab["tabtitle"]?.DeepClone(), ["dialog"] = Dialog(tab["fields"]) }));
            else
                result["dialog"] = Dialog(table.Layout["fields"]);
            return result;
        }

        /// <summary>
        /// GetDirectory with Path, Pattern and IncludeSubDirs: the files in the domain's document tree, with
        /// Path written as the request wrote the folder, Size and ChangeTime ("dd.MM.yyyy HH:mm:ss").
        /// </summary>
        private static JObject GetDirectory(DomainData domain, Dictionary<string, string> parameters)
        {
            parameters.TryGetValue("Path", out var path);
            parameters.TryGetValue("Pattern", out var pattern);
            var subDirs = parameters.TryGetValue("IncludeSubDirs", out var include) && IsTrue(include);
            var data = new JArray(domain.Documents.Files(path ?? "", pattern, subDirs).Select(f => new JObject
            {
                ["Path"] = f.Path,
                ["Size"] = f.Size,
                ["ChangeTime"] = f.Changed.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
            }));
            return new JObject { ["data"] = data };
        }

        /// <summary>The rows matching every key of the Where object.</summary>
        private static IEnumerable<JObject> Filter(Table table, Dictionary<string, string> parameters)
        {
            if (!parameters.TryGetValue("Where", out var whereText) || string.IsNullOrWhiteSpace(whereText))
                return table.Rows;
            JObject where;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(whereText)) { DateParseHandling = DateParseHandling.None })
                    where = JToken.ReadFrom(reader) as JObject;
            }
            catch (JsonException)
            {
                where = null;
            }
            if (where == null)
                throw new TaskException(2, "Server(dbf)", 7, $"Invalid Where '{whereText}'.");
            return table.Rows.Where(row => where.Properties().All(p => Same(Column(row, p.Name), p.Value)));
        }

        private static JToken Column(JObject row, string name) => row.GetValue(name.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>Equality as the dbf compares: numbers by value, text without trailing blanks, case kept.</summary>
        private static bool Same(JToken value, JToken wanted)
        {
            var a = Canonical(value);
            var b = Canonical(wanted);
            if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
                decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return x == y;
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        private static string Canonical(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return "";
            if (token.Type == JTokenType.Boolean)
                return (bool)token ? "true" : "false";
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            return token.ToString().TrimEnd();
        }

        private static JObject FieldInfo(JObject field) => new JObject
        {
            ["name"] = field["name"]?.DeepClone(),
            ["title"] = field["title"]?.DeepClone(),
            ["type"] = field["type"]?.DeepClone() ?? "C",
            ["size"] = field["size"]?.DeepClone() ?? 0,
            ["combo"] = field["combo"]?.DeepClone() ?? false,
            ["range"] = field["range"]?.DeepClone() ?? JValue.CreateNull(),
            ["required"] = field["required"]?.DeepClone() ?? false,
            ["readonly"] = field["readonly"]?.DeepClone() ?? false,
        };

        private static bool IsBlobType(string type) => type == "M" || type == "P";

        private static bool HasValue(JToken value) => value != null && value.Type != JTokenType.Null && !(value.Type == JTokenType.String && (string)value == "");

        private static bool IsTrue(string value) => string.Equals(value?.Trim(), "true", StringComparison.OrdinalIgnoreCase) || value?.Trim() == "1";

        private static List<string> SplitList(string list) =>
            list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }
}
