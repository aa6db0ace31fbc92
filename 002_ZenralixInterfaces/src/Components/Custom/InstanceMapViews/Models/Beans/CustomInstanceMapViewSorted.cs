/*
 * Carries a map view whose layers arrive already split into ordered groups, along with a hash, the
 * conditions and the sync time. As in CustomInstanceMapView, the serializer writes the protected
 * fields named by DataMember, and each property setter throws. Values therefore come only from
 * deserialization or from derived classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;

[DataContract]
public class CustomInstanceMapViewSorted {
    private const string KeyHash = "hash";
    private const string KeyData = "data";
    private const string KeyCoId = "co_id";
    private const string KeyViewId = "view_id";
    private const string KeyConditions = "conditions";
    private const string KeyMapLayers = "map_layers";
    private const string KeyLastSyncTime = "sync_time";

    [DataMember(Name = KeyHash)]
    protected string _hash;
    public string Hash { get => _hash; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyData)]
    protected IList<MapGroup> _groups;
    /// <summary>
    /// Groups are read from the data key. When that key is missing, the getter stores an empty
    /// list, so callers can iterate without a null check.
    /// </summary>
    public IList<MapGroup> Groups { get => _groups ?? (_groups = new List<MapGroup>()); set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyViewId)]
    protected int _viewId;
    public int ViewId { get => _viewId; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyConditions)]
    protected string _conditions;
    public string Conditions { get => _conditions; set => throw new InvalidOperationException(); }

    /// <summary>
    /// Unlike in CustomInstanceMapView, map_layers is kept here as a raw string and not as a list
    /// of MapLayer.
    /// </summary>
    [DataMember(Name = KeyMapLayers)]
    protected string _mapLayers;
    public string MapLayers { get => _mapLayers; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyLastSyncTime)]
    protected long _lastSyncTime;
    public long LastSyncTime { get => _lastSyncTime; set => throw new InvalidOperationException(); }
}
