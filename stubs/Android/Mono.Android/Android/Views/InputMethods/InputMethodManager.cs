// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The soft keyboard is a flag on the device (Device.IsSoftKeyboardShown) that the device stand-in may show.
using System;
using Android.OS;
using Android.StandIn;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
        ImeMaskAction = 0xff,
        ImeFlagNoFullscreen = 0x2000000,
        ImeFlagNoExtractUi = 0x10000000,
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        static bool sShownForced;

        internal InputMethodManager()
        {
        }

        public bool IsAcceptingText => Device.IsSoftKeyboardShown;

        public bool IsActive => true;

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = Device.IsSoftKeyboardShown;
            if ((flags & HideSoftInputFlags.ImplicitOnly) == 0 || !sShownForced)
            {
                Device.IsSoftKeyboardShown = false;
            }

            return wasShown;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            sShownForced |= (flags & ShowFlags.Forced) != 0;
            if (!Device.IsSoftKeyboardShown)
            {
                sShownForced = (flags & ShowFlags.Forced) != 0;
            }

            Device.IsSoftKeyboardShown = true;
            return true;
        }

        /// <summary>Shows the keyboard when hidden; hides it when shown, unless only an implicit hide is asked of a forced one.</summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            if (!Device.IsSoftKeyboardShown)
            {
                sShownForced = (showFlags & ShowFlags.Forced) != 0;
                Device.IsSoftKeyboardShown = true;
            }
            else
            {
                HideSoftInputFromWindow(null, hideFlags);
            }
        }
    }
}
