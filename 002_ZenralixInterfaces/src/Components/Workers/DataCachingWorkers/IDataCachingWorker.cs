/*
 * Contract for caching data locally and sizing that cache. Caching can be started with no
 * arguments, for a map area given by two corner points, for a single location, or for an explicit
 * list of CachingIdsBean entries. The GetNecessaryAmountMemory overloads take the same inputs and
 * return a long, so space can be estimated before caching. CacheDataCompleteEvent reports
 * completion with a string payload, and ShowError is a settable callback for error text.
 */
using System.Collections.Generic;

using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Workers.DataCachingWorkers.Beans;
using System;

namespace Zenralix.Interfaces.Components.Workers.DataCachingWorkers
{
    public interface IDataCachingWorker
    {
        event EventHandler<StringEventArgs> CacheDataCompleteEvent;

        Action<string> ShowError { get; set; }

        void CacheData();
        
        /// <summary>
        /// The name argument travels with the explicit list; the area and location overloads take
        /// none.
        /// </summary>
        void CacheData(IList<CachingIdsBean> instancesForCache, string name);

        /// <summary>
        /// The area is given by two opposite corners, north-east first, then south-west.
        /// GetNecessaryAmountMemory and GetDataForCacheSync use the same order.
        /// </summary>
        IList<CachingIdsBean> CacheDataSync(LocationPoint northEast, LocationPoint southWest);

        void CacheDataSync(LocationPoint location);
        
        IList<CachingIdsBean> CacheDataSync();

        long GetNecessaryAmountMemory(LocationPoint northEast, LocationPoint southWest);

        long GetNecessaryAmountMemory(LocationPoint location);
        long GetNecessaryAmountMemory(IList<CachingIdsBean> cacheIdsData);

        /// <summary>
        /// Sizes by a plain instance count rather than by ids or area.
        /// </summary>
        long GetAmountMemory(int instancesCount);

        /// <summary>
        /// Takes and returns CachingIdsBean lists, so the result can be passed on to
        /// DeleteCacheData or to the list-based memory estimate.
        /// </summary>
        IList<CachingIdsBean> UpdateCache(IList<CachingIdsBean> cacheIdsData);

        void DeleteCacheData(IList<CachingIdsBean> list);

        IList<CachingIdsBean> GetDataForCacheSync(LocationPoint northEast, LocationPoint southWest);
    }
}
