/*
 * Writable notification model over the read-only one. Record read marks are scoped by coId and
 * viewId and removal by coId, while message read marks return a bool like the DAO's SetReadFor.
 */
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;

public interface ICustomInstanceNotificationModel : ICustomInstanceNotificationModelReadOnly {
	void SetInstanceNotifications(IList<CustomInstanceNotification> notifications);
	
	void SetReadNotifiedInstancesBy(int coId, int viewId);
	
	void SetReadNotifiedInstanceBy(int coId, int viewId, int ciId);

	void RemoveInstanceNotifications(int coId);

	bool SetReadFor(string notificationId, string messageId);

	bool SetReadFor(Dictionary<string, IList<string>> messagesIds);

	void RemoveOldNotifications(long ticks);
}
