// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        protected ContextCompat()
        {
        }

        /// <summary>The colour resource as an ARGB int.</summary>
        public static int GetColor(Context context, int id) => (int)context.Resources.GetColor(id, context.Theme);

        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, context.Theme);

        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}
