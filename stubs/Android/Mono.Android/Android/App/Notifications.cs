// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Notifications go to the device (Device.Notifications, by id), as do their channels. As on Android 8+,
// a notification for a channel that was never created is not shown.
using System;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    /// <summary>
    /// Builds notifications and channels as plain values and sends posting, cancelling and channel
    /// lookup to the device through one shared NotificationManager, whichever context asks for it.
    /// </summary>
    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class Notification : Java.Lang.Object, IParcelable
    {
        public const string ExtraText = "android.text";
        public const string ExtraTitle = "android.title";

        internal Notification(string channelId)
        {
            ChannelId = channelId;
            When = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public string ChannelId { get; }

        public long When { get; set; }

        public Bundle Extras { get; } = new Bundle();

        internal string ContentTitle
        {
            get => Extras.GetString(ExtraTitle);
            set => Extras.PutString(ExtraTitle, value);
        }

        internal string ContentText
        {
            get => Extras.GetString(ExtraText);
            set => Extras.PutString(ExtraText, value);
        }

        internal int SmallIcon { get; set; }

        internal Android.Graphics.Bitmap LargeIcon { get; set; }

        internal bool AutoCancel { get; set; }

        public override string ToString() => "Notification(channel=" + ChannelId + " title=" + ContentTitle + " text=" + ContentText + ")";
    }

    public sealed class NotificationChannel : Java.Lang.Object, IParcelable
    {
        bool _lights;
        bool _vibration;
        bool _badge = true;

        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name?.ToString();
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        public int LightColor { get; set; }

        public void EnableLights(bool lights) => _lights = lights;

        public void EnableVibration(bool vibration) => _vibration = vibration;

        public void SetShowBadge(bool showBadge) => _badge = showBadge;

        public bool ShouldShowLights() => _lights;

        public bool ShouldVibrate() => _vibration;

        public bool CanShowBadge() => _badge;

        public override string ToString() => "NotificationChannel{" + Id + ", " + Name + ", " + Importance + "}";
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        NotificationManager()
        {
        }

        public static NotificationManager FromContext(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel) => Device.AddChannel(channel);

        public NotificationChannel GetNotificationChannel(string channelId) => Device.GetChannel(channelId);

        /// <summary>
        /// Fixed at true here; Android returns false when the user has blocked the app's
        /// notifications.
        /// </summary>
        public bool AreNotificationsEnabled() => true;

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        public void Notify(string tag, int id, Notification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (notification.ChannelId != null && Device.GetChannel(notification.ChannelId) == null)
            {
                Device.WriteLog(Android.Util.LogPriority.Error, "NotificationService", "No Channel found for pkg=" + Device.PackageName + ", channelId=" + notification.ChannelId + ", id=" + id);
                return;
            }

            Device.PostNotification(id, tag, notification);
        }

        public void Cancel(int id) => Device.CancelNotification(id);

        /// <summary>
        /// The tag is ignored, so this cancels by id alone; Android cancels only the notification
        /// with both that tag and that id.
        /// </summary>
        public void Cancel(string tag, int id) => Device.CancelNotification(id);

        public void CancelAll() => Device.CancelNotification(null);
    }
}
