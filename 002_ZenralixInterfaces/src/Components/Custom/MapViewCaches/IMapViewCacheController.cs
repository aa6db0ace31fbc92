/*
 * Reads and writes map view caches kept as JSON strings, either for a whole view or for one record
 * within a view. The getters wrap the string in a ResourceOperationResult, while the updates take
 * the raw JSON.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.MapViewCaches
{
    public interface IMapViewCacheController
    {
        ResourceOperationResult<string> GetCache(int coId, int viewId);
        /// <summary>
        /// ciId together with embeddedCoId narrows the cache to one record.
        /// </summary>
        ResourceOperationResult<string> GetCacheByRecord(int coId, int viewId, int ciId, int embeddedCoId);
        /// <summary>
        /// Получение даты обновления кеша.
        /// Возвращает timestamp в тиках.
        /// </summary>
        /// <param name="viewId">Тип кеша</param>
        long GetCacheSyncTime(int viewId);
        void RemoveExpiredCaches();
        void UpdateCacheByRecord(int viewId, int ciId, int embeddedCoId, string jsonString);
        void UpdateCache(int viewId, string jsonString);
    }
}
