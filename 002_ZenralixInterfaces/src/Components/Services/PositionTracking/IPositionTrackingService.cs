/*
 * Sends the device position, either unconditionally or only when needed, and looks up nearby sites
 * as ids or as info items, either the first or default or the full list.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;

namespace Zenralix.Interfaces.Components.Services.PositionTracking;

public interface IPositionTrackingService : IControllerEventHandler
{
    void SendPosition();
    void SendPositionIfNeed();
    int GetFirstNearestSiteIdOrDefault();
    IList<int> NearestSitesIds();
    PositionTrackingSiteInfoItem GetFirstNearestSiteOrDefault();
    IList<PositionTrackingSiteInfoItem> NearestSites();
}
