/*
 * Groups a CoId, a view id, a list of CiIds and optional condition text for caching. The
 * constructor stores the list reference and does not copy it.
 */
namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans
{
    public struct CachingIdsData
    {
        public int CoId { get; set; }

        public int ViewId { get; set; }

        public IList<int> CiIds { get; set; }

        public string? Conditions { get; set; }

        public CachingIdsData(int coId, int viewId, IList<int> ciIds, string conditions)
        {
            CoId = coId;
            ViewId = viewId;
            CiIds = ciIds;
            Conditions = conditions;
        }
    }
}
