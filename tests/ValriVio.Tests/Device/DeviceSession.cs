using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValriVio.Tests.Device
{
    /// <summary>The backend stand-in on a free port and the device stand-in with a fresh data folder, as child
    /// processes: lines go to the device, screens come back.</summary>
    public sealed class DeviceSession : IDisposable
    {
        static readonly string Root = FindRoot();
        static readonly string Config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        readonly StringBuilder _transcript = new StringBuilder(), _backendLog = new StringBuilder();
        readonly string _root;
        Process _backend, _device;

        public DeviceSession()
        {
            _root = Directory.CreateTempSubdirectory("valrivio-session-").FullName;
            DataFolder = Directory.CreateDirectory(Path.Combine(_root, "device")).FullName;
            BackendFolder = Path.Combine(_root, "backend");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            StartBackend();
        }

        /// <summary>Stops the backend and starts it again on the same port over the same working folder, which it
        /// reads anew (e.g. an edited server.json); like any restart it forgets its RestAPI sessions.</summary>
        public void RestartBackend()
        {
            _backend.Kill(true);
            _backend.WaitForExit();
            _backend.Dispose();
            StartBackend();
        }

        void StartBackend()
        {
            _backend = Run(Built("Backend"), "--urls " + BackendUrl + " --data \"" + BackendFolder + "\"", null, line => { lock (_backendLog) _backendLog.AppendLine(line); });
            for (var end = DateTime.UtcNow.AddSeconds(30); ; System.Threading.Thread.Sleep(100))
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) when (DateTime.UtcNow < end && !_backend.HasExited) { }
            }
        }

        public int Port { get; }
        public string BackendUrl => "http://127.0.0.1:" + Port;
        /// <summary>The device's data folder (its HOME); the backend's working folder.</summary>
        public string DataFolder { get; }
        public string BackendFolder { get; }
        /// <summary>The backend's output so far (across restarts): a line for each request it answered, e.g.
        /// "18:41:50 POST /authentication/login -> 200" or "… GET /RestAPI /GetSessionID -> 200".</summary>
        public string BackendLog { get { lock (_backendLog) return _backendLog.ToString(); } }
        /// <summary>The screen printed last.</summary>
        public string Screen { get; private set; }

        /// <summary>Before Start: the stored preferences as a licensed sign-in leaves them (SettingsAdapter.SaveUserInformation,
        /// SaveLicenseInformation, checked just now), with the backend seed's values, where the Essentials stand-in reads them.</summary>
        public DeviceSession SignedInAs(string login, string domain)
        {
            var seed = Path.Combine(Path.GetDirectoryName(Built("Backend")), "seed", "users.json");
            var user = JsonNode.Parse(File.ReadAllText(seed))["users"].AsArray().First(u => (string)u["username"] == login);
            var groups = user["usergroups"][domain];
            var prefs = new Dictionary<string, object>
            {
                ["ValriVio.v1.Login"] = login,
                ["ValriVio.v1.Password"] = (string)user["password"],
                ["ValriVio.v1.UserFullName"] = user["prename"] + " " + user["name"],
                ["ValriVio.v1.UserId"] = login,
                ["ValriVio.v1.SeldenorDataUsername"] = login,
                ["ValriVio.v1.SeldenorDomain"] = domain,
                ["ValriVio.v1.SeldenorWebserviceURL"] = BackendUrl,
                ["ValriVio.v1.SeldenorAdrNr"] = user["adrNr"].ToString(),
                ["ValriVio.v1.UsergroupMaster"] = (string)groups["valueText"],
                ["ValriVio.v1.Usergroups"] = groups["valueArray"].ToJsonString(),
                ["ValriVio.v1.Domains"] = user["domains"].ToJsonString(),
                ["v1.LastCredentialsCheckUtc"] = DateTime.UtcNow.Ticks,
                ["ValriVio.v1.IsContactsAllowedKey"] = true,
                ["ValriVio.v1.IsDocumentsAllowedKey"] = true,
            };
            var folder = Directory.CreateDirectory(Path.Combine(DataFolder, ".local", "share", "shared_prefs")).FullName;
            File.WriteAllText(Path.Combine(folder, "default.json"), JsonSerializer.Serialize(prefs));
            return this;
        }

        /// <summary>Starts the app on the device (options of the device stand-in, e.g. "--width-dp 800") and returns its first screen.</summary>
        public string Start(string options = "")
        {
            var hosts = string.Join(";", new[] { "login.vendor.example", "info.vendor.example", "info.vendor-alt.example" }.Select(h => h + "=" + BackendUrl));
            _device = Run(Built("AndroidHost"), "--data \"" + DataFolder + "\" " + options, hosts, line => _lines.Add(line));
            return ReadThroughScreen();
        }

        /// <summary>Sends one line and returns what it printed, ending with the screen after it.</summary>
        public string Send(string line)
        {
            _device.StandardInput.WriteLine(line);
            _device.StandardInput.Flush();
            while (Next() != "> " + line) { }
            return ReadThroughScreen();
        }

        /// <summary>Waits until the screen shows the text; fails with the transcript otherwise.</summary>
        public string Wait(string text, int seconds = 20)
        {
            var output = Send("wait " + text + " " + seconds);
            if (output.Contains("!timeout"))
                throw new Exception("The screen never showed \"" + text + "\":\n" + _transcript);
            return output;
        }

        string ReadThroughScreen()
        {
            var block = new StringBuilder();
            string line;
            do
                block.AppendLine(line = Next());
            while (line != "--- end ---");
            var text = block.ToString();
            Screen = text.Substring(text.LastIndexOf("--- screen ---", StringComparison.Ordinal));
            return text;
        }

        string Next()
        {
            if (!_lines.TryTake(out var line, TimeSpan.FromSeconds(90)))
                throw new Exception("No more output:\n" + _transcript);
            return line;
        }

        Process Run(string dll, string args, string hosts, Action<string> onLine)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
            {
                RedirectStandardInput = onLine != null, RedirectStandardOutput = true,
                RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8,
            };
            if (hosts != null)
                info.Environment["ANDROID_HOSTS"] = hosts;
            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (_transcript) _transcript.AppendLine(e.Data);
                onLine?.Invoke(e.Data);
            };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_transcript) _transcript.AppendLine("stderr: " + e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        static string Built(string name)
        {
            var path = Path.Combine(Root, "stubs", name, "bin", Config, "net10.0", name + ".dll");
            return File.Exists(path) ? path : throw new FileNotFoundException(path);
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "ValriVio.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            try { _device?.StandardInput.WriteLine("quit"); _device?.WaitForExit(5000); }
            catch (Exception e) when (e is IOException || e is InvalidOperationException) { }
            foreach (var process in new[] { _device, _backend })
            {
                try { if (process != null && !process.HasExited) { process.Kill(true); process.WaitForExit(5000); } }
                catch (InvalidOperationException) { }
                process?.Dispose();
            }
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }
}
