using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Controllers;

/// <summary>
/// Map views of records (the old map): the layers of a view grouped and sorted by the server,
/// kept per object, view, conditions and map layers key. The diff sync sends the hash of the
/// stored state and merges the answer: points of deleted layers' ids are removed, updated groups
/// replace the points with the same ids and add the new ones. Without a stored state (or in the
/// full sync) no hash is sent and the answer is the whole view. Area, layer and search requests
/// are online only.
/// </summary>
public class CustomInstanceMapViewControllerStandard : ICustomInstanceMapViewController
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceMapViewControllerStandard>();
    private const string HttpParams = "params";
    private const string HttpCommandMapView = "custom_instances/views/map";
    private const string HttpCommandMapGroups = "custom_instances/views/map/groups";
    private const string HttpCommandMapLayers = "custom_instances/views/map/layers";
    private const string HttpCommandMapSearch = "custom_instances/views/map/search";

    private readonly ICustomInstanceMapViewModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    public CustomInstanceMapViewControllerStandard(ICustomInstanceMapViewModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder,
        IServerTimeProviderReadOnly serverTimeProvider)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _serverTimeProvider = serverTimeProvider;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public CustomInstanceMapView? GetLocalBy(int coId, int viewId)
    {
        return _model.GetBy(coId, viewId);
    }

    public void CreateOrUpdate(int coId, int viewId, DateTime lastSyncTime, IList<MapLayer> mapLayers)
    {
        // lastSyncTime is stored as ticks.
        _model.Set(new CustomInstanceMapViewStandard(coId, viewId, mapLayers, lastSyncTime.Ticks));
    }

    /// <summary>
    /// Puts the given layers (as drawn, e.g. with their points' statuses) back into the stored
    /// groups by layer name; layers no group holds go to a group named after their Group.
    /// </summary>
    public void UpdateLocalSorted(int coId, int viewId, string conditions, string mapLayers, IList<MapLayer> layers)
    {
        // With no stored sorted view, every layer goes to the groups built from Group below.
        var stored = _model.GetSortedBy(coId, viewId, conditions, mapLayers);
        var groups = new List<MapGroup>();
        var placed = new HashSet<MapLayer>();
        foreach (var group in stored?.Groups ?? new List<MapGroup>())
        {
            var names = (group.Layers ?? new List<MapLayer>()).Select(x => x.Name).ToList();
            // A layer goes to the first stored group that lists its name. The set stops later
            // groups with the same name from taking it again.
            var groupLayers = layers.Where(x => names.Contains(x.Name) && !placed.Contains(x)).ToList();
            groupLayers.ForEach(x => placed.Add(x));
            // Stored groups are kept even when none of the given layers match them; they get an
            // empty layer list.
            groups.Add(new MapGroup(group.Name, group.Order, groupLayers));
        }

        // A null Group is grouped under the empty name.
        foreach (var rest in layers.Where(x => !placed.Contains(x)).GroupBy(x => x.Group ?? string.Empty))
        {
            // New groups are numbered after those already in the list. With three groups present,
            // the next ones get order 3, then 4.
            groups.Add(new MapGroup(rest.Key, groups.Count, rest.ToList()));
        }

        // The stored hash and last sync time are kept, so a later diff sync still sends the old
        // hash. With nothing stored, the hash is null and the time is 0.
        _model.Set(coId, viewId, conditions, mapLayers, new CustomInstanceMapViewSortedStandard(coId, viewId,
            conditions, mapLayers, stored?.Hash, groups, stored?.LastSyncTime ?? 0));
    }

    public IList<MapLayer>? GetMapLayersSyncDeprecated(int coId, int viewId, string conditions, string mapLayers,
        MapPointParams northEast, MapPointParams southWest)
    {
        var reply = Perform(HttpCommandMapLayers, CreateParameters(coId, viewId, conditions, mapLayers, northEast, southWest));
        // Null for any reply that is not Ok.
        return reply.Status == NetOperation.Ok ? reply.GetParsData<List<MapLayer>>() : null;
    }

    public IList<MapGroup>? GetMapGroupsSync(int coId, int viewId, string conditions, string mapLayers,
        MapPointParams northEast, MapPointParams southWest)
    {
        var reply = Perform(HttpCommandMapGroups, CreateParameters(coId, viewId, conditions, mapLayers, northEast, southWest));
        return reply.Status == NetOperation.Ok ? reply.GetParsData<List<MapGroup>>() : null;
    }

    /// <summary>
    /// Asks for the whole view (no hash) and stores it as the sorted view and as the view's layers.
    /// </summary>
    public ResourceOperationResult SyncMapSortedFullSync(int coId, int viewId, string? conditions = null,
        string? mapLayers = null)
    {
        // Null conditions and mapLayers become empty strings, so the view is stored under empty
        // strings.
        return Sync(coId, viewId, conditions ?? string.Empty, mapLayers ?? string.Empty, null);
    }

    public ResourceOperationResult SyncMapSortedDiffSync(int coId, int viewId, string conditions, string mapLayers)
    {
        // The stored state supplies the hash to send and the groups the answer is merged into.
        return Sync(coId, viewId, conditions, mapLayers, _model.GetSortedBy(coId, viewId, conditions, mapLayers));
    }

    public CustomInstanceMapViewSorted? GetLocalSortedBy(int coId, int viewId, string conditions, string mapLayers)
    {
        return _model.GetSortedBy(coId, viewId, conditions, mapLayers);
    }

    public IList<MapGroup>? SearchOnMap(int coId, int viewId, string conditions, string mapLayers, string query,
        int limit, int offset, IList<MapGroup> groups)
    {
        return SearchOnMap(coId, viewId, conditions, mapLayers, query, limit, offset, groups, null);
    }

    /// <summary>
    /// Searches the layers of the given groups; with visible layers (names or aliases) given, only
    /// those layers.
    /// </summary>
    public IList<MapGroup>? SearchOnMap(int coId, int viewId, string conditions, string mapLayers, string query,
        int limit, int offset, IList<MapGroup> groups, IList<string> visibleLayers)
    {
        var parameters = CreateParameters(coId, viewId, conditions, mapLayers, null, null);
        parameters.Query = query;
        parameters.Limit = limit;
        parameters.Offset = offset;
        // A null visibleLayers keeps every layer. A layer can match by name or alias but is always
        // sent by name. Groups left with no layers are not sent.
        parameters.Layers = (groups ?? new List<MapGroup>()).Select(group => new SelectedMapGroup
        {
            Group = group.Name,
            Layers = (group.Layers ?? new List<MapLayer>())
                .Where(x => visibleLayers == null || visibleLayers.Contains(x.Name) || visibleLayers.Contains(x.Alias))
                .Select(x => x.Name).ToList()
        }).Where(x => x.Layers.Count > 0).ToList();

        var reply = Perform(HttpCommandMapSearch, parameters);
        return reply.Status == NetOperation.Ok ? reply.GetParsData<List<MapGroup>>() : null;
    }

    private ResourceOperationResult Sync(int coId, int viewId, string conditions, string mapLayers,
        CustomInstanceMapViewSorted? stored)
    {
        var parameters = CreateParameters(coId, viewId, conditions, mapLayers, null, null);
        // A null hash asks the server for the whole view.
        parameters.Hash = stored?.Hash;
        var reply = Perform(HttpCommandMapView, parameters);
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Offline or NetOperation.Unavailable => ResourceAccess.NotAvailable,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        if (status == ResourceAccess.Ok)
        {
            var diff = reply.GetParsData<MapViewDiff>() ?? new MapViewDiff();
            var now = _serverTimeProvider.CurrentTime;
            // Without a stored hash the answer is the whole view, so stored groups are ignored and
            // the merge starts from an empty list.
            var groups = Merge(stored?.Hash == null ? new List<MapGroup>() : stored.Groups, diff);
            _model.Set(coId, viewId, conditions, mapLayers, new CustomInstanceMapViewSortedStandard(coId, viewId,
                conditions, mapLayers, diff.Hash, groups, now.Ticks));
            // The full sync always rewrites the view's layers. The diff sync writes them only when
            // no sorted state was stored.
            if (stored == null)
            {
                CreateOrUpdate(coId, viewId, now, groups.SelectMany(x => x.Layers ?? new List<MapLayer>()).ToList());
            }
        }

        var result = new ResourceOperationResult(reply.Id, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    /// <summary>
    /// The stored groups with the deleted points removed (by layer resource and point id) and the
    /// updated groups merged in by group and layer name.
    /// </summary>
    private static List<MapGroup> Merge(IList<MapGroup> stored, MapViewDiff diff)
    {
        // The group list and each group's layer list are copied, so the Add calls below do not
        // grow the stored lists.
        var groups = stored.Select(g => new MapGroup(g.Name, g.Order, (g.Layers ?? new List<MapLayer>()).ToList())).ToList();
        foreach (var deleted in diff.ForDelete ?? new List<MapLayerShort>())
        {
            var ids = deleted.Points ?? new List<int>();
            // Deleted points are matched by layer resource and point id across all groups. Layers
            // without points are skipped.
            foreach (var layer in groups.SelectMany(g => g.Layers).Where(l => l.Resource == deleted.Resource && l.Points != null))
            {
                layer.Points = layer.Points.Where(p => !ids.Contains(p.Id)).ToList();
            }
        }

        foreach (var updated in diff.ForUpdate ?? new List<MapGroup>())
        {
            // Groups are matched by name. An unknown group is appended with its own order and
            // layers.
            var group = groups.FirstOrDefault(g => g.Name == updated.Name);
            if (group == null)
            {
                groups.Add(new MapGroup(updated.Name, updated.Order, (updated.Layers ?? new List<MapLayer>()).ToList()));
                continue;
            }

            foreach (var layer in updated.Layers ?? new List<MapLayer>())
            {
                // Layers are matched by name. A layer not found is appended to the group.
                var index = group.Layers.ToList().FindIndex(l => l.Name == layer.Name);
                if (index < 0)
                {
                    group.Layers.Add(layer);
                    continue;
                }

                // A point with an existing id replaces the old one at the end of the list, and new
                // ids are appended. For example, stored ids 1, 2, 3 updated with 2, 4 give 1, 3,
                // 2, 4.
                var points = (group.Layers[index].Points ?? new List<MapPoint>()).ToList();
                foreach (var point in layer.Points ?? new List<MapPoint>())
                {
                    points.RemoveAll(p => p.Id == point.Id);
                    points.Add(point);
                }

                // The updated layer takes the stored layer's place with the merged points. It
                // keeps the stored Data when the update has none.
                layer.Points = points;
                layer.Data ??= group.Layers[index].Data;
                group.Layers[index] = layer;
            }
        }

        // OrderBy is stable, so groups with equal Order keep their list order.
        return groups.OrderBy(g => g.Order).ToList();
    }

    private static SyncMapArea CreateParameters(int coId, int viewId, string conditions, string mapLayers,
        MapPointParams northEast, MapPointParams southWest)
    {
        return new SyncMapArea
        {
            CoId = coId,
            ViewId = viewId,
            Conditions = conditions,
            MapLayers = mapLayers,
            NorthEast = northEast,
            SouthWest = southWest
        };
    }

    private IReply Perform(string command, SyncMapArea parameters)
    {
        Logger.Debug($"Perform {command}: co {parameters.CoId}, view {parameters.ViewId}");
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _requestParserBuilder.Build();
        requestData.AddHttpParams(HttpParams, parameters);
        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread until the reply arrives, including for the online-only area,
        // layer and search requests.
        task.Wait();
        return task.Result;
    }
}
