using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Controllers;

/// <summary>
/// Loads the record ids of grid and related views page by page and keeps them in the view model.
/// A first page (offset 0, or no older-than time) replaces the stored view; a next page is merged
/// into it. Grid replies are a list with one view per asked id; a related reply is one view whose
/// id is the view id.
/// </summary>
public class CustomInstanceViewControllerStandard : ICustomInstanceViewController
{
    /// <summary>
    /// All request parameters travel under this one key.
    /// </summary>
    private const string HttpParams = "params";
    private const string HttpCommandInstanceViews = "custom_instances/views";
    private const string HttpCommandInstanceViewRelated = "custom_instances/views/related";

    private readonly ICustomInstanceViewModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    public CustomInstanceViewControllerStandard(ICustomInstanceViewModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder,
        IRemoteSettingsController remoteSettingsController, IServerTimeProviderReadOnly serverTimeProvider)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _remoteSettingsController = remoteSettingsController;
        _serverTimeProvider = serverTimeProvider;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// Page size where the caller gives none: the server's records-per-packet setting.
    /// </summary>
    private int RecordsLimit => _remoteSettingsController.GetRemoteSettings().CoLimitRecordsForSinglePacket;

    public void SyncRelatedInstanceViewFromServerByTime(int relatedId, int coId, int parentCiId, int parentCoId,
        long timeSec = 0, int groupId = 0)
    {
        // Fire-and-forget: runs the sync version on the thread pool with parentFieldId 0 and drops
        // its result, so callers learn the outcome only from the two events. The other async
        // wrappers behave the same way.
        Task.Run(() => SyncRelatedInstanceViewFromServerByTimeSync(relatedId, coId, parentCiId, parentCoId, 0, timeSec, groupId));
    }

    /// <summary>
    /// timeSec 0 asks for the newest page and replaces the stored view; a later time asks for the
    /// records older than it and merges them.
    /// </summary>
    public ResourceOperationResult SyncRelatedInstanceViewFromServerByTimeSync(long relatedId, int coId,
        int parentCiId, int parentCoId, int parentFieldId = 0, long timeSec = 0, int groupId = 0)
    {
        var parameters = CreateRelatedParameters(relatedId, coId, parentCiId, parentCoId, parentFieldId, groupId, null);
        parameters.Time = timeSec;
        return SyncRelated(parameters, timeSec == 0);
    }

    public void SyncRelatedInstanceViewFromServerByOffset(long relatedId, int coId, int parentCiId, int parentCoId,
        int groupId = 0, string query = null)
    {
        Task.Run(() => SyncRelatedInstanceViewFromServerByOffsetSync(relatedId, coId, parentCiId, parentCoId, 0, groupId, query));
    }

    public ResourceOperationResult SyncRelatedInstanceViewFromServerByOffsetSync(long relatedId, int coId,
        int parentCiId, int parentCoId, int parentFieldId = 0, int groupId = 0, string query = null)
    {
        // Always a first page, so the stored related view is replaced, never merged.
        return SyncRelated(CreateRelatedParameters(relatedId, coId, parentCiId, parentCoId, parentFieldId, groupId, query), true);
    }

    public void SyncNextRelatedInstanceViewFromServerByOffset(int id, int coId, int parentCiId, int parentCoId,
        int offset, int groupId = 0)
    {
        Task.Run(() => SyncNextRelatedInstanceViewFromServerByOffsetSync(id, coId, parentCiId, parentCoId, 0, offset, groupId));
    }

    public ResourceOperationResult SyncNextRelatedInstanceViewFromServerByOffsetSync(long id, int coId,
        int parentCiId, int parentCoId, int parentFieldId, int offset, int groupId = 0, string query = null)
    {
        var parameters = CreateRelatedParameters(id, coId, parentCiId, parentCoId, parentFieldId, groupId, query);
        parameters.Offset = offset;
        // Offset 0 counts as a first page and replaces the view; any other offset merges into it.
        return SyncRelated(parameters, offset == 0);
    }

    public void SyncInstanceViewsFromServerByTime(int coId, IList<int> viewsIds, string conditions, int limit)
    {
        Task.Run(() => SyncInstanceViewsFromServerByTimeSync(coId, viewsIds, conditions, limit));
    }

