using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls.Notifications;

/// <summary>
/// Controller interface that allowing to fire some events and work with the notification popup.
/// </summary>
public interface INotificationsPopupController
{
	/// <summary>
	/// An event that should be invoked whenever the popup requires closing.
	/// </summary>
	event EventHandler CloseRequested;

	/// <summary>
	/// Must be invoked when the popup has appeared.
	/// </summary>
	void OnAppearing();
	
	/// <summary>
	/// Must be invoked when the popup has disappeared.
	/// </summary>
	void OnDisappearing();

	/// <summary>
	/// Adds a single local notification to the list the popup shows.
	/// </summary>
	void AddItem(CustomLocalNotificationItem notificationItem);

	/// <summary>
	/// Handles a tap on a displayed notification entry.
	/// </summary>
	void OnItemSelected(NotificationDisplayItem item);

	/// <summary>
	/// Handles an upward swipe on the popup.
	/// </summary>
	void OnSwipeUp();

	/// <summary>
	/// Returns the platform-native view as object, so this contract needs no platform types.
	/// </summary>
	object ToPlatformView();
}
