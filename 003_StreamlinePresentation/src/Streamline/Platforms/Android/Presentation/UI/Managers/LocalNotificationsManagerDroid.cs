using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Interfaces;
using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.Services.Notification.Beans;

namespace Streamline.Platforms.Android.Presentation.UI.Managers;

/// <summary>
/// Shows a local notification while the app is in the foreground: the phone vibrates, the sound
/// callback (given for the first item of a batch) plays, and the item appears over the app. The
/// drop-down notification panel is not available here, so the item is shown as the app's in-app
/// toast, with its title on the first line.
/// </summary>
public class LocalNotificationsManagerDroid : ILocalNotificationsManager
{
    private const long VibrationDurationMs = 500;
    private readonly IDeviceManager _deviceManager;

    public LocalNotificationsManagerDroid(IDeviceManager deviceManager)
    {
        _deviceManager = deviceManager;
    }

    public void ShowLocalNotification(CustomLocalNotificationItem item, Action playNotificationSound = null)
    {
        if (item == null)
            return;

        _deviceManager.Vibrate(VibrationDurationMs);
        playNotificationSound?.Invoke();

        var message = string.IsNullOrEmpty(item.Title) ? item.Text : $"{item.Title}\n{item.Text}";
        _ = ToastService.ShowInfoAsync(message ?? string.Empty);
    }
}
