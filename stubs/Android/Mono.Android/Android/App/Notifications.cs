// Stand-in for Mono.Android's notification types: channels, the manager (which hands them to the phone) and
// notifications with their builder.
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public bool CanShowBadge { get; private set; } = true;
        public bool ShouldVibrate { get; private set; }
        public Android.Net.Uri Sound { get; private set; }

        public void SetShowBadge(bool showBadge) => CanShowBadge = showBadge;
        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;

        /// <summary>
        /// The audio attributes are ignored here; Android's channel keeps them with the sound.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Phone.Channels)
                Phone.Channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Phone.Channels)
                return Phone.Channels.TryGetValue(channelId, out var c) ? c : null;
        }

        public void Notify(int id, Notification notification)
        {
            // From Android O a notification on no existing channel is not posted.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O && GetNotificationChannel(notification.ChannelId ?? "") == null)
                return;
            lock (Phone.Notifications)
                Phone.Notifications[id] = notification;
            Phone.Raise("notification", notification);
        }

        public void Cancel(int id)
        {
            lock (Phone.Notifications)
                Phone.Notifications.Remove(id);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public int SmallIcon { get; private set; }
        public bool Ongoing { get; private set; }

        public override string ToString() => $"{ContentTitle}: {ContentText}";

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId)
            {
                _n.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _n.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }

            public Notification Build() => _n;
        }
    }
}
