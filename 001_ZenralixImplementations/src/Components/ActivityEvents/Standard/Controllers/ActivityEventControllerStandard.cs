using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.ActivityEvents.Standard.Controllers;

/// <summary>
/// The server's activity list (the kinds of work an event is for). A sync first asks for the
/// list's hash (activities/hash) and downloads the list (activities) only when the hash differs
/// from the stored one or nothing is stored.
/// </summary>
public class ActivityEventControllerStandard : IActivityEventController
{
    private const string HttpParams = "params";
    private const string HttpCommandActivities = "activities";
    private const string HttpCommandActivitiesHash = "activities/hash";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ActivityEventControllerStandard>();

    private readonly IActivityEventModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;

    public ActivityEventControllerStandard(
        IActivityEventModel model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory parserFactory)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public IList<ActivityEvent> GetActivityEvents()
    {
        return _model.GetActivityEvents();
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public ActivityEvent GetActivityEventsBy(int id)
    {
        return _model.GetActivityEventBy(id);
    }

    /// <summary>
    /// Runs in the background; ResourceAccessStatusChangeEvent tells the outcome (Success also
    /// when the stored list is current).
    /// </summary>
    public void SyncActivityEvents()
    {
        Task.Run(() =>
        {
            try
            {
                Finished(SyncActivityEventsSync());
            }
            catch (Exception e)
            {
                Logger.Error($"SyncActivityEvents throw {e.Message} {e.StackTrace}", e);
                Finished(ResourceAccess.Error);
            }
        });
    }

    private ResourceAccess SyncActivityEventsSync()
    {
        var hashReply = Perform(HttpCommandActivitiesHash);
        if (hashReply.Status != NetOperation.Ok)
        {
            return ToResourceAccess(hashReply);
        }

        var hash = hashReply.GetParsData<ActivityEventHash>()?.Hash;
        if (!string.IsNullOrEmpty(hash) && hash == _model.Hash && _model.GetActivityEvents().Count > 0)
        {
            Logger.Debug("SyncActivityEvents: the activities are current");
            return ResourceAccess.Success;
        }

        var reply = Perform(HttpCommandActivities);
        var activities = reply.Status == NetOperation.Ok ? reply.GetParsData<List<ActivityEventStandard>>() : null;
        if (activities == null)
        {
            return ToResourceAccess(reply);
        }

        _model.SetActivityEvents(activities.Cast<ActivityEvent>().ToList());
        _model.Hash = hash;
        return ResourceAccess.Success;
    }

    private IReply Perform(string command)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _parserFactory.Build();
        requestData.AddHttpParams(HttpParams, new object());

        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        return task.Result;
    }

    private static ResourceAccess ToResourceAccess(IReply reply)
    {
        Logger.Debug($"SyncActivityEvents: {reply.Status} {reply.ErrorMessage}");
        return reply.Status switch
        {
            NetOperation.Offline => ResourceAccess.NoInternetConnection,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Error
        };
    }

    private void Finished(ResourceAccess status)
    {
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
    }
}
