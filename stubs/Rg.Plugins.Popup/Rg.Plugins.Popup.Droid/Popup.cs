// Stand-in for Rg.Plugins.Popup (Android): Popup.Init, written from the app's calls (Popup.Init(this) in the
// Forms activity's OnCreate). The popups (Rg.Plugins.Popup.Services.PopupNavigation) show over this activity.
using System;
using Android.Content;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The activity the popups show over.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            IsInitialized = true;
        }
    }
}
