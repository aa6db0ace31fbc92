/*
 * Immutable pair of a custom object id and a view id.
 */
namespace Zenralix.Implementations.Presenters.CalendarPresenters.Standard
{
    public class ChildIds
    {
        public ChildIds(int coId, int viewId)
        {
            CoId = coId;
            ViewId = viewId;
        }

        public int CoId { get; }
        public int ViewId { get; }
    }
}
