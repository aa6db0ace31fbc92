/*
 * Event arguments that expose a list of local notification items through a get-only property; the
 * list reference is fixed at construction, but its contents can still change.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Services.Notification.Beans;

namespace Zenralix.Interfaces.Components.Services.Notification.EventsArgs;

public class CustomLocalNotificationItemsArgs : System.EventArgs
{
    public IList<CustomLocalNotificationItem> Value { get; }
    
    public CustomLocalNotificationItemsArgs(IList<CustomLocalNotificationItem> value)
    {
            Value = value;
        }
}
