// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A context with a theme: the style set with SetTheme, else the one its [Activity] or the app's
// [Application] attribute names (e.g. "@style/AppTheme").
using System;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        int _themeResId;
        Resources.Theme _theme;

        public ContextThemeWrapper() : base((Context)null)
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
            _themeResId = themeResId;
        }

        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override Resources.Theme Theme
        {
            get
            {
                if (_theme == null)
                {
                    var theme = Resources.NewTheme();
                    theme.ApplyStyle(DeclaredThemeName());
                    if (_themeResId != 0)
                    {
                        theme.ApplyStyle(_themeResId, true);
                    }

                    _theme = theme;
                }

                return _theme;
            }
        }

        public override void SetTheme(int resid)
        {
            _themeResId = resid;
            _theme = null;
        }

        /// <summary>The theme named by the class's [Activity] attribute or the app's [Application] attribute.</summary>
        internal virtual string DeclaredThemeName()
        {
            var activityTheme = GetType().GetCustomAttribute<Android.App.ActivityAttribute>()?.Theme;
            if (activityTheme != null)
            {
                return activityTheme;
            }

            return Android.StandIn.Device.Application.GetType().GetCustomAttribute<Android.App.ApplicationAttribute>()?.Theme;
        }
    }
}
