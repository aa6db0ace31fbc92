using System.Threading;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Components.Services.Notification.EventsArgs;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Services.Notification.Standard;

/// <summary>
/// Fetches the notifications the server has not delivered yet through the notification
/// controller (which stores them) and raises one item per message when there are new ones.
/// Notifications older than the storage period (hours) are dropped first.
/// </summary>
public class NotificationService : INotificationService
{
    private const int MilliSecsPerMinute = 60000;
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NotificationService>();

    private readonly ICustomInstanceNotificationController _notificationController;
    private readonly INotificationsSettings _notificationsSettings;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly object _locker = new();
    private long _lastUpdateTicks;

    public NotificationService(ICustomInstanceNotificationController notificationController,
        INotificationsSettings notificationsSettings, IServerTimeProviderReadOnly serverTimeProvider)
    {
        _notificationController = notificationController;
        _notificationsSettings = notificationsSettings;
        _serverTimeProvider = serverTimeProvider;
    }

    public event EventHandler<CustomLocalNotificationItemsArgs>? NewNotificationsItemsEvent;

    /// <summary>
    /// Skipped while another update runs and, unless forced, when the last one ran within half the
    /// update interval (so a forced refresh is not followed at once by a scheduled one).
    /// </summary>
    public void UpdateNotifications(bool forcibly = false)
    {
        if (!Monitor.TryEnter(_locker))
        {
            return;
        }

        try
        {
            var now = Environment.TickCount64;
            if (!forcibly && _lastUpdateTicks != 0 &&
                now - _lastUpdateTicks < _notificationsSettings.UpdateInterval * (MilliSecsPerMinute / 2))
            {
                return;
            }

            _lastUpdateTicks = now;
            _notificationController.RemoveOldNotifications(TimeSpan.FromHours(_notificationsSettings.StoragePeriod).Ticks);
            var time = _serverTimeProvider.CurrentTime;
            var items = _notificationController.GetNewNotifications()
                .SelectMany(notification => notification.Messages.Select(message => new CustomLocalNotificationItem
                {
                    NotificationId = notification.Id,
                    MessageId = message.Guid,
                    Title = message.Title,
                    Text = message.Text,
                    Time = time,
                    Unread = message.Status == NotificationStatus.Unread
                }))
                .ToList();
            if (items.Count > 0)
            {
                NewNotificationsItemsEvent?.Invoke(this, new CustomLocalNotificationItemsArgs(items));
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Updating notifications failed: {e.Message}", e);
        }
        finally
        {
            Monitor.Exit(_locker);
        }
    }
}
