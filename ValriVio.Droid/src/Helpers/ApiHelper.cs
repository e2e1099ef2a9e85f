/*
 * Answers whether the running Android release supports a given API, so callers can branch before
 * using it. Each property re-reads the SDK level on every access. It casts both enum values to int
 * and compares the level numerically with the release that introduced the feature.
 */
using Android.OS;

namespace ValriVio.Droid.Helpers
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public static class ApiHelper
    {
        public static bool HasCompoundDrawablesRelativeWithIntrinsicBounds =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.JellyBeanMr1;

        public static bool HasNotificationChannels =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O;

        public static bool HasAudioManagerGetProperty =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.JellyBeanMr1;

        public static bool HasProgressBarIndeterminateTintList =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.Lollipop;

        /// <summary>
        /// Drag and drop and document copy need API 24 or later; notification channels need 26.
        /// </summary>
        public static bool HasDragAndDrop =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.N;

        public static bool HasBlendModeColorFilter =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.Q;

        public static bool HasDocumentsProviderSupportsCopy =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.N;

        public static bool HasDocumentsProviderSupportsRename =>
            (int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.Lollipop;
    }
}
