using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;
using Zenralix.Interfaces.Components.Services.Notification.Beans;

namespace Streamline.Presentation.UI.ViewModels.Beans
{
    /// <summary>
    /// Client-side wrapper used in the notifications list to display the notifications
    /// more conveniently. Encapsulates extra properties and logic for the list items.
    /// </summary>
    public partial class NotificationItemViewModel : ObservableObject
    {
        private readonly CustomLocalNotificationItem _notificationItem;

        /// <summary>
        /// Copied once from the item. Later changes on either side are not mirrored.
        /// </summary>
        [ObservableProperty] private bool _unread;

        /// <summary>
        /// Forwards the updates of the item to the other elements dependent on this property.
        /// </summary>
        partial void OnUnreadChanged(bool value)
        {
            // The three colors derive from Unread, so each needs its own notification.
            OnPropertyChanged(nameof(TitleColor));
            OnPropertyChanged(nameof(TextColor));
            OnPropertyChanged(nameof(TimeColor));
        }

        [ObservableProperty] private string _formattedTime;
        
        private static readonly Color UnreadColor = Color.FromArgb("#333333");

        public NotificationItemViewModel(CustomLocalNotificationItem notificationItem)
        {
            _notificationItem = notificationItem;
            // Assigns the field, so no change event fires and OnUnreadChanged does not run here.
            _unread = notificationItem.Unread;
        }
        
        public string NotificationId => _notificationItem.NotificationId;

        public string MessageId => _notificationItem.MessageId;

        public string Title => _notificationItem.Title;

        public string Text => _notificationItem.Text;

        public DateTime Time => _notificationItem.Time;

        public Color TitleColor => Unread ? UnreadColor : Colors.LightGray;

        public Color TextColor => Unread ? UnreadColor : Colors.LightGray;

        /// <summary>
        /// Unread time uses dark gray rather than UnreadColor. Read items are all light gray.
        /// </summary>
        public Color TimeColor => Unread ? Colors.DarkGray : Colors.LightGray;
    }
}
