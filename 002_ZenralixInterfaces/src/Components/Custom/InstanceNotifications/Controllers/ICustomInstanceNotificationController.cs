/*
 * Controls notifications about custom object records and handles controller events. It reports new
 * notifications, tracks which records in a view are notified and marks them read, counts
 * notifications per object or per view, and exposes the read-only model.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;

public interface ICustomInstanceNotificationController : IControllerEventHandler {
	IList<CustomInstanceNotification> GetNewNotifications();
	
	IList<NotifiedInstance> GetNotifiedInstancesBy(int coId, int viewId);
	
	bool IsInstanceNotifiedBy(int coId, int viewId, int ciId);
	
	void SetReadNotifiedInstancesBy(int coId, int viewId);
	
	void SetReadNotifiedInstanceBy(int coId, int viewId, int instanceId);
	
	int GetInstanceNotificationsCountBy(int coId, int viewId);
	
	int GetInstanceNotificationsCountBy(int coId);

	ICustomInstanceNotificationModelReadOnly GetModel();

	void SetReadFor(string notificationId, string messageId);

	void SetReadFor(Dictionary<string, IList<string>> messagesIds);

	/// <summary>
	/// Takes a tick count as the cutoff for old notifications.
	/// </summary>
	void RemoveOldNotifications(long ticks);
}
