using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Streamline.Presentation.UI.ViewModels.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Presenters.NotificationPanel;

namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// The in-app drop-down of new notifications: each one added comes on top with its time; tapping
/// one marks it read, opens what it points at and closes the drop-down, a swipe up closes it.
/// </summary>
public partial class NotificationsPopupViewModel : ObservableObject
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NotificationsPopupViewModel>();

    private readonly INotificationPanelPresenter _presenter = MauiProgram.Container.Get<INotificationPanelPresenter>();

    public event EventHandler CloseRequested;

    public ObservableCollection<NotificationDisplayItem> Notifications { get; } = [];

    public void OnAppearing()
    {
        NotificationsViewModel.SetNavigation(_presenter);
    }

    /// <summary>
    /// A closed drop-down starts empty the next time.
    /// </summary>
    public void OnDisappearing()
    {
        MainThread.BeginInvokeOnMainThread(Notifications.Clear);
    }

    public void AddNotification(CustomLocalNotificationItem notificationItem)
    {
        var item = new NotificationDisplayItem(notificationItem) { FormattedTime = NotificationsViewModel.FormatTime(notificationItem.Time) };
        MainThread.BeginInvokeOnMainThread(() => Notifications.Insert(0, item));
    }

    public void SelectNotification(NotificationDisplayItem item)
    {
        if (item == null)
            return;

        CloseRequested?.Invoke(this, EventArgs.Empty);
        Task.Run(() =>
        {
            try
            {
                _presenter.OnNotificationSelected(item.NotificationId, item.MessageId);
            }
            catch (Exception e)
            {
                Logger.Error($"Opening notification {item.NotificationId} failed: {e.Message}", e);
            }
        });
    }

    [RelayCommand]
    private void SwipeUp()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
