// Stand-in for Acr.UserDialogs (Android): UserDialogs.Init, written from the app's calls
// (Acr.UserDialogs.UserDialogs.Init(this) in the Application's OnCreate).
using System;
using Android.App;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        static IUserDialogs sInstance;

        /// <summary>The dialogs service Init set up; dialogs attach to the current top activity.</summary>
        public static IUserDialogs Instance
        {
            get => sInstance ?? throw new ArgumentException("UserDialogs.Init(Application) has not been called.");
            set => sInstance = value;
        }

        public static void Init(Application app)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            Init(() => Xamarin.Essentials.Platform.CurrentActivity);
        }

        public static void Init(Func<Activity> topActivityFactory)
        {
            sInstance = new UserDialogsImpl(topActivityFactory);
        }
    }
}
