/*
 * Turns the controller's new instance notifications into one display item per message, raises
 * GetNewNotificationsEvent when any were produced, and returns the same list to the caller.
 * Clearing and counting pass straight through to the same controller, keyed by CoId and ViewId,
 * plus an instance id for a single clear. UpdateNotifications never throws: any failure is logged
 * and an empty list is returned.
 */
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.Notification;
using Zenralix.Interfaces.Presenters.Notification.Beans;
using Zenralix.Interfaces.Presenters.Notification.EventsArgs;
 
namespace Zenralix.Implementations.Presenters.Notification.Standard;

public class NotificationPresenterStandard : INotificationPresenter
{
    /// <summary>
    /// One logger is shared by all instances of this presenter.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NotificationPresenterStandard>();
    private readonly ICustomInstanceNotificationController _notificationController;

    public NotificationPresenterStandard(ICustomInstanceNotificationController notificationController)
    {
        _notificationController = notificationController;
    }

    public event EventHandler<NotificationItemsArgs>? GetNewNotificationsEvent;

    public IList<NotificationItem> UpdateNotifications()
    {
        try
        {
            // The controller result is enumerated once, by the ToList call below.
            var getNotificationsAsync = _notificationController.GetNewNotifications();

            var notifications = new List<NotificationItem>();
            // Ids are random non-negative ints, not taken from the source data, so the same
            // message gets a different Id on each UpdateNotifications call.
            var random = new Random();
            // Flattens items by message: two items with 3 and 0 messages give 3 entries, all
            // carrying the first item's CoId and ViewId; an item with no messages adds nothing.
            getNotificationsAsync.ToList().ForEach(item =>
            {
                item.Messages.ToList().ForEach(message =>
                {
                    notifications.Add(new NotificationItem
                    {
                        Id = random.Next(),
                        CoId = item.CoId,
                        ViewId = item.ViewId,
                        Text = message.Text
                    });
                });
            });

            // Subscribers are only told about non-empty results; an empty refresh raises no event.
            if (notifications.Count > 0)
            {
                RaiseGetNotificationsItemsEvent(new NotificationItemsArgs(notifications));
            }

            return notifications;
        }
        catch (Exception e)
        {
            // After a failure no event is raised, and any items built before the exception are
            // dropped.
            Logger.Error($"{e.Message} {e.StackTrace}", e);
            return new List<NotificationItem>();
        }
    }

    public void ClearNotifications(int coId, int viewId)
    {
        _notificationController.SetReadNotifiedInstancesBy(coId, viewId);
    }

    public void ClearNotification(int coId, int viewId, int instanceId)
    {
        _notificationController.SetReadNotifiedInstanceBy(coId, viewId, instanceId);
    }

    public int GetInstanceNotificationsCountBy(int coId, int viewId)
    {
        return _notificationController.GetInstanceNotificationsCountBy(coId, viewId);
    }

    private void RaiseGetNotificationsItemsEvent(NotificationItemsArgs args)
    {
        GetNewNotificationsEvent?.Invoke(this, args);
    }
}
