// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The resource table behind Resources. Ids are the constants of the loaded assemblies' Resource classes
// (nested String, Color, Style, ... classes); names and values come from the app's resource folder
// (Resources/values/*.xml, Resources/drawable/..., beside each assembly and the program). The framework's
// own ids (android.R, package "android") have a small built-in table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content.Res
{
    static class ResourceTable
    {
        internal const string FrameworkPackage = "android";

        internal sealed class Entry
        {
            public int Id;
            public string Package;
            public string Type;
            public string Name;
            public string Folder;

            public string Key => Type + "/" + Name;
        }

        internal sealed class Style
        {
            public string Name;
            public string OriginalName;
            public string Parent;
            public readonly Dictionary<string, string> Items = new Dictionary<string, string>(StringComparer.Ordinal);
        }

        static readonly object sLock = new object();
        static volatile bool sDirty = true;
        static Dictionary<int, Entry> sById;
        static Dictionary<string, Entry> sAppByKey;
        static Dictionary<string, Entry> sFrameworkByKey;
        static Dictionary<string, string> sValues;
        static Dictionary<string, List<string>> sArrays;
        static Dictionary<string, Style> sStyles;
        static List<string> sFolders;

        static Resources sAppResources;
        static Resources sSystemResources;

        internal static Resources AppResources => sAppResources ?? (sAppResources = new Resources(false));

        internal static Resources SystemResources => sSystemResources ?? (sSystemResources = new Resources(true));

        static ResourceTable()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => sDirty = true;
        }

        // Framework resources: id, type, name, value. Ids of public resources are the platform's.
        static readonly (int id, string type, string name, string value)[] Framework =
        {
            (Android.Resource.Attribute.ProgressBarStyleHorizontal, "attr", "progressBarStyleHorizontal", null),
            (Android.Resource.Attribute.SelectableItemBackground, "attr", "selectableItemBackground", null),
            (Android.Resource.Attribute.SelectableItemBackgroundBorderless, "attr", "selectableItemBackgroundBorderless", null),
            (Android.Resource.Attribute.TextColorPrimary, "attr", "textColorPrimary", null),
            (Android.Resource.Attribute.ColorPrimary, "attr", "colorPrimary", null),
            (Android.Resource.Attribute.ColorAccent, "attr", "colorAccent", null),
            (Android.Resource.Attribute.ColorBackground, "attr", "colorBackground", null),
            (Android.Resource.Attribute.ActionBarSize, "attr", "actionBarSize", null),
            (Android.Resource.Color.White, "color", "white", "#ffffffff"),
            (Android.Resource.Color.Black, "color", "black", "#ff000000"),
            (Android.Resource.Color.Transparent, "color", "transparent", "#00000000"),
            (0x0105ff00, "dimen", "status_bar_height", Device.StatusBarHeightDp + "dp"),
            (0x0105ff01, "dimen", "navigation_bar_height", "48dp"),
            (0x0105ff02, "dimen", "action_bar_size", "56dp"),
            (0x0108ff00, "drawable", "item_background", "#00000000"),
            (Android.Resource.Drawable.IcDialogAlert, "drawable", "ic_dialog_alert", "#00000000"),
            (Android.Resource.Drawable.IcMenuShare, "drawable", "ic_menu_share", "#00000000"),
            (Android.Resource.Id.Content, "id", "content", null),
            (Android.Resource.Id.Home, "id", "home", null),
            (Android.Resource.Id.Text1, "id", "text1", null),
            (Android.Resource.String.Cancel, "string", "cancel", "Cancel"),
            (Android.Resource.String.No, "string", "no", "No"),
            (Android.Resource.String.Ok, "string", "ok", "OK"),
            (Android.Resource.String.Yes, "string", "yes", "Yes"),
            (Android.Resource.Style.Theme, "style", "Theme", null),
        };

        // What a theme gives for an attribute it does not set itself.
        static readonly Dictionary<string, string> DefaultAttributeValues = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["selectableItemBackground"] = "@android:drawable/item_background",
            ["selectableItemBackgroundBorderless"] = "@android:drawable/item_background",
            ["colorPrimary"] = "#ff6200ee",
            ["colorPrimaryDark"] = "#ff3700b3",
            ["colorAccent"] = "#ff03dac5",
            ["textColorPrimary"] = "#de000000",
            ["colorBackground"] = "#fffafafa",
            ["actionBarSize"] = "56dp",
        };

        static readonly Dictionary<string, string> NestedClassTypes = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Animation"] = "anim",
            ["Animator"] = "animator",
            ["Array"] = "array",
            ["Attribute"] = "attr",
            ["Boolean"] = "bool",
            ["Color"] = "color",
            ["Dimension"] = "dimen",
            ["Drawable"] = "drawable",
            ["Font"] = "font",
            ["Id"] = "id",
            ["Integer"] = "integer",
            ["Interpolator"] = "interpolator",
            ["Layout"] = "layout",
            ["Menu"] = "menu",
            ["Mipmap"] = "mipmap",
            ["Plurals"] = "plurals",
            ["Raw"] = "raw",
            ["String"] = "string",
            ["Style"] = "style",
            ["Transition"] = "transition",
            ["Xml"] = "xml",
        };

        static readonly HashSet<Assembly> sScanned = new HashSet<Assembly>();

        /// <summary>
        /// Reads the Resource classes of assemblies loaded since the last call (each assembly once), and
        /// the values XML again when a new folder came with them.
        /// </summary>
        static void EnsureLoaded()
        {
            if (!sDirty)
            {
                return;
            }

            lock (sLock)
            {
                if (!sDirty)
                {
                    return;
                }

                if (sById == null)
                {
                    sById = new Dictionary<int, Entry>();
                    sAppByKey = new Dictionary<string, Entry>(StringComparer.Ordinal);
                    sFrameworkByKey = new Dictionary<string, Entry>(StringComparer.Ordinal);
                    sFolders = new List<string> { AppContext.BaseDirectory };
                    foreach (var item in Framework)
                    {
                        var entry = new Entry { Id = item.id, Package = FrameworkPackage, Type = item.type, Name = item.name };
                        sById[item.id] = entry;
                        sFrameworkByKey[entry.Key] = entry;
                    }
                }

                // Clear the flag first: an assembly loaded while scanning marks the table again.
                sDirty = false;
                bool newFolder = sValues == null;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!sScanned.Add(assembly) || assembly.IsDynamic || Device.IsFrameworkAssembly(assembly) || assembly == typeof(ResourceTable).Assembly)
                    {
                        continue;
                    }

                    string folder = null;
                    try
                    {
                        folder = string.IsNullOrEmpty(assembly.Location) ? null : Path.GetDirectoryName(assembly.Location);
                    }
                    catch (NotSupportedException)
                    {
                    }

                    if (folder != null && !sFolders.Contains(folder))
                    {
                        sFolders.Add(folder);
                        newFolder = true;
                    }

                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }

                    foreach (var resourceClass in types.Where(t => t.Name == "Resource" && t.IsClass && !t.IsNested))
                    {
                        foreach (var nested in resourceClass.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            if (!NestedClassTypes.TryGetValue(nested.Name, out var type))
                            {
                                continue;
                            }

                            foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                            {
                                if (field.FieldType != typeof(int))
                                {
                                    continue;
                                }

                                int id;
                                try
                                {
                                    id = (int)field.GetValue(null);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                var entry = new Entry { Id = id, Package = Device.PackageName, Type = type, Name = field.Name, Folder = folder };
                                if (!sById.ContainsKey(id))
                                {
                                    sById[id] = entry;
                                }

                                sAppByKey[entry.Key] = entry;
                            }
                        }
                    }
                }

                if (newFolder)
                {
                    LoadValues(sFolders);
                }
            }
        }

        static string NameKey(string type, string name) => type + "/" + name.Replace('.', '_');

        static void LoadValues(IEnumerable<string> folders)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            var arrays = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            var styles = new Dictionary<string, Style>(StringComparer.Ordinal);

            foreach (var folder in folders)
            {
                // Only the unqualified values folder is read. Android also picks values from
                // qualified folders such as a locale or night variant to suit the current
                // configuration, but those are never consulted here.
                var valuesFolder = Path.Combine(folder, "Resources", "values");
                if (!Directory.Exists(valuesFolder))
                {
                    continue;
                }

                foreach (var file in Directory.GetFiles(valuesFolder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                {
                    XElement root;
                    try
                    {
                        root = XDocument.Load(file).Root;
                    }
                    catch (System.Xml.XmlException e)
                    {
                        // A values file that is not well-formed XML is logged and skipped, and
                        // loading goes on. Android's resource build fails on such a file instead.
                        Device.WriteLog(Android.Util.LogPriority.Error, "ResourceTable", "Cannot read " + file + ": " + e.Message);
                        continue;
                    }

                    foreach (var element in root.Elements())
                    {
                        var name = (string)element.Attribute("name");
                        if (name == null)
                        {
                            continue;
                        }

                        var kind = element.Name.LocalName;
                        // Only the element kinds listed below get values. A plurals element falls
                        // through unread, so a Plurals id has no value here even though Android
                        // supports plural strings.
                        switch (kind)
                        {
                            case "style":
                                var style = new Style { Name = name.Replace('.', '_'), OriginalName = name, Parent = (string)element.Attribute("parent") };
                                foreach (var item in element.Elements("item"))
                                {
                                    var itemName = (string)item.Attribute("name");
                                    if (itemName != null)
                                    {
                                        style.Items[itemName] = item.Value.Trim();
                                    }
                                }

                                styles[style.Name] = style;
                                break;
                            case "string-array":
                            case "integer-array":
                            case "array":
                                arrays[NameKey("array", name)] = element.Elements("item").Select(i => Unescape(i.Value)).ToList();
                                break;
                            case "item":
                                values[NameKey((string)element.Attribute("type") ?? "item", name)] = element.Value.Trim();
                                break;
                            case "string":
                                // Styling tags inside a string, such as b or i, are flattened to
                                // their text. Android keeps them as styled spans for callers that
                                // ask for the text rather than the plain string.
                                values[NameKey("string", name)] = Unescape(InnerText(element));
                                break;
                            case "color":
                            case "dimen":
                            case "bool":
                            case "integer":
                            case "drawable":
                            case "fraction":
                                values[NameKey(kind, name)] = element.Value.Trim();
                                break;
                        }
                    }
                }
            }

            sValues = values;
            sArrays = arrays;
            sStyles = styles;
        }

        static string InnerText(XElement element) => string.Concat(element.Nodes().Select(n => n is XText t ? t.Value : n is XElement e ? InnerText(e) : string.Empty));

        /// <summary>Android's string rules: outer quotes keep spaces, backslash escapes, other white space collapses.</summary>
        static string Unescape(string raw)
        {
            var text = raw.Trim();
            var builder = new StringBuilder();
            bool quoted = false;
            bool lastSpace = false;
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    var next = text[++i];
                    builder.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next == 'u' && i + 4 < text.Length
                        ? (char)Convert.ToInt32(text.Substring(i + 1, 4), 16) : next);
                    if (next == 'u' && i + 4 < text.Length)
                    {
                        i += 4;
                    }

                    lastSpace = false;
                    continue;
                }

                if (c == '"')
                {
                    quoted = !quoted;
                    continue;
                }

                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (!lastSpace)
                    {
                        builder.Append(' ');
                    }

                    lastSpace = true;
                    continue;
                }

                builder.Append(c);
                lastSpace = false;
            }

            return builder.ToString();
        }

        internal static Entry Find(int id)
        {
            EnsureLoaded();
            lock (sLock)
            {
                return sById.TryGetValue(id, out var entry) ? entry : null;
            }
        }

        internal static Entry Find(string package, string type, string name)
        {
            EnsureLoaded();
            var key = NameKey(type, name);
            lock (sLock)
            {
                if (package == FrameworkPackage)
                {
                    return sFrameworkByKey.TryGetValue(key, out var framework) ? framework : null;
                }

                return sAppByKey.TryGetValue(key, out var entry) ? entry : null;
            }
        }

        /// <summary>The raw value written for the resource (values XML, or the framework table), or null.</summary>
        internal static string RawValue(Entry entry)
        {
            EnsureLoaded();
            if (entry.Package == FrameworkPackage)
            {
                return Framework.FirstOrDefault(f => f.id == entry.Id).value;
            }

            if (sValues.TryGetValue(NameKey(entry.Type, entry.Name), out var value))
            {
                return value;
            }

            // <item type="x"> without a type attribute is filed as "item".
            return sValues.TryGetValue(NameKey("item", entry.Name), out value) ? value : null;
        }

        internal static IReadOnlyList<string> ArrayValue(Entry entry)
        {
            EnsureLoaded();
            return sArrays.TryGetValue(NameKey("array", entry.Name), out var items) ? items : null;
        }

        /// <summary>Follows "@type/name" and "@android:type/name" references to a final value; null when missing.</summary>
        internal static string Resolve(string value, out Entry referenced)
        {
            referenced = null;
            for (int depth = 0; value != null && value.StartsWith("@", StringComparison.Ordinal) && depth < 16; depth++)
            {
                var entry = ParseReference(value);
                if (entry == null)
                {
                    return null;
                }

                referenced = entry;
                value = RawValue(entry);
            }

            return value;
        }

        /// <summary>The entry "@[+][package:]type/name" names, or null.</summary>
        internal static Entry ParseReference(string reference)
        {
            var text = reference.TrimStart('@', '?').TrimStart('+');
            var package = (string)null;
            var colon = text.IndexOf(':');
            if (colon >= 0)
            {
                package = text.Substring(0, colon);
                text = text.Substring(colon + 1);
            }

            var slash = text.IndexOf('/');
            if (slash < 0)
            {
                return null;
            }

            return Find(package == FrameworkPackage ? FrameworkPackage : null, text.Substring(0, slash), text.Substring(slash + 1));
        }

        internal static Style FindStyle(string name)
        {
            EnsureLoaded();
            return name != null && sStyles.TryGetValue(name.Replace('.', '_'), out var style) ? style : null;
        }

        /// <summary>The style's parent: its parent attribute, or the part before the last dot of its name.</summary>
        internal static string ParentOf(Style style)
        {
            if (style.Parent != null)
            {
                var parent = style.Parent.TrimStart('@');
                if (parent.StartsWith("style/", StringComparison.Ordinal))
                {
                    parent = parent.Substring("style/".Length);
                }

                return parent.Length == 0 ? null : parent;
            }

            var dot = style.OriginalName.LastIndexOf('.');
            return dot > 0 ? style.OriginalName.Substring(0, dot) : null;
        }

        internal static string DefaultAttributeValue(string attributeName) =>
            DefaultAttributeValues.TryGetValue(attributeName, out var value) ? value : null;

        /// <summary>A resource file: Resources/&lt;type&gt;[-qualifiers]/&lt;name&gt;.* beside an assembly or the program.</summary>
        internal static string FindFile(Entry entry)
        {
            if (entry == null || entry.Package == FrameworkPackage)
            {
                return null;
            }

            var name = entry.Name;
            List<string> known;
            lock (sLock)
            {
                known = sFolders.ToList();
            }

            var folders = entry.Folder == null ? known : new[] { entry.Folder }.Concat(known.Where(f => f != entry.Folder));
            foreach (var folder in folders)
            {
                var resources = Path.Combine(folder, "Resources");
                if (!Directory.Exists(resources))
                {
                    continue;
                }

                // The folder is chosen by name length alone: the bare type folder comes first,
                // then the shortest qualified one holding a matching file. Android instead picks
                // the qualified folder that best matches the device configuration.
                foreach (var typeFolder in Directory.GetDirectories(resources, entry.Type + "*").OrderBy(d => d.Length))
                {
                    var folderName = Path.GetFileName(typeFolder);
                    if (folderName != entry.Type && !folderName.StartsWith(entry.Type + "-", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var file = Directory.GetFiles(typeFolder, "*")
                        .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Replace('.', '_') == name || Path.GetFileNameWithoutExtension(f) == name);
                    if (file != null)
                    {
                        return file;
                    }
                }
            }

            return null;
        }

        /// <summary>The file a reference such as "@xml/filepaths" names, or null.</summary>
        internal static string FindFile(string reference)
        {
            EnsureLoaded();
            var entry = ParseReference(reference);
            if (entry != null)
            {
                return FindFile(entry);
            }

            // A resource with no id in any Resource class is still found by its name.
            var text = reference.TrimStart('@');
            var slash = text.IndexOf('/');
            if (slash < 0)
            {
                return null;
            }

            return FindFile(new Entry { Type = text.Substring(0, slash), Name = text.Substring(slash + 1), Package = Device.PackageName });
        }

        internal static int ParseColor(string value)
        {
            if (value == null || !value.StartsWith("#", StringComparison.Ordinal))
            {
                throw new Resources.NotFoundException("Not a color: " + value);
            }

            var hex = value.Substring(1);
            uint argb;
            switch (hex.Length)
            {
                case 3:
                    argb = 0xff000000 | Expand(hex[0]) << 16 | Expand(hex[1]) << 8 | Expand(hex[2]);
                    break;
                case 4:
                    argb = Expand(hex[0]) << 24 | Expand(hex[1]) << 16 | Expand(hex[2]) << 8 | Expand(hex[3]);
                    break;
                case 6:
                    argb = 0xff000000 | uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    break;
                case 8:
                    argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new Resources.NotFoundException("Not a color: " + value);
            }

            return unchecked((int)argb);
        }

        static uint Expand(char c)
        {
            var v = Convert.ToUInt32(c.ToString(), 16);
            return v << 4 | v;
        }

        /// <summary>A dimension such as "24dp", "14sp" or "3px" in pixels for the given metrics.</summary>
        internal static float ParseDimension(string value, Android.Util.DisplayMetrics metrics)
        {
            var text = value?.Trim() ?? throw new Resources.NotFoundException("No dimension");
            var units = new (string suffix, Android.Util.ComplexUnitType unit)[]
            {
                ("dip", Android.Util.ComplexUnitType.Dip), ("dp", Android.Util.ComplexUnitType.Dip), ("sp", Android.Util.ComplexUnitType.Sp),
                ("px", Android.Util.ComplexUnitType.Px), ("pt", Android.Util.ComplexUnitType.Pt), ("in", Android.Util.ComplexUnitType.In),
                ("mm", Android.Util.ComplexUnitType.Mm),
            };
            foreach (var (suffix, unit) in units)
            {
                if (text.EndsWith(suffix, StringComparison.Ordinal))
                {
                    var number = float.Parse(text.Substring(0, text.Length - suffix.Length), NumberStyles.Float, CultureInfo.InvariantCulture);
                    return Android.Util.TypedValue.ApplyDimension(unit, number, metrics);
                }
            }

            throw new Resources.NotFoundException("Not a dimension: " + value);
        }
    }
}
