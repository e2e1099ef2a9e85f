// Part of the stand-in for the vendor's servers and the customer's backend: the working copy of the seed
// data (server settings, users, domains, each domain's tables, project list and document tree).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed class ServerInfo
    {
        public string Version { get; set; }
        public string Build { get; set; }
        public string BuildDate { get; set; }
        public int SessionMinutes { get; set; } = 20;
    }

    public sealed class UsergroupRecord
    {
        public string ValueText { get; set; }
        public List<string> ValueArray { get; set; } = new List<string>();
    }

    public sealed class UserRecord
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public int AdrNr { get; set; }
        public Guid Guid { get; set; }
        public string Prename { get; set; }
        public string Name { get; set; }
        public string SeldenorUserUsername { get; set; }
        public string SeldenorUserPassword { get; set; }
        public List<string> Domains { get; set; } = new List<string>();
        public Dictionary<string, UsergroupRecord> Usergroups { get; set; } = new Dictionary<string, UsergroupRecord>(StringComparer.OrdinalIgnoreCase);
    }

    public sealed class DomainRecord
    {
        public string Name { get; set; }
        public string Environment { get; set; }
        public string Folder { get; set; }
        public string Description { get; set; }
    }

    /// <summary>One table of a domain: its field descriptions, its dialog layout and its rows.</summary>
    public sealed class Table
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string DbDoc { get; set; }
        public List<JObject> Fields { get; set; }
        public JObject Layout { get; set; }
        public List<JObject> Rows { get; set; }

        public JObject Field(string name) =>
            Fields.FirstOrDefault(f => string.Equals((string)f["name"], name, StringComparison.OrdinalIgnoreCase));

        public string FieldType(string name) => (string)Field(name)?["type"] ?? "C";
    }

    /// <summary>A domain's folder in the working copy.</summary>
    public sealed class DomainData
    {
        private readonly Dictionary<string, (DateTime Stamp, Table Table)> _tables = new Dictionary<string, (DateTime, Table)>(StringComparer.OrdinalIgnoreCase);

        public DomainData(DomainRecord record, string folder)
        {
            Record = record;
            Folder = folder;
            Documents = new DocumentTree(Path.Combine(folder, "documents"));
        }

        public DomainRecord Record { get; }
        public string Name => Record.Name;
        public string Folder { get; }
        public DocumentTree Documents { get; }
        public string ProjectsXmlPath => Path.Combine(Folder, "projects.xml");

        /// <summary>The table stored as tables/&lt;file&gt;.json, read again whenever the file changes; null if there is none.</summary>
        public Table GetTable(string file)
        {
            var path = Path.Combine(Folder, "tables", file + ".json");
            lock (_tables)
            {
                if (!File.Exists(path))
                    return null;
                var stamp = File.GetLastWriteTimeUtc(path);
                if (_tables.TryGetValue(file, out var cached) && cached.Stamp == stamp)
                    return cached.Table;
                var json = DataStore.ReadJson(path);
                var table = new Table
                {
                    Name = (string)json["table"] ?? file,
                    Title = (string)json["title"],
                    DbDoc = (string)json["dbdoc"],
                    Fields = (json["fields"] as JArray ?? new JArray()).OfType<JObject>().ToList(),
                    Layout = json["layout"] as JObject,
                    Rows = (json["rows"] as JArray ?? new JArray()).OfType<JObject>().ToList(),
                };
                _tables[file] = (stamp, table);
                return table;
            }
        }
    }

    public sealed class DataStore
    {
        /// <summary>Marks a folder as a working copy made by this program, so a later start may use it again.</summary>
        private const string MarkerName = ".backend-working-copy";

        private readonly Dictionary<string, DomainData> _domains = new Dictionary<string, DomainData>(StringComparer.OrdinalIgnoreCase);

        private DataStore(string root)
        {
            Root = root;
            Server = ReadJson(Path.Combine(root, "server.json")).ToObject<ServerInfo>();
            Users = (ReadJson(Path.Combine(root, "users.json"))["users"] ?? new JArray()).ToObject<List<UserRecord>>();
            foreach (var record in (ReadJson(Path.Combine(root, "domains.json"))["domains"] ?? new JArray()).ToObject<List<DomainRecord>>())
            {
                var folder = Path.GetFullPath(Path.Combine(root, record.Folder ?? Path.Combine("domains", record.Name)));
                if (!folder.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    throw new InvalidOperationException($"The folder of domain {record.Name} lies outside {root}.");
                _domains[record.Name] = new DomainData(record, folder);
            }
        }

        public string Root { get; }
        public ServerInfo Server { get; }
        public IReadOnlyList<UserRecord> Users { get; }

        /// <summary>
        /// Copies the seed folder to the working folder and opens the copy. Without a working folder a fresh
        /// one is made in the temp folder. A folder that already holds a working copy of an earlier run is
        /// used as it is; any other folder must be empty or absent.
        /// </summary>
        public static DataStore Open(string seedFolder, string dataFolder)
        {
            seedFolder = Path.GetFullPath(seedFolder);
            if (!File.Exists(Path.Combine(seedFolder, "users.json")))
                throw new InvalidOperationException($"No seed data in {seedFolder}.");
            dataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(Path.GetTempPath(), "valrivio-backend-" + Guid.NewGuid().ToString("N").Substring(0, 12)));
            var marker = Path.Combine(dataFolder, MarkerName);
            if (Directory.Exists(dataFolder) && Directory.EnumerateFileSystemEntries(dataFolder).Any())
            {
                if (!File.Exists(marker))
                    throw new InvalidOperationException($"{dataFolder} is neither empty nor a working copy of this backend; give an empty or new folder.");
            }
            else
            {
                CopyFolder(seedFolder, dataFolder);
                File.WriteAllText(marker, $"Working copy of {seedFolder}, made {DateTime.Now:O}{Environment.NewLine}");
            }
            return new DataStore(dataFolder.TrimEnd(Path.DirectorySeparatorChar));
        }

        /// <summary>Finds a user by user name or e-mail address, ignoring case.</summary>
        public UserRecord FindUser(string login)
        {
            if (string.IsNullOrWhiteSpace(login))
                return null;
            login = login.Trim();
            return Users.FirstOrDefault(u => string.Equals(u.Username, login, StringComparison.OrdinalIgnoreCase))
                ?? Users.FirstOrDefault(u => string.Equals(u.Email, login, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user whose login and password match, or null.</summary>
        public UserRecord CheckCredentials(string login, string password)
        {
            var user = FindUser(login);
            return user != null && password != null && string.Equals(user.Password, password, StringComparison.Ordinal) ? user : null;
        }

        /// <summary>The domain of that name if the user may work in it, else null.</summary>
        public DomainData GetDomain(UserRecord user, string domain)
        {
            if (user == null || string.IsNullOrEmpty(domain) || !user.Domains.Contains(domain, StringComparer.OrdinalIgnoreCase))
                return null;
            return _domains.TryGetValue(domain, out var data) ? data : null;
        }

        /// <summary>Reads a JSON object, keeping date-like strings as they are written.</summary>
        public static JObject ReadJson(string path)
        {
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader) as JObject ?? throw new InvalidDataException($"{path} does not hold a JSON object.");
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                var target = Path.Combine(to, Path.GetFileName(file));
                File.Copy(file, target);
                File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(file));
            }
            foreach (var folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
