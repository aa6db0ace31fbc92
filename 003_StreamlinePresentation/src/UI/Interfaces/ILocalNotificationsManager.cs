using Zenralix.Interfaces.Components.Services.Notification.Beans;

namespace Streamline.Presentation.UI.Interfaces;

/// <summary>
/// Raises a phone notification for a single local notification item.
/// </summary>
public interface ILocalNotificationsManager
{
	/// <summary>
	/// Shows platform's notification with vibro.
	/// </summary>
	void ShowLocalNotification( CustomLocalNotificationItem item, Action playNotificationSound = null );
}
