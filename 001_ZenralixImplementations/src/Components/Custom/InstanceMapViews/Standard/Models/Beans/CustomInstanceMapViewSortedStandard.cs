using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

namespace Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Beans;

/// <summary>
/// A sorted map view (its groups of layers) under the conditions and map layers key it was asked
/// with, with the server's hash of that state.
/// </summary>
public class CustomInstanceMapViewSortedStandard : CustomInstanceMapViewSorted
{
    public CustomInstanceMapViewSortedStandard(int coId, int viewId, string conditions, string mapLayers,
        string hash, IList<MapGroup> groups, long lastSyncTime)
    {
        _coId = coId;
        _viewId = viewId;
        _conditions = conditions ?? string.Empty;
        _mapLayers = mapLayers ?? string.Empty;
        _hash = hash;
        _groups = groups;
        _lastSyncTime = lastSyncTime;
    }

    public CustomInstanceMapViewSortedStandard(CustomInstanceMapViewSortedDto dto)
        : this(dto.CoId, dto.ViewId, dto.Conditions, dto.MapLayers, dto.Hash,
            JsonConvert.DeserializeObject<List<MapGroup>>(dto.Groups ?? "[]"), dto.LastSyncTime)
    {
    }
}
