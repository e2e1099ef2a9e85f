// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The base of content providers. The device registers the app's providers by authority
// (Device.RegisterContentProvider / RegisterManifestProviders) and the ContentResolver reaches them.
using System;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class ContentProvider : Java.Lang.Object
    {
        Context _context;

        protected ContentProvider()
        {
        }

        protected ContentProvider(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The application context, once the device has attached the provider.</summary>
        public Context Context => _context;

        /// <summary>The authority the provider is registered under (the first one).</summary>
        internal string Authority { get; private set; }

        internal void Attach(Context context, string authority)
        {
            _context = _context ?? context;
            Authority = Authority ?? authority;
        }

        public abstract bool OnCreate();

        public abstract ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);

        public abstract string GetType(Android.Net.Uri uri);

        public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);

        public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);

        public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);

        public virtual ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode) =>
            throw new Java.IO.FileNotFoundException("No files supported by provider at " + uri);

        public virtual ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode, CancellationSignal signal) => OpenFile(uri, mode);

        public virtual AssetFileDescriptor OpenAssetFile(Android.Net.Uri uri, string mode)
        {
            var fd = OpenFile(uri, mode);
            return fd == null ? null : new AssetFileDescriptor(fd, 0, AssetFileDescriptor.UnknownLength);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public bool GrantUriPermissions { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }
}
