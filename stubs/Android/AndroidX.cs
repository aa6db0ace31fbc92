// Stand-in for the AndroidX libraries the app calls: the lifecycle of an activity and the
// notification compat builder and manager, which post to the system notification manager.
namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner
    {
        Lifecycle Lifecycle { get; }
    }

    public class Lifecycle
    {
        public State CurrentState { get; set; } = State.Initialized;

        /// <summary>
        /// The lifecycle states in their order; a later state is "at least" an earlier one.
        /// </summary>
        public sealed class State
        {
            public static readonly State Destroyed = new(0);
            public static readonly State Initialized = new(1);
            public static readonly State Created = new(2);
            public static readonly State Started = new(3);
            public static readonly State Resumed = new(4);

            private readonly int _order;

            private State(int order) => _order = order;

            public bool IsAtLeast(State state) => _order >= state._order;
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        private readonly Android.App.NotificationManager _manager;

        private NotificationManagerCompat(Android.App.NotificationManager manager) => _manager = manager;

        public static NotificationManagerCompat From(Android.Content.Context context) =>
            new((Android.App.NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService));

        public void Notify(int id, Android.App.Notification notification) => _manager.Notify(id, notification);
    }

    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;
        public const int DefaultVibrate = 2;

        public class Builder
        {
            private readonly Android.App.Notification _notification = new();

            public Builder(Android.Content.Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }

            public Builder SetContentText(string text) { _notification.Text = text; return this; }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }

            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }

            public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }

            public Builder SetDefaults(int defaults) { _notification.Defaults = defaults; return this; }

            public Builder SetSound(Android.Net.Uri sound) { _notification.Sound = sound; return this; }

            /// <summary>
            /// In this stub Build returns the same notification on every call, so later setters
            /// change it. AndroidX builds a new one each time.
            /// </summary>
            public Android.App.Notification Build() => _notification;
        }
    }
}