    public ResourceOperationResult SyncInstanceViewsFromServerByTimeSync(int coId, IList<int> viewsIds,
        string conditions, int limit)
    {
        var parameters = CreateGridParameters(coId, viewsIds, conditions, null, limit, 0);
        // Starts from the server's current time in ticks, so this always asks for the newest page
        // and replaces the stored views.
        parameters.Time = _serverTimeProvider.CurrentTime.Ticks;
        return SyncGrid(parameters, true);
    }

    public ResourceOperationResult SyncInstanceViewFromServerByTimeSync(int coId, int viewId, string conditions,
        int limit)
    {
        return SyncInstanceViewsFromServerByTimeSync(coId, new List<int> { viewId }, conditions, limit);
    }

    public void SyncInstanceViewsFromServerByOffset(int coId, IList<int> viewsIds, string conditions, int limit)
    {
        Task.Run(() => SyncInstanceViewsFromServerByOffsetSync(coId, viewsIds, conditions, limit));
    }

    public ResourceOperationResult SyncInstanceViewsFromServerByOffsetSync(int coId, IList<int> viewsIds,
        string conditions, int limit)
    {
        var parameters = CreateGridParameters(coId, viewsIds, conditions, null, limit, 0);
        // Offset 0 marks the first page; the reply goes to SetGridInstanceViews and replaces
        // rather than merges.
        parameters.Offset = 0;
        return SyncGrid(parameters, true);
    }

    public ResourceOperationResult SyncInstanceViewFromServerByOffsetSync(int coId, int viewId, string conditions,
        string query, int limit)
    {
        var parameters = CreateGridParameters(coId, new List<int> { viewId }, conditions, query, limit, 0);
        parameters.Offset = 0;
        return SyncGrid(parameters, true);
    }

    public void SyncNextInstancesOfViewFromServerByTime(int coId, int viewId, string conditions = null, int groupId = 0)
    {
        Task.Run(() => SyncNextInstancesOfViewFromServerByTimeSync(coId, viewId, conditions, groupId));
    }

    /// <summary>
    /// Asks for the records older than the oldest one stored in the view (or its group).
    /// </summary>
    public ResourceOperationResult SyncNextInstancesOfViewFromServerByTimeSync(int coId, int viewId,
        string conditions = null, int groupId = 0)
    {
        // The page size is the remote setting, not a caller limit; a non-zero group narrows the
        // request to that group.
        var parameters = CreateGridParameters(coId, new List<int> { viewId }, conditions, null, RecordsLimit, groupId);
        parameters.Time = _model.GetMinInstanceTime(coId, viewId, conditions, groupId);
        // false: the page is merged, so the records already held stay.
        return SyncGrid(parameters, false);
    }

    public void SyncNextInstancesOfViewFromServerByOffset(int coId, int viewId, string conditions = null, int groupId = 0)
    {
        Task.Run(() => SyncNextInstancesOfViewFromServerByOffsetSync(coId, viewId, conditions, null, groupId));
    }

    /// <summary>
    /// The offset is the number of records the view (or its group) already holds.
    /// </summary>
    public ResourceOperationResult SyncNextInstancesOfViewFromServerByOffsetSync(int coId, int viewId,
        string conditions = null, string query = null, int groupId = 0)
    {
        var parameters = CreateGridParameters(coId, new List<int> { viewId }, conditions, query, RecordsLimit, groupId);
        // The count uses the same conditions, query and group as the request. Example: with 40
        // records held and a page size of 20, the server is asked for records 40 to 59.
        parameters.Offset = _model.GetInstancesCount(coId, viewId, conditions, query, groupId);
        return SyncGrid(parameters, false);
    }

    public CustomInstanceView GetRelatedInstanceView(int id, int coId, int parentCiId, int parentCoId,
        int parentFieldId = 0, string query = null, long timeSec = 0)
    {
        return _model.GetRelatedInstanceView(id, coId, parentCiId, parentCoId, parentFieldId, query, timeSec);
    }

