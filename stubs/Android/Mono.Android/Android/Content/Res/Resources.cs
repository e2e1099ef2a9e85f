// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Resources: the device's display and configuration, and the app's resource values looked up through
// ResourceTable (ids from the Resource classes, values from Resources/values/*.xml and resource files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        readonly bool _frameworkOnly;
        readonly DisplayMetrics _metrics = DisplayMetrics.ForDevice();
        readonly Configuration _configuration = Configuration.ForDevice();

        internal Resources(bool frameworkOnly)
        {
            _frameworkOnly = frameworkOnly;
        }

        /// <summary>The framework's resources (package "android") with the device's display.</summary>
        public static Resources System => ResourceTable.SystemResources;

        public DisplayMetrics DisplayMetrics => _metrics;

        public Configuration Configuration => _configuration;

        public Theme NewTheme() => new Theme(this);

        ResourceTable.Entry Entry(int id, string what)
        {
            var entry = ResourceTable.Find(id);
            if (entry == null || (_frameworkOnly && entry.Package != ResourceTable.FrameworkPackage))
            {
                throw new NotFoundException(what + " resource ID #0x" + id.ToString("x"));
            }

            return entry;
        }

        string Value(int id, string what)
        {
            var entry = Entry(id, what);
            var raw = ResourceTable.RawValue(entry);
            var value = raw != null && raw.StartsWith("@", StringComparison.Ordinal) ? ResourceTable.Resolve(raw, out _) : raw;
            if (value == null)
            {
                throw new NotFoundException(what + " resource ID #0x" + id.ToString("x") + " (" + entry.Type + "/" + entry.Name + ") has no value");
            }

            return value;
        }

        public string GetString(int id) => Value(id, "String");

        /// <summary>The string with Java-style format arguments (%s, %d, %1$s...) filled in.</summary>
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat(GetString(id), formatArgs);

        public string GetText(int id) => GetString(id);

        public string[] GetStringArray(int id)
        {
            var items = ResourceTable.ArrayValue(Entry(id, "Array")) ?? throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
            return items.Select(i => i.StartsWith("@", StringComparison.Ordinal) ? ResourceTable.Resolve(i, out _) : i).ToArray();
        }

        /// <summary>
        /// Any value other than "true" (in any letter case) gives false in this stub, while Android
        /// throws NotFoundException when the resource is not of a boolean or integer type.
        /// </summary>
        public bool GetBoolean(int id) => string.Equals(Value(id, "Boolean"), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A value that is not a plain decimal integer throws FormatException here, whereas Android
        /// throws NotFoundException for a resource of the wrong type.
        /// </summary>
        public int GetInteger(int id) => int.Parse(Value(id, "Integer"), CultureInfo.InvariantCulture);

        public Color GetColor(int id) => GetColor(id, null);

        /// <summary>
        /// The theme argument is ignored in this stub, whereas Android uses it to resolve theme
        /// attribute references inside color state list resources.
        /// </summary>
        public Color GetColor(int id, Theme theme) => new Color(ResourceTable.ParseColor(Value(id, "Color")));

        /// <summary>
        /// Every state gets the one color from GetColor in this stub, unlike Android, which
        /// inflates a color state list resource file with a separate color per view state.
        /// </summary>
        public ColorStateList GetColorStateList(int id) => ColorStateList.ValueOf(GetColor(id));

        public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);

        public float GetDimension(int id) => ResourceTable.ParseDimension(Value(id, "Dimension"), _metrics);

        public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);

        public int GetDimensionPixelSize(int id)
        {
            var value = GetDimension(id);
            var size = (int)(value + 0.5f);
            return size != 0 ? size : value == 0 ? 0 : value > 0 ? 1 : -1;
        }

        public Drawable GetDrawable(int id) => GetDrawable(id, null);

        /// <summary>
        /// A color value gives a ColorDrawable; a picture file (png, jpg, webp, gif) a BitmapDrawable;
        /// any other drawable file (xml shapes, vectors) a transparent ColorDrawable, as nothing is drawn
        /// for views here.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            var entry = Entry(id, "Drawable");
            var raw = ResourceTable.RawValue(entry);
            if (raw != null)
            {
                var value = raw.StartsWith("@", StringComparison.Ordinal) ? ResourceTable.Resolve(raw, out var referenced) : raw;
                if (value != null && value.StartsWith("#", StringComparison.Ordinal))
                {
                    return new ColorDrawable(new Color(ResourceTable.ParseColor(value)));
                }

                if (raw.StartsWith("@", StringComparison.Ordinal) && ResourceTable.ParseReference(raw) is ResourceTable.Entry target && target.Id != id)
                {
                    return GetDrawable(target.Id, theme);
                }
            }

            var file = ResourceTable.FindFile(entry);
            if (file == null)
            {
                throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x") + " (" + entry.Type + "/" + entry.Name + ")");
            }

            var extension = global::System.IO.Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".webp" || extension == ".gif" || extension == ".bmp")
            {
                var bitmap = BitmapFactory.DecodeFile(file);
                if (bitmap != null)
                {
                    return new BitmapDrawable(this, bitmap);
                }
            }

            return new ColorDrawable(new Color(0));
        }

        /// <summary>The resource's file (a drawable, raw or xml resource) opened for reading.</summary>
        public Stream OpenRawResource(int id)
        {
            var entry = Entry(id, "File");
            var file = ResourceTable.FindFile(entry) ?? throw new NotFoundException("File resource ID #0x" + id.ToString("x") + " (" + entry.Type + "/" + entry.Name + ")");
            return File.OpenRead(file);
        }

        /// <summary>
        /// The id of the named resource, 0 when there is none. name may also be "type/name" or
        /// "package:type/name"; package "android" is the framework. (Parameter names as the app calls them.)
        /// </summary>
        public int GetIdentifier(string name, string type, string package)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }

            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                type = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }

            if (type == null)
            {
                return 0;
            }

            // Any package other than "android" reaches the lookup as null, so its name is not
            // compared, while Android looks only in the named package and gives 0 when the name is
            // not there.
            var entry = ResourceTable.Find(package == ResourceTable.FrameworkPackage ? ResourceTable.FrameworkPackage : null, type, name);
            return entry?.Id ?? 0;
        }

        public string GetResourceName(int resid)
        {
            var entry = Entry(resid, "Unable to find");
            return entry.Package + ":" + entry.Type + "/" + entry.Name;
        }

        public string GetResourceEntryName(int resid) => Entry(resid, "Unable to find").Name;

        public string GetResourceTypeName(int resid) => Entry(resid, "Unable to find").Type;

        public string GetResourcePackageName(int resid) => Entry(resid, "Unable to find").Package;

        static string JavaFormat(string format, Java.Lang.Object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }

            int next = 0;
            // This stub handles only the s, d, f, x, X and c conversions and writes each argument
            // with ToString, ignoring flags, width and precision. Java's String.format applies
            // them, so "%.2f" or "%x" comes out different here.
            return Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfxXc%])", m =>
            {
                if (m.Groups[2].Value == "%")
                {
                    return "%";
                }

                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : next++;
                return index >= 0 && index < args.Length ? args[index]?.ToString() ?? "null" : m.Value;
            });
        }

        public class NotFoundException : AndroidException
        {
            public NotFoundException()
            {
            }

            public NotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>A theme: styles from the app's styles.xml applied in order, asked for attribute values.</summary>
        public sealed class Theme : Java.Lang.Object
        {
            readonly Resources _resources;
            readonly List<string> _styles = new List<string>();

            internal Theme(Resources resources)
            {
                _resources = resources;
            }

            public Resources Resources => _resources;

            internal IReadOnlyList<string> StyleNames => _styles;

            /// <summary>
            /// The force argument is ignored in this stub: a style applied again always moves to
            /// the end and wins. On Android, force false leaves values that the theme already holds
            /// in place.
            /// </summary>
            public void ApplyStyle(int resId, bool force)
            {
                var entry = ResourceTable.Find(resId);
                if (entry != null)
                {
                    ApplyStyle(entry.Name);
                }
            }

            internal void ApplyStyle(string styleName)
            {
                if (string.IsNullOrEmpty(styleName))
                {
                    return;
                }

                var name = styleName.TrimStart('@');
                if (name.StartsWith("style/", StringComparison.Ordinal))
                {
                    name = name.Substring("style/".Length);
                }

                _styles.Remove(name);
                _styles.Add(name);
            }

            public void SetTo(Theme other)
            {
                _styles.Clear();
                _styles.AddRange(other._styles);
            }

            /// <summary>The value the theme gives the attribute (its own styles first, then the platform's defaults).</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                var entry = ResourceTable.Find(resid);
                if (entry == null || entry.Type != "attr")
                {
                    return false;
                }

                var value = Lookup(entry.Name, 0);
                if (value == null)
                {
                    return false;
                }

                Fill(outValue, value, resolveRefs);
                return true;
            }

            string Lookup(string attribute, int depth)
            {
                string value = null;
                for (int i = _styles.Count - 1; i >= 0 && value == null; i--)
                {
                    var style = ResourceTable.FindStyle(_styles[i]);
                    for (int level = 0; style != null && level < 32 && value == null; level++)
                    {
                        if (!style.Items.TryGetValue(attribute, out value))
                        {
                            style.Items.TryGetValue("android:" + attribute, out value);
                        }

                        if (value == null)
                        {
                            style = ResourceTable.FindStyle(ResourceTable.ParentOf(style));
                        }
                    }
                }

                value = value ?? ResourceTable.DefaultAttributeValue(attribute);
                if (value != null && value.StartsWith("?", StringComparison.Ordinal) && depth < 8)
                {
                    var other = value.TrimStart('?');
                    var slash = other.LastIndexOf('/');
                    other = slash >= 0 ? other.Substring(slash + 1) : other;
                    var colon = other.IndexOf(':');
                    other = colon >= 0 ? other.Substring(colon + 1) : other;
                    return Lookup(other, depth + 1);
                }

                return value;
            }

            void Fill(TypedValue outValue, string value, bool resolveRefs)
            {
                outValue.ResourceId = 0;
                outValue.String = null;
                outValue.Data = 0;
                if (value.StartsWith("@", StringComparison.Ordinal))
                {
                    var reference = ResourceTable.ParseReference(value);
                    outValue.ResourceId = reference?.Id ?? 0;
                    if (!resolveRefs)
                    {
                        outValue.Type = TypedValue.TypeReference;
                        outValue.Data = outValue.ResourceId;
                        return;
                    }

                    var resolved = ResourceTable.Resolve(value, out var last);
                    outValue.ResourceId = last?.Id ?? outValue.ResourceId;
                    if (resolved == null)
                    {
                        // A file resource (drawable, layout...): its id is the answer.
                        outValue.Type = TypedValue.TypeString;
                        outValue.String = new Java.Lang.String(value);
                        return;
                    }

                    value = resolved;
                }

                if (value.StartsWith("#", StringComparison.Ordinal))
                {
                    outValue.Type = TypedValue.TypeIntColorArgb8;
                    outValue.Data = ResourceTable.ParseColor(value);
                }
                else if (value == "true" || value == "false")
                {
                    outValue.Type = TypedValue.TypeIntBoolean;
                    outValue.Data = value == "true" ? -1 : 0;
                }
                else if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                {
                    outValue.Type = TypedValue.TypeIntDec;
                    outValue.Data = number;
                }
                else if (Regex.IsMatch(value, @"^-?[\d.]+(dp|dip|sp|px|pt|in|mm)$"))
                {
                    outValue.Type = TypedValue.TypeDimension;
                    // The pixel count goes into Data in this stub, whereas Android stores a
                    // dimension's Data in TypedValue's packed complex format (value plus unit),
                    // which TypedValue.ComplexToDimension decodes.
                    outValue.Data = (int)ResourceTable.ParseDimension(value, _resources.DisplayMetrics);
                }
                else
                {
                    outValue.Type = TypedValue.TypeString;
                    outValue.String = new Java.Lang.String(value);
                }
            }
        }
    }
}
