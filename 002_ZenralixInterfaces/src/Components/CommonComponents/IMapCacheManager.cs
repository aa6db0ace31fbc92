/*
 * Downloads map areas either around one point or between north-east and south-west corners. It
 * raises events for completion and for errors, and returns cache capacity and current usage as
 * longs.
 */
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using System;

namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IMapCacheManager
    {
        event EventHandler CachingCompletedEvent;

        event EventHandler CachingErrorEvent;

        void DownloadArea(LocationPoint location);

        void DownloadArea(LocationPoint northEast, LocationPoint southWest);

        long CacheCapacity();

        long CurrentCacheUsage();

        void ClearCache();
    }
}
