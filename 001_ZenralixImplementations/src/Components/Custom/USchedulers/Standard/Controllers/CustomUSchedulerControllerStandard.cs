using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.USchedulers.Controllers;
using Zenralix.Interfaces.Components.Custom.USchedulers.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.USchedulers.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.USchedulers.Standard.Controllers;

/// <summary>
/// Asks the server which records a calendar view shows between two dates (u_schedulers/items):
/// one item per object, with the ids and change times of its records. Online only; nothing is
/// stored.
/// </summary>
public class CustomUSchedulerControllerStandard : ICustomUSchedulerController
{
    private const string HttpParams = "params";
    private const string HttpCommandItems = "u_schedulers/items";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomUSchedulerControllerStandard>();

    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;

    public CustomUSchedulerControllerStandard(INetManager netManager, IRequestParamsData requestParamsData, IParserFactory parserFactory)
    {
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// Enabled with the items when the server answered; otherwise the status says why and the
    /// result is an empty list.
    /// </summary>
    public ResourceOperationResult<IList<USchedulerItem>> GetUSchedulerItems(int coId, int viewId, DateTime startDate, DateTime endDate)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandItems;
        requestData.Parser = _parserFactory.Build();
        // Both dates are sent as text in the ToZenralixFormatString format, under the "params"
        // key.
        requestData.AddHttpParams(HttpParams, new GetUSchedulerItems
        {
            CoId = coId,
            ViewId = viewId,
            StartDate = startDate.ToZenralixFormatString(),
            EndDate = endDate.ToZenralixFormatString()
        });

        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread until the reply arrives.
        task.Wait();
        var reply = task.Result;

        // An Ok reply whose data parses to null is reported as Error, not Enabled.
        var items = reply.Status == NetOperation.Ok ? reply.GetParsData<List<USchedulerItem>>() : null;
        // Offline becomes NoInternetConnection. Every other failure, timeouts included, becomes
        // Error.
        var status = items != null
            ? ResourceAccess.Enabled
            : reply.Status == NetOperation.Offline ? ResourceAccess.NoInternetConnection : ResourceAccess.Error;
        if (items == null)
        {
            Logger.Debug($"GetUSchedulerItems {coId}/{viewId}: {reply.Status} {reply.ErrorMessage}");
        }

        // The reply's message is passed on whatever the status, so it may be non-empty even with
        // Enabled. The item list is never null.
        return new ResourceOperationResult<IList<USchedulerItem>>(reply.Id, status, reply.ErrorMessage ?? string.Empty,
            items ?? new List<USchedulerItem>());
    }
}
