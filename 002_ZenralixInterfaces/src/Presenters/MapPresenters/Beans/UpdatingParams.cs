/*
 * Bundles the inputs for one map update: a MapState, object, instance and view ids, a list of
 * object ids, filter conditions, layer names and a bounding box given by its north-east and
 * south-west corner coordinates. Each public constructor covers one kind of request and forwards
 * to the private constructor, which fills whatever that constructor does not take with defaults: 0
 * for ids and coordinates, an empty list for CoIds and empty strings for text. All properties have
 * private setters, so a value cannot change after it is built.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.MapPresenters.Beans;

public class UpdatingParams
{
    public MapState State { get; private set; }
    public int CoId { get; private set; }
    public int CiId { get; private set; }
    public int ViewId { get; private set; }
    public IList<int> CoIds { get; private set; }
    public string Conditions { get; private set; }
    public string MapLayers { get; private set; }
    public double NeLat { get; private set; }
    public double NeLon { get; private set; }
    public double SwLat { get; private set; }
    public double SwLon { get; private set; }

    /// <summary>
    /// This is the only place where properties are assigned, and every public constructor passes
    /// through here. A new property must be added here and given a default in each forwarding call.
    /// </summary>
    private UpdatingParams(MapState state,
                    int coId,
                    int ciId,
                    int viewId,
                    IList<int> coIds,
                    string conditions,
                    string mapLayers,
                    double neLat,
                    double neLon,
                    double swLat,
                    double swLon)
    {
        State = state;
        CoId = coId;
        CiId = ciId;
        ViewId = viewId;
        CoIds = coIds;
        Conditions = conditions;
        MapLayers = mapLayers;
        NeLat = neLat;
        NeLon = neLon;
        SwLat = swLat;
        SwLon = swLon;
    }

    /// <summary>
    /// Request by object and view, with conditions and layers but no area. CiId is 0, CoIds is
    /// empty and all four corner coordinates are 0.
    /// </summary>
    public UpdatingParams(MapState state, int coId, int viewId, string conditions, string mapLayers) :
        this(state, coId, 0, viewId, [], conditions, mapLayers, 0, 0, 0, 0)
    {
    }

    /// <summary>
    /// Empty request with state MapState.Nop, zero ids, an empty id list and empty strings.
    /// </summary>
    public UpdatingParams() :
        this(MapState.Nop, default, default, default, [], string.Empty, string.Empty, 0, 0, 0, 0)
    {
    }

    /// <summary>
    /// Request for a set of object ids plus one instance id. CoId and ViewId stay 0, and conditions
    /// and layers are empty.
    /// </summary>
    public UpdatingParams(MapState state, IList<int> coIds, int ciId) :
        this(state, default, ciId, default, coIds, string.Empty, string.Empty, 0, 0, 0, 0)
    {
    }

    /// <summary>
    /// Same as the object-and-view constructor, but it also carries the area as its two corner
    /// points.
    /// </summary>
    public UpdatingParams(MapState state,
                          int coId,
                          int viewId,
                          string conditions,
                          string mapLayers,
                          double neLat,
                          double neLon,
                          double swLat,
                          double swLon) :
        this(state, coId, 0, viewId, [], conditions, mapLayers, neLat, neLon, swLat, swLon)
    {
    }
}
