// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A Custom Tab is a VIEW intent for the URL (recorded by the device like any started intent).
using Android.Content;

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsIntent : Java.Lang.Object
    {
        public const string ExtraSession = "android.support.customtabs.extra.SESSION";
        public const string ExtraToolbarColor = "android.support.customtabs.extra.TOOLBAR_COLOR";

        CustomTabsIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            Intent.SetData(url);
            context.StartActivity(Intent);
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Intent _intent = new Intent(Intent.ActionView);

            public Builder()
            {
            }

            public Builder SetToolbarColor(int color)
            {
                _intent.PutExtra(ExtraToolbarColor, color);
                return this;
            }

            public Builder SetShowTitle(bool showTitle) => this;

            public CustomTabsIntent Build() => new CustomTabsIntent(_intent);
        }
    }
}
