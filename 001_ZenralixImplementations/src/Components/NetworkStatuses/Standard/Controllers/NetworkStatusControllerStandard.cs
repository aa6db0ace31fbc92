using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.NetworkStatuses.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.NetworkStatuses.Controllers;
using Zenralix.Interfaces.Components.NetworkStatuses.Models;

namespace Zenralix.Implementations.Components.NetworkStatuses.Standard.Controllers;

/// <summary>
/// The server's texts for reply status codes (network_statuses). The network manager shows them
/// for error codes whose reply has no message of its own.
/// </summary>
public class NetworkStatusControllerStandard : INetworkStatusController
{
    private const string HttpParams = "params";
    private const string HttpCommandNetworkStatuses = "network_statuses";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NetworkStatusControllerStandard>();

    private readonly INetworkStatusModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public NetworkStatusControllerStandard(
        INetworkStatusModel model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory requestParserBuilder)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// This returns the model instance itself, so later syncs are visible through it.
    /// </summary>
    public INetworkStatusModelReadOnly GetNetworkStatusModel()
    {
        return _model;
    }

    public IList<NetworkStatus> GetNetworkStatuses()
    {
        return _model.GetNetworkStatuses();
    }

    public NetworkStatus GetNetworkStatusBy(int code)
    {
        return _model.GetNetworkStatusBy(code);
    }

    /// <summary>
    /// Runs in the background; the outcome is raised through ResourceAccessStatusChangeEvent.
    /// </summary>
    public void SyncNetworkStatus()
    {
        Task.Run(SyncNetworkStatusSync);
    }

    private void SyncNetworkStatusSync()
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandNetworkStatuses;
        requestData.Parser = _requestParserBuilder.Build();
        requestData.AddHttpParams(HttpParams, new object());

        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks until the reply arrives. This is reached only from the Task.Run in
        // SyncNetworkStatus.
        task.Wait();
        var reply = task.Result;

        // Fail is the default. Only Timeout gets its own status, so an offline reply also ends as
        // Fail.
        var status = ResourceAccess.Fail;
        // An Ok reply without a parsed list is also Fail, and neither the model nor the network
        // manager is changed.
        if (reply.Status == NetOperation.Ok && reply.GetParsData<List<NetworkStatusStandard>>() is { } statuses)
        {
            // The model gets the full list, duplicates included. Only the code-to-text map passed
            // to the network manager is deduplicated.
            _model.SetNetworkStatuses(statuses.Cast<NetworkStatus>().ToList());

            // A code listed twice keeps its last text.
            var texts = new Dictionary<int, string>();
            foreach (var networkStatus in statuses)
            {
                texts[networkStatus.Code] = networkStatus.Message;
            }

            _netManager.SetNetworkStatuses(texts);
            status = ResourceAccess.Ok;
        }
        else if (reply.Status == NetOperation.Timeout)
        {
            status = ResourceAccess.ResponseTimeout;
        }

        Logger.Debug($"SyncNetworkStatus: {reply.Status} {reply.ErrorMessage}");
        // The event is raised for every reply, with Ok, ResponseTimeout or Fail.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
    }
}
