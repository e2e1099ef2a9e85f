// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The package manager knows the app itself (name and version from its manifest) and the other apps
// the device stand-in installed (Device.InstalledPackages; none by default).
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 0x1,
        Receivers = 0x2,
        Services = 0x4,
        Providers = 0x8,
        Instrumentation = 0x10,
        Signatures = 0x40,
        MetaData = 0x80,
        Permissions = 0x1000,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
        LayoutDirection = 0x2000,
        FontScale = 0x40000000,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        FullSensor = 10,
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, string versionName)
        {
            PackageName = packageName;
            VersionName = versionName;
        }

        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; } = 1;
        public int VersionCode { get; set; } = 1;
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureCameraAny = "android.hardware.camera.any";

        internal static readonly PackageManager Instance = new PackageManager();

        protected PackageManager()
        {
        }

        /// <summary>The installed package's info; NameNotFoundException for a package that is not installed.</summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The flags are ignored in this stub: the returned info never lists activities,
            // services, signatures or permissions, whereas Android fills in those parts when the
            // matching flags are set.
            var version = packageName == null ? null : Device.InstalledVersion(packageName);
            if (version == null)
            {
                throw new NameNotFoundException(packageName);
            }

            var info = new PackageInfo(packageName, version);
            if (packageName == Device.PackageName)
            {
                info.LongVersionCode = Math.Max(1, Device.Manifest.VersionCode);
                info.VersionCode = (int)info.LongVersionCode;
            }

            return info;
        }

        /// <summary>An intent that would open the installed app, or null.</summary>
        public virtual Intent GetLaunchIntentForPackage(string packageName) =>
            Device.IsPackageInstalled(packageName) ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName) : null;

        /// <summary>
        /// This stub reports every feature as present, including the camera features above; Android
        /// returns true only for features the device declares.
        /// </summary>
        public virtual bool HasSystemFeature(string featureName) => true;

        public virtual IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // This stub gives at most one match, the activity the intent resolves to, while
            // Android lists every activity whose intent filters match.
            var component = intent.ResolveActivity(this);
            return component == null ? new List<ResolveInfo>() : new List<ResolveInfo> { new ResolveInfo(component) };
        }

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException()
            {
            }

            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        internal ResolveInfo(ComponentName component)
        {
            Component = component;
        }

        internal ComponentName Component { get; }

        public override string ToString() => "ResolveInfo{" + Component?.FlattenToString() + "}";
    }
}