    public IList<CustomInstanceView> GetRelatedInstanceViews(int id, int coId, int parentCiId, int parentCoId,
        string query = null, long timeSec = 0)
    {
        return _model.GetRelatedInstanceViews(id, coId, parentCiId, parentCoId, query, timeSec);
    }

    public CustomInstanceView GetInstanceView(int coId, int viewId, string conditions = null, string query = null)
    {
        return _model.GetGridInstanceView(coId, viewId, conditions, query);
    }

    public IList<CustomInstanceViewGroup> GetInstancesFromView(int coId, int viewId, long timeSec = 0)
    {
        return _model.GetInstancesGroupsFromView(coId, viewId, null, timeSec);
    }

    public IList<CustomInstanceViewGroupItem> GetInstancesFromView(int coId, int viewId, int groupId, long timeSec = 0)
    {
        return _model.GetInstancesFromView(coId, viewId, null, groupId, timeSec);
    }

    public IList<int> GetInstancesFromViews(int coId)
    {
        return _model.GetInstancesFromViews(coId);
    }

    /// <summary>
    /// The tuple is (group name, record id, record time); the record goes to the front of its group.
    /// </summary>
    public void AddInstance(int coId, int viewId, Tuple<string, int, long> instance)
    {
        // Conditions and query are passed as null, so the record goes to the view stored without
        // them.
        _model.UpdateInstanceInView(coId, viewId, null, null, instance);
    }

    public void AddInstances(int coId, int viewId, IList<Tuple<string, int, long>> instances)
    {
        // One model update per record, in list order.
        foreach (var instance in instances)
        {
            AddInstance(coId, viewId, instance);
        }
    }

    public void AddInstancesToRelated(int viewId, int coId, int parentCiId, int parentCoId, int parentFieldId,
        List<Tuple<string, int, long>> instances)
    {
        // Nothing to merge; Max below would also throw on an empty list.
        if (instances.Count == 0)
        {
            return;
        }

        // Groups by name in order of first appearance, keeping list order inside each group; a
        // group's count is its own record count. Example: (A,1,10), (B,2,20), (A,3,30) give A with
        // records 1 and 3 (count 2) and B with record 2 (count 1).
        var groups = instances.GroupBy(x => x.Item1)
            .Select(group => (CustomInstanceViewGroup)new CustomInstanceViewGroupStandard(null, group.Key, group.Count(),
                group.Select(x => (CustomInstanceViewGroupItem)new CustomInstanceViewGroupItemStandard(x.Item2, x.Item3)).ToList()))
            .ToList();
        // The total is all given records and the view time is the newest record time; in the
        // example, 3 and 30.
        var view = new CustomInstanceViewStandard(coId, viewId, instances.Count, groups, instances.Max(x => x.Item3));
        // Merged rather than set, so records already in the related view stay; the query is null.
        _model.UpdateInstancesInRelatedView(viewId, coId, parentCiId, parentCoId, parentFieldId, null, view);
    }

    /// <summary>
    /// An empty list changes nothing (the model would otherwise rewrite the view and its sync time).
    /// </summary>
    public void RemoveInstances(int coId, int viewId, IList<int> instances)
    {
        if (instances.Count == 0)
        {
            return;
        }

        _model.RemoveInstances(coId, viewId, null, instances);
    }

    public void RemoveInstancesFromRelated(int viewId, int coId, int parentCiId, int parentCoId, int parentFieldId,
        IList<int> instances)
    {
        if (instances.Count == 0)
        {
            return;
        }

        _model.RemoveInstancesFromRelated(viewId, coId, parentCiId, parentCoId, parentFieldId, instances);
    }

    public void SetReliable(int coId, int viewId, bool isReliable)
    {
        _model.SetReliable(viewId, coId, isReliable);
    }

    public void SetReliable(int coId, bool isReliable)
    {
        _model.SetReliable(coId, isReliable);
    }

    /// <summary>
    /// Time and Offset are left unset; each caller sets the one its paging uses.
    /// </summary>
    private static SyncInstanceView CreateGridParameters(int coId, IList<int> viewsIds, string conditions, string query,
        int limit, int groupId)
    {
        return new SyncInstanceView
        {
            CoId = coId,
            ViewIds = viewsIds,
            Conditions = conditions,
            Query = query,
            Limit = limit,
            Group = groupId
        };
    }

