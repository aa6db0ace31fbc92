using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Models;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Controllers;

/// <summary>
/// Fetches the user's privilege per object. The IfNeed variant first asks for one hash per object
/// and downloads the privileges only when a hash differs from the stored one.
/// </summary>
public class CustomPrivilegeControllerStandard : ICustomPrivilegeController
{
    /// <summary>
    /// Full privilege list, downloaded by both sync paths.
    /// </summary>
    private const string HttpCommandPrivileges = "custom_objects/privileges";
    /// <summary>
    /// One hash per object. Only the IfNeed path asks for it.
    /// </summary>
    private const string HttpCommandPrivilegeHashes = "custom_objects/privileges/hashes";

    private readonly ICustomPrivilegeModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public CustomPrivilegeControllerStandard(ICustomPrivilegeModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public void SyncCustomPrivileges(ResourcePriority priority = ResourcePriority.Hight)
    {
        // The started task is not returned, so callers learn the outcome only through the two
        // events.
        Task.Run(() => SyncCustomPrivilegesSync(priority));
    }

    /// <summary>
    /// Blocks the calling thread until the request finishes, because Perform waits on the task.
    /// </summary>
    public ResourceOperationResult SyncCustomPrivilegesSync(ResourcePriority priority = ResourcePriority.Hight)
    {
        var reply = Perform(HttpCommandPrivileges, priority);
        return FinishedOperation(reply, () =>
            _model.SetCustomPrivileges((reply.GetParsData<List<CustomPrivilegeStandard>>() ?? [])
                .Cast<CustomPrivilege>().ToList()));
    }

    public void SyncCustomPrivilegesIfNeed(ResourcePriority priority = ResourcePriority.Hight)
    {
        Task.Run(() => SyncCustomPrivilegesIfNeedSync(priority));
    }

    /// <summary>
    /// The server hashes are saved only after the privileges were stored, so a failed download is
    /// retried by the next run.
    /// </summary>
    public ResourceOperationResult SyncCustomPrivilegesIfNeedSync(ResourcePriority priority = ResourcePriority.Hight)
    {
        var reply = Perform(HttpCommandPrivilegeHashes, priority);
        // A failed hash request raises both events with that failure and downloads nothing.
        if (reply.Status != NetOperation.Ok)
        {
            return FinishedOperation(reply, null);
        }

        var serverHashes = (reply.GetParsData<List<PrivilegeHashStandard>>() ?? []).Cast<PrivilegeHash>().ToList();
        var localHashes = _model.GetCustomPrivilegeHashes();
        // An object the server lists but the device lacks counts as changed whenever its server
        // hash is not null. Objects only stored locally never trigger a download. Example: local
        // 1:"a", server 1:"a" and 2:"b" gives changed. An empty server list gives unchanged.
        var changed = serverHashes.Any(server =>
            localHashes.FirstOrDefault(local => local.CoId == server.CoId)?.Hash != server.Hash);
        if (!changed)
        {
            // Returns without raising either event.
            return new ResourceOperationResult(reply.Id, ResourceAccess.SyncNotNeeded);
        }

        // Downloads every object's privileges, not only the changed ones, and raises both events.
        var result = SyncCustomPrivilegesSync(priority);
        if (result.Status == ResourceAccess.Ok)
        {
            _model.SetCustomPrivilegeHashes(serverHashes);
        }

        return result;
    }

    public IList<CustomPrivilege> GetCustomPrivileges()
    {
        return _model.GetCustomPrivileges();
    }

    public CustomPrivilege GetCustomPrivilegeBy(int coId)
    {
        return _model.GetCustomPrivilegeBy(coId);
    }

    private IReply Perform(string command, ResourcePriority priority)
    {
        Logger.Debug($"Perform {command}");
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        // Both enums keep 0 for the foreground and 100 for the background.
        requestData.Priority = (RequestPriority)priority;
        requestData.Parser = _requestParserBuilder.Build();
        var task = _netManager.PerformRequestAsync(requestData);
        // Wait blocks, and a faulted request surfaces here as an AggregateException.
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// The model is written only on Ok; both events are raised for every outcome.
    /// </summary>
    private ResourceOperationResult FinishedOperation(IReply reply, Action processingOfResponse)
    {
        // Every status except Ok and Timeout, Offline included, becomes Fail.
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        if (status == ResourceAccess.Ok)
        {
            // Null on the failed hash path, which only needs the events and the result.
            processingOfResponse?.Invoke();
        }

        var result = new ResourceOperationResult(reply.Id, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomPrivilegeControllerStandard>();
}
