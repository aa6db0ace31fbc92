/*
 * Read-only notification queries by coId with or without viewId, by a list of notification ids, or
 * all at once. It also offers a single message lookup that may return null and a count of unread
 * notifications.
 */
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;

public interface ICustomInstanceNotificationModelReadOnly {
	IList<CustomInstanceNotification> GetInstanceNotificationsBy(int coId, int viewId);
	
	IList<CustomInstanceNotification> GetInstanceNotificationsBy(int coId);

	NotificationMessage? GetNotificationMessageBy(string notificationId, string messageId);

	IList<CustomInstanceNotification> GetInstanceNotificationsBy(IList<string> notificationIds);

	IList<CustomInstanceNotification> GetNotifications();

	int GetUnreadNotificationsCount();
}
