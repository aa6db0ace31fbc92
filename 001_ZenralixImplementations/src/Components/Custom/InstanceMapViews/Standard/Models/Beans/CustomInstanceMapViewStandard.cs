using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

namespace Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Beans;

/// <summary>
/// The layers of a map view as stored or as just received.
/// </summary>
public class CustomInstanceMapViewStandard : CustomInstanceMapView
{
    public CustomInstanceMapViewStandard(int coId, int viewId, IList<MapLayer> mapLayers, long lastSyncTime)
    {
        _coId = coId;
        _viewId = viewId;
        _mapLayers = mapLayers;
        _lastSyncTime = lastSyncTime;
    }

    /// <summary>
    /// A null layers column reads as an empty list; the deserializer throws on a null string, so
    /// the fallback keeps rows without layers loadable.
    /// </summary>
    public CustomInstanceMapViewStandard(CustomInstanceMapViewDto dto)
        : this(dto.CoId, dto.ViewId, JsonConvert.DeserializeObject<List<MapLayer>>(dto.MapLayers ?? "[]"), dto.LastSyncTime)
    {
    }
}
