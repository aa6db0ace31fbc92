// Stand-in for Android.App: the application object with its context, the activity MAUI shows
// the app in, and the system notification manager with its channels. Posted notifications are
// kept in the manager's list, where the phone's status bar would show them.
using System.Collections.Generic;

namespace Android.App
{
    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    /// <summary>
    /// The screen the app is shown in; like MAUI's MauiAppCompatActivity it owns a lifecycle,
    /// whose state says whether the app is in the foreground (Resumed).
    /// </summary>
    public class Activity : Android.Content.Context, AndroidX.Lifecycle.ILifecycleOwner
    {
        public AndroidX.Lifecycle.Lifecycle Lifecycle { get; } = new AndroidX.Lifecycle.Lifecycle();
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class NotificationChannel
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

        public bool LightsEnabled { get; private set; }

        public bool VibrationEnabled { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;

        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;
    }

    public class Notification
    {
        public string ChannelId { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public int SmallIcon { get; set; }

        public bool AutoCancel { get; set; }

        public int Priority { get; set; }

        public int Defaults { get; set; }

        public Android.Net.Uri Sound { get; set; }
    }

    public class NotificationManager
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new();
        private readonly Dictionary<int, Notification> _active = new();

        /// <summary>
        /// Creating a channel whose id exists already keeps the existing one, as on Android.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
                _channels.TryAdd(channel.Id, channel);
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        /// <summary>
        /// A notification posted under an id in use replaces the one shown under it.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_active)
                _active[id] = notification;
        }

        public IList<Notification> GetActiveNotifications()
        {
            lock (_active)
                return new List<Notification>(_active.Values);
        }
    }
}
