/*
 * Event arguments carrying a list of notification items. The list reference is stored as passed,
 * and Value has a public setter, so a handler may replace it.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.Notification.Beans;

namespace Zenralix.Interfaces.Presenters.Notification.EventsArgs;


public class NotificationItemsArgs
     : EventArgs
{
    private IList<NotificationItem> _value;

    public IList<NotificationItem> Value
    {
        get => _value;
        set => _value = value;
    }

    public NotificationItemsArgs(IList<NotificationItem> value)
    {
        _value = value;
    }
}
