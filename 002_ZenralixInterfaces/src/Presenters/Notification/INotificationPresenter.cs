/*
 * Declares a notifications presenter: UpdateNotifications returns the current items,
 * GetNewNotificationsEvent pushes new ones, and notifications are cleared per view or per record
 * instance.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.Notification.Beans;
using Zenralix.Interfaces.Presenters.Notification.EventsArgs;

namespace Zenralix.Interfaces.Presenters.Notification
{
    public interface INotificationPresenter
    {
        event EventHandler<NotificationItemsArgs> GetNewNotificationsEvent; 
            
        IList<NotificationItem> UpdateNotifications();
        void ClearNotifications(int coId, int viewId);
        void ClearNotification(int coId, int viewId, int instanceId);

        /// <summary>
        /// Counted per object and view pair.
        /// </summary>
        int GetInstanceNotificationsCountBy(int coId, int viewId);
    }
}
