/*
 * Notification settings: integer storage period, update interval and toast duration, a sound
 * switch, and a ringtone string.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface INotificationsSettings
    {
        int StoragePeriod { get; set; }

        int UpdateInterval { get; set; }

        int ToastDuration { get; set; }

        bool NotificationsSoundEnabled { get; set; }

        string NotificationsRingtone { get; set; }
    }
}
