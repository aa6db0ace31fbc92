/*
 * Mutable record of one notification: its id, the view and object ids it refers to, a title and a
 * text.
 */
namespace Zenralix.Interfaces.Presenters.Notification.Beans
{
    public class NotificationItem
    {
        public int Id { get; set; }
        public int ViewId { get; set; }
        public int CoId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
