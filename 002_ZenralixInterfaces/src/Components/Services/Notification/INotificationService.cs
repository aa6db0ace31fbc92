/*
 * Updates notifications, with an optional forcibly flag that defaults to false, and declares an
 * event for new local notification items.
 */
using System;
using Zenralix.Interfaces.Components.Services.Notification.EventsArgs;

namespace Zenralix.Interfaces.Components.Services.Notification;

public interface INotificationService
{
    event EventHandler<CustomLocalNotificationItemsArgs>? NewNotificationsItemsEvent;

    void UpdateNotifications(bool forcibly = false);
}
