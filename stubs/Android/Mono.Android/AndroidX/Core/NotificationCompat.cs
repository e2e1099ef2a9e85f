// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        NotificationCompat()
        {
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly string _channelId;
            string _title;
            string _text;
            int _smallIcon;
            Bitmap _largeIcon;
            bool _autoCancel;

            public Builder(Context context, string channelId)
            {
                _context = context;
                _channelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                _smallIcon = icon;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                _largeIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _autoCancel = autoCancel;
                return this;
            }

            /// <summary>
            /// Build only copies the fields set so far into a Notification and never reads the
            /// stored context, whereas AndroidX's builder uses its context while building.
            /// </summary>
            public Notification Build() => new Notification(_channelId)
            {
                ContentTitle = _title,
                ContentText = _text,
                SmallIcon = _smallIcon,
                LargeIcon = _largeIcon,
                AutoCancel = _autoCancel,
            };
        }
    }
}
