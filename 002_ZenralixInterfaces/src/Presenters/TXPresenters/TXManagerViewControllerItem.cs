/*
 * Tracks one transfer row for display. Progress, IsError and IsComplete can change, while Id and
 * Heading are fixed. The parameterless constructor leaves Id at 0 and Heading null.
 */
namespace Zenralix.Interfaces.Presenters.TXPresenters
{
    public class TXManagerViewControllerItem
    {
        public TXManagerViewControllerItem()
        {
        }

        public TXManagerViewControllerItem(string heading, int id)
        {
            Heading = heading;
            Id = id;
        }

        public int Id { get; }
        public string Heading { get; }

        public float Progress { get; set; }

        public bool IsError { get; set; }

        public bool IsComplete { get; set; }
    }
}
