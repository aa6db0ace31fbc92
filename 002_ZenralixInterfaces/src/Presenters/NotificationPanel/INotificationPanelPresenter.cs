/*
 * Declares the notification panel presenter. Data is built on request or pushed through
 * NewDataEvent, and settable delegates show spinners, empty-table and plain messages and open a
 * map, view or form for a selected notification.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Components.Services.Notification.EventsArgs;

namespace Zenralix.Interfaces.Presenters.NotificationPanel
{
    public interface INotificationPanelPresenter
    {
        event EventHandler<CustomLocalNotificationItemsArgs> NewDataEvent;

        Action<string> ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowEmptyTableMessage { get; set; }
        Action HideEmptyTableMessage { get; set; }
        Action<string> ShowMessage { get; set; }
        Action<int, int> OpenMap { get; set; }
        Action<int, int> OpenView { get; set; }
        Action<int, int, int> OpenForm { get; set; }

        string RingtoneName { get; }

        IList<CustomLocalNotificationItem> RequestToBuildData();
        void RequestNewData();
        /// <summary>
        /// Takes both a notification id and a message id, as SetReadFor does, so one message within
        /// a notification can be addressed.
        /// </summary>
        void OnNotificationSelected(string notificationId, string messageId);

        void SetReadFor(string notificationId, string messageId);
    }
}
