// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Intents keep what the app puts in them; started ones are recorded by the device (Device.StartedIntents).
// ResolveActivity finds a handler for every intent except one aimed at an app that is not installed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        FromBackground = 0x4,
        DebugLogResolution = 0x8,
        ExcludeStoppedPackages = 0x10,
        IncludeStoppedPackages = 0x20,
        GrantPersistableUriPermission = 0x40,
        GrantPrefixUriPermission = 0x80,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        ClearTop = 0x04000000,
        ForwardResult = 0x02000000,
        PreviousIsTop = 0x01000000,
        ExcludeFromRecents = 0x00800000,
        BroughtToFront = 0x00400000,
        ResetTaskIfNeeded = 0x00200000,
        LaunchedFromHistory = 0x00100000,
        NewDocument = 0x00080000,
        NoUserAction = 0x00040000,
        ReorderToFront = 0x00020000,
        NoAnimation = 0x00010000,
        ClearTask = 0x00008000,
        TaskOnHome = 0x00004000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";

        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraLocalOnly = "android.intent.extra.LOCAL_ONLY";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Bundle _extras = new Bundle();
        readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            // A null packageContext falls back to Device.PackageName here. Android throws a
            // NullPointerException because it reads the package name from the context.
            Component = new ComponentName(packageContext?.PackageName ?? Device.PackageName, type.FullName);
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            Package = o.Package;
            Component = o.Component;
            Flags = o.Flags;
            ClipData = o.ClipData;
            _categories.AddRange(o._categories);
            _extras.PutAll(o._extras);
        }

        protected Intent(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; set; }
        public string Package { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ClipData ClipData { get; set; }
        /// <summary>
        /// This gives the live list, which is empty when no category was added, while Android's
        /// getCategories gives null in that case.
        /// </summary>
        public ICollection<string> Categories => _categories;
        /// <summary>
        /// This hands out the intent's own bundle, so changes to it change the intent. Android
        /// returns a copy of the extras.
        /// </summary>
        public Bundle Extras => _extras.IsEmpty ? null : _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>Sets the data and clears the type, as on Android.</summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        /// <summary>Sets the type and clears the data, as on Android.</summary>
        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
            {
                _categories.Add(category);
            }

            return this;
        }

        public bool HasCategory(string category) => _categories.Contains(category);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);
        /// <summary>
        /// The text is stored as a string, dropping any styling, so GetStringExtra finds it.
        /// Android keeps the CharSequence, and getStringExtra gives null for one that is not a
        /// String.
        /// </summary>
        public Intent PutExtra(string name, Java.Lang.ICharSequence value) => Put(name, value?.ToString());

        public Intent PutExtras(Bundle extras)
        {
            _extras.PutAll(extras);
            return this;
        }

        /// <summary>
        /// The list is stored as an array, so GetParcelableArrayExtra returns it. On Android an
        /// ArrayList extra does not come back from getParcelableArrayExtra.
        /// </summary>
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value?.ToArray());

        Intent Put(string name, object value)
        {
            _extras.PutValue(name, value);
            return this;
        }

        public bool HasExtra(string name) => _extras.ContainsKey(name);
        public string GetStringExtra(string name) => _extras.GetString(name);
        public string[] GetStringArrayExtra(string name) => _extras.GetStringArray(name);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.GetParcelable(name);
        public IParcelable[] GetParcelableArrayExtra(string name) => _extras.GetValue(name) as IParcelable[];
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => _extras.GetLong(name, defaultValue);
        public Bundle GetBundleExtra(string name) => _extras.GetBundle(name);

        public void RemoveExtra(string name) => _extras.Remove(name);

        /// <summary>
        /// The activity that would handle the intent: null when it names a package (or component)
        /// that is not installed; otherwise the device has a handler (the app itself, or a viewer).
        /// </summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            var package = Component?.PackageName ?? Package;
            if (package != null)
            {
                // No activity is looked up. With Package "com.example" installed and no component,
                // the result is com.example/com.example.MainActivity, whatever that package
                // declares.
                return Device.IsPackageInstalled(package) ? new ComponentName(package, Component?.ClassName ?? package + ".MainActivity") : null;
            }

            // Every implicit intent resolves here to the system chooser. On Android the result is
            // null when no installed activity matches.
            return new ComponentName("android", "com.android.internal.app.ResolverActivity");
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null)
            {
                chooser.PutExtra(ExtraTitle, title);
            }

            // Only the four grant flags carry over, so a target with NewTask and
            // GrantReadUriPermission gives a chooser with GrantReadUriPermission. Unlike Android,
            // the target's ClipData is not copied onto the chooser.
            chooser.Flags = target.Flags & (ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission
                | ActivityFlags.GrantPersistableUriPermission | ActivityFlags.GrantPrefixUriPermission);
            return chooser;
        }

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

        /// <summary>The extras as strings, for the device's record.</summary>
        internal IReadOnlyDictionary<string, string> DescribeExtras()
        {
            var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var key in _extras.KeySet())
            {
                if (key == ExtraIntent && Action == ActionChooser)
                {
                    continue;
                }

                result[key] = Describe(_extras.GetValue(key));
            }

            return result;
        }

        static string Describe(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string s:
                    return s;
                case string[] array:
                    return string.Join(", ", array);
                case System.Collections.IEnumerable items:
                    return string.Join(", ", items.Cast<object>().Select(Describe));
                case bool b:
                    return b ? "true" : "false";
                default:
                    return value.ToString();
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Package != null) parts.Add("pkg=" + Package);
            if (Component != null) parts.Add("cmp=" + Component.FlattenToShortString());
            if (!_extras.IsEmpty) parts.Add("(has extras)");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public sealed class ComponentName : Java.Lang.Object, IParcelable
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Type cls) : this(pkg.PackageName, cls.FullName)
        {
        }

        public string PackageName { get; }
        public string ClassName { get; }

        public string FlattenToString() => PackageName + "/" + ClassName;

        public string FlattenToShortString() => ClassName.StartsWith(PackageName + ".", StringComparison.Ordinal)
            ? PackageName + "/" + ClassName.Substring(PackageName.Length)
            : FlattenToString();

        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
    }
}
