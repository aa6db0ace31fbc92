using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Controllers;

/// <summary>
/// Fetches the object definitions the user may see and keeps them in the object model. The full
/// list replaces every stored object; the update list (id and hash per object) lets the sync
/// service fetch only the changed objects through "show".
/// </summary>
public class CustomObjectControllerStandard : ICustomObjectController
{
    private const string HttpParams = "params";
    private const string HttpCommandCustomObjects = "custom_objects";
    private const string HttpCommandCustomObjectsUpdates = "custom_objects/updates";
    private const string HttpCommandCustomObjectsShow = "custom_objects/show";
    private const string HttpCommandMetaArchive = "custom_objects/archive";

    private readonly ICustomObjectModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public CustomObjectControllerStandard(ICustomObjectModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public IList<CustomObject> GetCustomObjects()
    {
        return _model.GetAvailableCustomObjects();
    }

    public CustomObject GetCustomObjectBy(int coId)
    {
        return _model.GetCustomBy(coId);
    }

    public CustomObject GetCustomObjectBy(string alias)
    {
        return _model.GetCustomBy(alias);
    }

    public void SyncCustomObjects(ResourcePriority priority = ResourcePriority.Hight)
    {
        Task.Run(() => SyncCustomObjectsSync(priority));
    }

    /// <summary>
    /// The server list replaces the stored one, so an object the server no longer sends is gone.
    /// Each object keeps the object hash stored with it (none for a new one): only "show", which
    /// the metadata sync follows, stores the server's, so the sync still finds an object whose
    /// metadata it has not synced.
    /// </summary>
    public ResourceOperationResult SyncCustomObjectsSync(ResourcePriority priority = ResourcePriority.Hight)
    {
        var reply = Perform(HttpCommandCustomObjects, null, priority);
        return FinishedOperation(reply, () => _model.SetCustomObjects(GetParseData(reply).Select(WithStoredHash).ToList()));
    }

    private CustomObject WithStoredHash(CustomObject customObject)
    {
        var dto = new CustomObjectDto(customObject);
        var hashes = JObject.Parse(dto.Hashes);
        hashes["object"] = GetCustomObjectBy(customObject.Id)?.Hash ?? string.Empty;
        dto.Hashes = hashes.ToString();
        return new CustomObjectStandard(dto);
    }

    public void SyncSpecifiedCustomObjects(IList<int> coIds, ResourcePriority priority = ResourcePriority.Hight)
    {
        Task.Run(() => SyncSpecifiedCustomObjectsSync(coIds, priority));
    }

    /// <summary>
    /// Each returned object is upserted; a fresh definition carries no NotSynced status.
    /// </summary>
    public ResourceOperationResult SyncSpecifiedCustomObjectsSync(IList<int> coIds,
        ResourcePriority priority = ResourcePriority.Hight)
    {
        var reply = Perform(HttpCommandCustomObjectsShow, new SyncSpecifiedObjects { CoIds = coIds }, priority);
        return FinishedOperation(reply, () =>
        {
            foreach (var customObject in GetParseData(reply))
            {
                _model.SetCustomObject(customObject);
            }
        });
    }

    public void ClearLocalCustomObjects()
    {
        _model.ClearLocalCustomObjects();
    }

    /// <summary>
    /// Null when the server does not answer Ok or sends no link.
    /// </summary>
    public async Task<string> GetMetaArchiveLink()
    {
        var reply = await _netManager.PerformRequestAsync(CreateRequest(HttpCommandMetaArchive, null,
            ResourcePriority.Hight));
        if (reply.Status != NetOperation.Ok)
        {
            Logger.Error($"GetMetaArchiveLink: {reply.Status} {reply.ErrorMessage}");
            return null;
        }

        var result = reply.GetParsData<CustomObjectMetaResult>();
        return string.IsNullOrEmpty(result?.Link) ? result?.ZipLink : result.Link;
    }

    /// <summary>
    /// The server lists every object the user may see. Stored objects missing from that list are
    /// removed here. A failed request gives an empty list and removes nothing.
    /// </summary>
    public IList<CustomObjectsUpdate> GetObjectsUpdates()
    {
        var reply = Perform(HttpCommandCustomObjectsUpdates, null, ResourcePriority.Hight);
        if (reply.Status != NetOperation.Ok)
        {
            Logger.Error($"GetObjectsUpdates: {reply.Status} {reply.ErrorMessage}");
            return new List<CustomObjectsUpdate>();
        }

        var updates = reply.GetParsData<List<CustomObjectsUpdate>>() ?? [];
        var serverIds = updates.Select(x => x.CoId).ToHashSet();
        _model.ClearLocalCustomObjects(GetCustomObjects().Select(x => x.Id)
            .Where(id => !serverIds.Contains(id)).ToList());
        return updates;
    }

    public void UpdateStatus(int id, CustomObjectStatuses status)
    {
        _model.UpdateStatus(id, status);
    }

    private IRequestParamsData CreateRequest(string command, object parameters, ResourcePriority priority)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        // Both enums keep 0 for the foreground and 100 for the background.
        requestData.Priority = (RequestPriority)priority;
        requestData.Parser = _requestParserBuilder.Build();
        if (parameters != null)
        {
            requestData.AddHttpParams(HttpParams, parameters);
        }

        return requestData;
    }

    private IReply Perform(string command, object parameters, ResourcePriority priority)
    {
        Logger.Debug($"Perform {command}");
        var task = _netManager.PerformRequestAsync(CreateRequest(command, parameters, priority));
        task.Wait();
        return task.Result;
    }

    private static IList<CustomObject> GetParseData(IReply reply)
    {
        return (reply.GetParsData<List<CustomObjectStandard>>() ?? []).Cast<CustomObject>().ToList();
    }

    /// <summary>
    /// The model is written only on Ok; both events are raised for every outcome.
    /// </summary>
    private ResourceOperationResult FinishedOperation(IReply reply, Action processingOfResponse)
    {
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        if (status == ResourceAccess.Ok)
        {
            processingOfResponse();
        }

        var result = new ResourceOperationResult(reply.Id, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectControllerStandard>();
}
