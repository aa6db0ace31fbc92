/*
 * Declares the presenter for a record map. It has sync methods that fetch an object's view,
 * optionally bounded by north-east and south-west corners, plus lookups for single records and
 * quick search. Output goes through settable delegates for loading, toasts, annotation layers, the
 * title and search results, and GetVisibleInstances lets the presenter ask the host what is on
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using Zenralix.Interfaces.Presenters.MapPresenters.Beans;

namespace Zenralix.Interfaces.Presenters.MapPresenters
{
    public interface IMapPresenter
    {
        Action StartLoading { get; set; }
        Action StopLoading { get; set; }
        Action<string> ShowInfoToast { get; set; }
        
        Action<IList<MapLayer>> DrawAnnotations { get; set; }
        Action<string, long> SetupTitle { get; set; }
        Action StartSearchSpinner { get; set; }
        Action StopSearchSpinner { get; set; }
        Action<IList<MapGroup>, int> UpdateSearchResults { get; set; }

        Func<IList<QuickCachingIdsData>> GetVisibleInstances { get; set; }

        DateTime LastSyncDateTime { get; }
        string QuickSearchHint { get; }

        /// <summary>
        /// The four bounds default to 0.0, so callers may omit them. This variant returns the
        /// layers as an awaited result, while the void variants return nothing.
        /// </summary>
        Task<IList<MapLayer>> SyncAreaSync(int coId, int viewId, string conditions, string mapLayers, double neLat = 0.0, double neLon = 0.0, double swLat = 0.0, double swLon = 0.0);
        /// <summary>
        /// Here conditions and mapLayers default to empty strings, whereas SyncAreaSync and
        /// UpdateArea require them.
        /// </summary>
        void SyncAreaWithPortal(int coId, int viewId, string conditions = "", string mapLayers = "", double neLat = 0.0, double neLon = 0.0, double swLat = 0.0, double swLon = 0.0);
        void SyncAreaWithPortalTwoStages(int coId, int viewId, string conditions = "", string mapLayers = "", double neLat = 0.0, double neLon = 0.0, double swLat = 0.0, double swLon = 0.0);
        void UpdateArea(int coId, int viewId, string conditions, string mapLayers);
        
        Task<Dictionary<string, string>> PrepareCustomInstanceDetails(int coId, int ciId);
        
        bool IsQuickLegendAllowed(int coId, int viewId);
        bool ShowQuickSearch(int coId, int viewId);
        GeoPoint GetRecordCoordinates(int coId, int ciId);
        void DownloadRecordsIfNeed(int zoom);
        bool IsRecordAvailable(int coId, int ciId);
        void ResetActions();
        bool IsRecordChanged(int coId, int ciId);
        /// <summary>
        /// Takes the typed query, the visible layer names and an offset; UpdateSearchResults and
        /// the search spinner delegates are the outputs available to it.
        /// </summary>
        void OnSymbolTyped(string query, IList<string> visibleLayers, int offset);
    }
}
