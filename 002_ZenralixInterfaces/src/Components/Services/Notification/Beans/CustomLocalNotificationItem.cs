/*
 * A plain mutable record for a local notification: identifiers, title, body text, time and an
 * unread flag, all with public setters.
 */
using System;

namespace Zenralix.Interfaces.Components.Services.Notification.Beans;

public class CustomLocalNotificationItem
{
    public string NotificationId { get; set; }
    
    public string MessageId { get; set; }
    
    public string Title { get; set; }
    
    public string Text { get; set; }
    
    public DateTime Time { get; set; }
    
    public bool Unread { get; set; }
}
