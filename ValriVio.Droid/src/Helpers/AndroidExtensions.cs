/*
 * Converts between pixels and density-independent pixels using the display density, and hides or
 * shows the soft keyboard for a view through the system input method manager. Both keyboard
 * methods throw for a null view. ShowKeyboard always throws for a view that is not a text view,
 * and HideKeyboard does so unless told otherwise.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public static class AndroidExtensions
    {
        public static float PxToDp(this int px, Context context)
        {
            return PxToDp((float) px, context);
        }

        public static float PxToDp(this float px, Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            // DensityDpi is cast to its integer dpi and divided by the 160 dpi baseline: at 480
            // dpi the factor is 3, so 90 px becomes 30 dp.
            return px / ((int) metrics.DensityDpi / 160f);
        }

        public static float DpToPx(this int dp, Context context)
        {
            return DpToPx((float) dp, context);
        }

        public static float DpToPx(this float dp, Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            // This is the inverse of PxToDp: at 480 dpi, 30 dp becomes 90 px.
            return dp * ((int) metrics.DensityDpi / 160f);
        }

        public static void HideKeyboard(this View inputView, bool overrideValidation = false)
        {
            if (inputView == null)
                throw new ArgumentNullException("inputView must be set before the keyboard can be hidden.");
            using (var inputMethodManager = (InputMethodManager)inputView.Context
                .GetSystemService(Context.InputMethodService)) {
                // overrideValidation skips the type check, so the window of any view can close the
                // keyboard.
                if (!overrideValidation && !(inputView is EditText) && !(inputView is TextView) && !(inputView is SearchView))
                    throw new ArgumentException("inputView should be of type EditText, SearchView, or TextView");
                var windowToken = inputView.WindowToken;
                // A view that is not attached to a window has no token, and then the call quietly
                // does nothing.
                if (windowToken != null && inputMethodManager != null)
                    inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            }
        }

        public static void ShowKeyboard(this View inputView)
        {
            if (inputView == null)
                throw new ArgumentNullException("inputView must be set before the keyboard can be shown.");
            using (var inputMethodManager = (InputMethodManager)inputView.Context
                .GetSystemService(Context.InputMethodService)) {
                if (inputView is EditText || inputView is TextView || inputView is SearchView) {
                    if (inputMethodManager != null) {
                        // The Forced flag keeps the keyboard open until it is closed explicitly,
                        // rather than letting the system hide it implicitly.
                        inputMethodManager.ShowSoftInput(inputView, ShowFlags.Forced);
                        inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
                    }
                } else {
                    throw new ArgumentException("inputView should be of type EditText, SearchView, or TextView");
                }
            }
        }
    }
}
