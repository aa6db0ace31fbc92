/*
 * Stores record notifications by string id, listed per custom object, per view or all together,
 * with message lookup and read marking. SetReadFor returns a bool in both forms. The dictionary
 * form maps notification ids to their message ids.
 */
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Dao;

public interface ICustomInstanceNotificationDao {
	void ClearTable();
	
	void Insert(CustomInstanceNotification notification);
	
	CustomInstanceNotification Get(string id);

	IList<CustomInstanceNotification> GetList(int coId, int viewId);
	
	IList<CustomInstanceNotification> GetList(int coId);
	
	void RemoveList(int coId);

	void Remove(string id);

	int CountBy(NotificationStatus status);

	NotificationMessage? GetMessage(string notificationId, string messageId);

	IList<CustomInstanceNotification> GetList();

	bool SetReadFor(string notificationId, string messageId);

	bool SetReadFor(Dictionary<string, IList<string>> messagesIds);

	void RemoveNotificationsBefore(long time);
}
