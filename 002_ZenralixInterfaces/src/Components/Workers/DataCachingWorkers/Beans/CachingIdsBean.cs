/*
 * Immutable struct grouping an object id, a view id, item ids and a condition string. CiIds keeps
 * the list reference it was given, so later changes to that list show through.
 * default(CachingIdsBean) has null CiIds and Conditions.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Workers.DataCachingWorkers.Beans
{
    public struct CachingIdsBean
    {
        public int CoId { get; }
        public int ViewId { get; }
        public IList<int> CiIds { get; }
        public string Conditions { get; }
        
        public CachingIdsBean(int coId, int viewId, IList<int> ciIds, string conditions)
        {
            CoId = coId;
            ViewId = viewId;
            CiIds = ciIds;
            Conditions = conditions;
        }
    }
}
