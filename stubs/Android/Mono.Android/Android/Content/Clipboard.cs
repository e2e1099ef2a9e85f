// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The clipboard is the device's (Device.ClipboardText); ClipData carries items of text, URIs or intents
// (also the items of a drop from another app).
using System;
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    /// <summary>
    /// Keeps the clipboard as one string on the device: reading wraps it in a new plain-text
    /// ClipData, and writing keeps only the text of the clip's first item.
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager()
        {
        }

        public string Text
        {
            get => Device.ClipboardText;
            set => Device.ClipboardText = value;
        }

        public bool HasText => !string.IsNullOrEmpty(Device.ClipboardText);

        public bool HasPrimaryClip => Device.ClipboardText != null;

        public ClipData PrimaryClip
        {
            get => Device.ClipboardText == null ? null : ClipData.NewPlainText(null, Device.ClipboardText);
            // Android keeps the whole clip; here its label, MIME types, further items and URI or
            // intent form are lost once it is set.
            set => Device.ClipboardText = value == null || value.ItemCount == 0 ? null : value.GetItemAt(0).CoerceToText(null);
        }
    }

    public class ClipData : Java.Lang.Object, IParcelable
    {
        readonly List<Item> _items = new List<Item>();

        public ClipData(string label, string[] mimeTypes, Item item)
        {
            Label = label;
            MimeTypes = mimeTypes ?? Array.Empty<string>();
            _items.Add(item ?? throw new ArgumentNullException(nameof(item)));
        }

        public string Label { get; }

        internal string[] MimeTypes { get; }

        public int ItemCount => _items.Count;

        public Item GetItemAt(int index) => _items[index];

        public void AddItem(Item item) => _items.Add(item ?? throw new ArgumentNullException(nameof(item)));

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));

        public static ClipData NewRawUri(string label, Android.Net.Uri uri) => new ClipData(label, new[] { "text/uri-list" }, new Item(uri));

        public static ClipData NewUri(ContentResolver resolver, string label, Android.Net.Uri uri)
        {
            var type = resolver?.GetType(uri);
            return new ClipData(label, new[] { type ?? "text/uri-list" }, new Item(uri));
        }

        public override string ToString() => "ClipData { " + string.Join(", ", _items) + " }";

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public Item(Intent intent)
            {
                Intent = intent;
            }

            public Item(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Item(string text, Intent intent, Android.Net.Uri uri)
            {
                Text = text;
                Intent = intent;
                Uri = uri;
            }

            public string Text { get; }
            public Intent Intent { get; }
            public Android.Net.Uri Uri { get; }

            public string CoerceToText(Context context) => Text ?? Uri?.ToString() ?? Intent?.ToString() ?? string.Empty;

            public override string ToString() => Text != null ? "T:" + Text : Uri != null ? "U:" + Uri : "I:" + Intent;
        }
    }
}