    /// <summary>
    /// Related requests always use the remote page size; there is no caller limit.
    /// </summary>
    private SyncInstanceViewRelated CreateRelatedParameters(long relatedId, int coId, int parentCiId, int parentCoId,
        int parentFieldId, int groupId, string query)
    {
        return new SyncInstanceViewRelated
        {
            Id = relatedId,
            CoId = coId,
            ParentCiId = parentCiId,
            ParentCoId = parentCoId,
            ParentFieldId = parentFieldId,
            Limit = RecordsLimit,
            Group = groupId,
            Query = query
        };
    }

    /// <summary>
    /// No view ids means nothing to ask for.
    /// </summary>
    private ResourceOperationResult SyncGrid(SyncInstanceView parameters, bool isFirstPage)
    {
        // Returns NotModified with id 0 and raises no events, unlike a finished request.
        if (parameters.ViewIds == null || parameters.ViewIds.Count == 0)
        {
            return new ResourceOperationResult(0, ResourceAccess.NotModified, "");
        }

        var reply = Perform(HttpCommandInstanceViews, parameters);
        return FinishedOperation(reply, () =>
        {
            // A null parse gives an empty list, which on a first page is still passed to
            // SetGridInstanceViews.
            var views = (reply.GetParsData<List<CustomInstanceViewStandard>>() ?? []).Cast<CustomInstanceView>().ToList();
            if (isFirstPage)
            {
                _model.SetGridInstanceViews(parameters.CoId, parameters.Conditions, parameters.Query, views);
                return;
            }

            foreach (var view in views)
            {
                _model.UpdateInstancesInView(parameters.CoId, parameters.Conditions, parameters.Query, view);
            }
        });
    }

    private ResourceOperationResult SyncRelated(SyncInstanceViewRelated parameters, bool isFirstPage)
    {
        var reply = Perform(HttpCommandInstanceViewRelated, parameters);
        return FinishedOperation(reply, () =>
        {
            // A null view changes nothing, yet the result is still Ok.
            var view = reply.GetParsData<CustomInstanceViewStandard>();
            if (view == null)
            {
                return;
            }

            if (isFirstPage)
            {
                _model.SetRelatedInstanceView(parameters.Id, parameters.CoId, parameters.ParentCiId,
                    parameters.ParentCoId, parameters.ParentFieldId, parameters.Query, view);
            }
            else
            {
                _model.UpdateInstancesInRelatedView(parameters.Id, parameters.CoId, parameters.ParentCiId,
                    parameters.ParentCoId, parameters.ParentFieldId, parameters.Query, view);
            }
        });
    }

    private IReply Perform(string command, object parameters)
    {
        Logger.Debug($"Perform {command}");
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        // High priority, unlike the background notification fetch.
        requestData.Priority = RequestPriority.High;
        requestData.Parser = _requestParserBuilder.Build();
        requestData.AddHttpParams(HttpParams, parameters);
        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks until the reply arrives; the async public methods call this from the thread pool.
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// The model is written only on Ok. No connection gives NotAvailable, which the view
    /// presenters show as "Internet is not available". Both events are raised for every outcome.
    /// </summary>
    private ResourceOperationResult FinishedOperation(IReply reply, Action processingOfResponse)
    {
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Offline or NetOperation.Unavailable => ResourceAccess.NotAvailable,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        var errorMessage = status == ResourceAccess.Ok ? "" : reply.ErrorMessage;
        if (status == ResourceAccess.Ok)
        {
            // A throw while writing the model gives IncorrectData with the exception message
            // instead of an exception to the caller.
            try
            {
                processingOfResponse();
            }
            catch (Exception e)
            {
                Logger.Error($"Processing of the views reply failed: {e.Message} {e.StackTrace}", e);
                status = ResourceAccess.IncorrectData;
                errorMessage = e.Message;
            }
        }

        var result = new ResourceOperationResult(reply.Id, status, errorMessage);
        // The events fire after the model is written, so listeners that read the model see the new
        // page.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceViewControllerStandard>();
}
