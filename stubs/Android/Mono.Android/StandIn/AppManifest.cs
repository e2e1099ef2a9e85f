// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The parts of the app's AndroidManifest.xml the device reads: package name, version and the content
// providers (with their meta-data, e.g. a FileProvider's paths resource).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.StandIn
{
    public sealed class AppManifest
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        AppManifest()
        {
        }

        /// <summary>The file it was read from, or null when no manifest was found.</summary>
        public string Path { get; private set; }
        public string PackageName { get; private set; }
        public string VersionName { get; private set; }
        public long VersionCode { get; private set; }
        public IReadOnlyList<ManifestProvider> Providers { get; private set; } = Array.Empty<ManifestProvider>();

        /// <summary>Reads the manifest at path; a missing file gives an empty manifest.</summary>
        public static AppManifest Load(string path)
        {
            var manifest = new AppManifest();
            if (path == null || !File.Exists(path))
            {
                return manifest;
            }

            var root = XDocument.Load(path).Root;
            manifest.Path = path;
            manifest.PackageName = (string)root.Attribute("package");
            manifest.VersionName = (string)root.Attribute(AndroidNs + "versionName");
            long.TryParse((string)root.Attribute(AndroidNs + "versionCode"), out var code);
            manifest.VersionCode = code;

            var application = root.Element("application");
            if (application != null)
            {
                manifest.Providers = application.Elements("provider")
                    .Select(p => new ManifestProvider(
                        Expand((string)p.Attribute(AndroidNs + "name"), manifest.PackageName),
                        ((string)p.Attribute(AndroidNs + "authorities") ?? string.Empty)
                            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                            .Select(a => a.Replace("${applicationId}", manifest.PackageName))
                            .ToList(),
                        p.Elements("meta-data").ToDictionary(
                            m => (string)m.Attribute(AndroidNs + "name"),
                            m => (string)m.Attribute(AndroidNs + "resource") ?? (string)m.Attribute(AndroidNs + "value"))))
                    .ToList();
            }

            return manifest;
        }

        static string Expand(string name, string package)
        {
            if (name != null && name.StartsWith(".", StringComparison.Ordinal) && package != null)
            {
                return package + name;
            }

            return name;
        }

        /// <summary>Where the device looks for the app's manifest: beside the program, or in Properties/ there.</summary>
        internal static string FindDefaultPath()
        {
            var baseDir = AppContext.BaseDirectory;
            foreach (var candidate in new[] { "AndroidManifest.xml", System.IO.Path.Combine("Properties", "AndroidManifest.xml") })
            {
                var path = System.IO.Path.Combine(baseDir, candidate);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }
    }

    public sealed class ManifestProvider
    {
        internal ManifestProvider(string name, IReadOnlyList<string> authorities, IReadOnlyDictionary<string, string> metaData)
        {
            Name = name;
            Authorities = authorities;
            MetaData = metaData;
        }

        /// <summary>The provider's class name as written (a Java name, e.g. androidx.core.content.FileProvider).</summary>
        public string Name { get; }
        public IReadOnlyList<string> Authorities { get; }
        /// <summary>meta-data name to its android:resource (e.g. "@xml/filepaths") or android:value.</summary>
        public IReadOnlyDictionary<string, string> MetaData { get; }
    }
}
