/*
 * Pairs a co id with a list of ci ids; copies of this struct share the same list.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;

public struct QuickCachingIdsData {
    public int CoId { get; set; }
    public IList<int> CiIds { get; set; }

    public QuickCachingIdsData(int coId, IList<int> ciIds) {
        CoId = coId;
        CiIds = ciIds;
    }
}
