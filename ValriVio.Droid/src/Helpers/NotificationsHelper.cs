/*
 * Creates the notification channel for sync progress, and shows or cancels one sync notification
 * under a fixed id. Init builds the channel only on Android 8 and later, and it should run before
 * ShowAzureSyncNotification because the notification is posted to that channel. Every call gets
 * the manager and resources from the current activity, so an activity must be available.
 */
using System;
using Android.App;
using Android.Graphics;
using AndroidX.Core.App;
using ValriVio.Core.Localization;
using MvvmCross;
using Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public static class NotificationsHelper
    {
        private const string AzureSyncChannelId = "azure_sync";
        /// <summary>
        /// Because the id is fixed, showing again replaces the existing notification and hiding
        /// cancels it.
        /// </summary>
        private const int AzureSyncNotificationId = 1;
        
        /// <summary>
        /// Minimum importance keeps the channel quiet; lights, vibration and the badge are also
        /// turned off below.
        /// </summary>
        private static NotificationImportance AzureSyncChannelImportance => NotificationImportance.Min;
        private static Activity Activity => Platform.CurrentActivity;
        private static NotificationManager NotificationManager => NotificationManager.FromContext(Activity);

        
        internal static void Init()
        {
            // Before Android 8 notifications have no channels, so there is nothing to create.
            if (!ApiHelper.HasNotificationChannels) return;

            var azureSyncChannel = new NotificationChannel(AzureSyncChannelId, 
                new Java.Lang.String(AppStrings.NotificationChannelSync),
                AzureSyncChannelImportance)
            {
                Description = AppStrings.NotificationChannelDescriptionSync,
                LightColor = new Color(28, 136, 201)
            };
            azureSyncChannel.EnableLights(false);
                azureSyncChannel.EnableVibration(false);
                azureSyncChannel.SetShowBadge(false);
                
						
            NotificationManager.CreateNotificationChannel(azureSyncChannel);
        }
			
        private static Notification CreateAzureSyncNotification()
        {
            // Auto cancel removes the notification when the user taps it.
            return new NotificationCompat.Builder(Activity, AzureSyncChannelId)
                .SetSmallIcon(Resource.Drawable.msnotify)
                .SetLargeIcon(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.appiconsync_foreground_72))
					.SetContentTitle(AppStrings.NotificationSyncTitle)
					.SetContentText(AppStrings.NotificationSyncText)
					.SetAutoCancel(true)
					.Build();
        }
        
        internal static void ShowAzureSyncNotification()
        {
            var notification = CreateAzureSyncNotification();
            NotificationManager.Notify(AzureSyncNotificationId, notification);
        }
        
        internal static void HideAzureSyncNotification()
        {
            NotificationManager.Cancel(AzureSyncNotificationId);
        }
    }
}
