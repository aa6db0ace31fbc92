/*
 * Holds one map view of instances as a data contract: its co_id, view_id, sync time and list of
 * map layers. The serializer fills the protected fields named by DataMember, while every property
 * setter throws InvalidOperationException, so callers can only read the values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;

[DataContract]
public class CustomInstanceMapView {
    private const string KeyCoId = "co_id";
    private const string KeyViewId = "view_id";
    private const string KeyMapLayers = "map_layers";
    private const string KeyLastSyncTime = "sync_time";

    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyViewId)]
    protected int _viewId;
    public int ViewId { get => _viewId; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyMapLayers)]
    protected IList<MapLayer> _mapLayers;
    /// <summary>
    /// When the payload has no map_layers key, the field stays null, and the getter then stores and
    /// returns a new empty list.
    /// </summary>
    public IList<MapLayer> MapLayers { get => _mapLayers ?? (_mapLayers = new List<MapLayer>()); set => throw new InvalidOperationException(); }
    
    [DataMember(Name = KeyLastSyncTime)]
    protected long _lastSyncTime;
    public long LastSyncTime { get => _lastSyncTime; set => throw new InvalidOperationException(); }
}
