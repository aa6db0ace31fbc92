using CommunityToolkit.Mvvm.ComponentModel;
using Zenralix.Interfaces.Components.Services.Notification.Beans;

namespace Streamline.Presentation.UI.ViewModels.Beans;

/// <summary>
/// This class is used to create an object that can be displayed in CollectionView in the udc form.
/// </summary>
public partial class NotificationDisplayItem : ObservableObject
{
    /// <summary>
    /// Other properties read through to the wrapped item and raise no change events; only
    /// FormattedTime, set from outside, notifies.
    /// </summary>
    private readonly CustomLocalNotificationItem _notificationItem;
    
    public string NotificationId => _notificationItem.NotificationId;
    
    public string MessageId => _notificationItem.MessageId;

    public string Title => _notificationItem.Title;

    public string Comment => _notificationItem.Text;

    public DateTime Time => _notificationItem.Time;

    [ObservableProperty] private string _formattedTime;

    public NotificationDisplayItem(CustomLocalNotificationItem notificationItem)
    {
        _notificationItem = notificationItem;
    }
}
