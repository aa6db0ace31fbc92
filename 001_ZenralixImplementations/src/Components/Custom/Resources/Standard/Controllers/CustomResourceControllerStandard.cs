/*
 * Abstract base for controllers that fetch a list of T entries from the server for one coId and
 * keep them in a model of type Tm. A subclass supplies the HTTP command and may swap the parser or
 * the way a reply becomes a list. SyncForCoBy starts a request and handles the reply when its
 * FinishedEvent fires. SyncForCoBySync blocks until the reply arrives and returns the result. Both
 * paths end in FinishedOperation, which writes entries into the model on success and then raises a
 * general status event and a per-coId status event.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Resources.Models;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;

public abstract class CustomResourceControllerStandard<T, Tm> : ICustomResourceController<T>, IControllerEventHandler
    where T : class
    where Tm : class, ICustomResourceModel<T>
{
    /// <summary>
    /// Key under which the SyncResource body is attached to each request.
    /// </summary>
    private const string HttpParams = "params";

    private readonly Tm _model;

    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    /// <summary>
    /// Status of the most recently finished reply, overwritten on every completion whichever path
    /// started it.
    /// </summary>
    private NetOperation _statusesNetOperation;

    protected CustomResourceControllerStandard(
        Tm model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory requestParserBuilder
    )
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    /// <summary>
    /// Carries only the outcome, without the coId it belongs to.
    /// </summary>
    public event EventHandler<StatusesResourceAccessEventArgs>? ResourceAccessStatusChangeEvent;
    /// <summary>
    /// Carries the coId together with the outcome, so listeners can tell several syncs apart.
    /// </summary>
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// Command name sent with every request and written to the debug log.
    /// </summary>
    public abstract string HttpCommandResource { get; }

    public void SyncForCoBy(int coId)
    {
        Logger.Debug($"SyncForCoBy: {HttpCommandResource}, coId {coId}");

        var requestData = _requestParamsData.Create();
        var s = new SyncResource
        {
            CoId = coId
        };

        requestData.HttpCommand = HttpCommandResource;
        requestData.Parser = GetParser();
        requestData.AddHttpParams(HttpParams, s);

        // Returns at once; ResourceId is set on the reply afterwards so FinishedOperation knows
        // which coId to store the entries under.
        var reply = _netManager.PerformRequest(requestData);
        reply.ResourceId = coId;
        reply.FinishedEvent += OnFinishedSync;
    }

    public ResourceOperationResult SyncForCoBySync(int coId, long timeOfLastSync = 0)
    {
        Logger.Debug($"SyncForCoBySync: {HttpCommandResource}, coId {coId}," +
                     $" timeOfLastSync {timeOfLastSync}");

        // Skips the request only when timeOfLastSync is positive and the first stored entry is a
        // CustomResource with a larger Hash. For example, Hash 200 with timeOfLastSync 100 gives
        // NeedNotSync, while timeOfLastSync 0 always syncs. Only the first entry is checked.
        if (_model.GetEntriesBy(coId).FirstOrDefault() is CustomResource resource &&
            resource.Hash > timeOfLastSync && timeOfLastSync > 0)
        {
            RaiseResourceAccessStatusChangeEvent(
                new StatusesResourceAccessEventArgs(ResourceAccess.NeedNotSync));
            RaiseResourceItemAccessStatusChangeEvent(
                new StatusesResourceItemAccessEventArgs(
                    new ResourceOperationResult(coId, ResourceAccess.NeedNotSync)));
            return new ResourceOperationResult(coId, ResourceAccess.NeedNotSync);
        }

        var requestData = _requestParamsData.Create();
        var s = new SyncResource
        {
            CoId = coId
        };

        requestData.HttpCommand = HttpCommandResource;
        requestData.Parser = GetParser();
        requestData.AddHttpParams(HttpParams, s);

        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread until the reply is ready; a faulted task throws
        // AggregateException here instead of reporting Fail.
        task.Wait();

        // Must be set before FinishedOperation, because it keys both the model update and the
        // reported results.
        task.Result.ResourceId = coId;
        return FinishedOperation(task.Result);
    }

    public void ClearForCoBy(int coId)
    {
        _model.ClearForCoBy(coId);
    }

    public void UpdateEntry(int coId, T resource)
    {
        _model.UpdateEntry(coId, resource);
    }

    public T? GetEntryBy(int coId, int resourceId)
    {
        return _model.GetEntryBy(coId, resourceId);
    }

    public IList<T> GetEntriesBy(int coId)
    {
        return _model.GetEntriesBy(coId);
    }

    public ICustomResourceModelReadOnly<T> GetModel()
    {
        return _model;
    }

    protected virtual IParser GetParser()
    {
        return _requestParserBuilder.Build();
    }

    private void OnFinishedSync(object? sender, StatusesNetOperationEventArgs arg)
    {
        // The sender is the reply that raised FinishedEvent. The returned result is dropped
        // because this path reports only through events.
        FinishedOperation(((IReply?) sender)!);
    }

    private ResourceOperationResult FinishedOperation(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        // Ok and Timeout have their own branches, and every other status falls through to Fail.
        // Only Ok touches the model.
        switch (_statusesNetOperation)
        {
            case NetOperation.Ok:
                // Runs before the events, so handlers that read the model already see the new
                // entries.
                ProcessingOfResponse(reply);
                RaiseResourceAccessStatusChangeEvent(
                    new StatusesResourceAccessEventArgs(ResourceAccess.Ok));
                RaiseResourceItemAccessStatusChangeEvent(
                    new StatusesResourceItemAccessEventArgs(
                        new ResourceOperationResult(
                            reply.ResourceId,
                            ResourceAccess.Ok)));
                // Built from reply.ResourceId, the same id the per-company event uses.
                return new ResourceOperationResult(reply.ResourceId, ResourceAccess.Ok);
            case NetOperation.Timeout:
                RaiseResourceAccessStatusChangeEvent(
                    new StatusesResourceAccessEventArgs(ResourceAccess.ResponseTimeout));
                RaiseResourceItemAccessStatusChangeEvent(
                    new StatusesResourceItemAccessEventArgs(
                        new ResourceOperationResult(
                            reply.ResourceId,
                            ResourceAccess.ResponseTimeout)));
                return new ResourceOperationResult(reply.ResourceId, ResourceAccess.ResponseTimeout);
        }

        RaiseResourceAccessStatusChangeEvent(
            new StatusesResourceAccessEventArgs(ResourceAccess.Fail));
        RaiseResourceItemAccessStatusChangeEvent(
            new StatusesResourceItemAccessEventArgs(
                new ResourceOperationResult(
                    reply.ResourceId,
                    ResourceAccess.Fail)));
        return new ResourceOperationResult(reply.ResourceId, ResourceAccess.Fail);
    }

    private void ProcessingOfResponse(IReply reply)
    {
        _model.SetEntries(reply.ResourceId, GetParseData(reply));
    }

    protected virtual IList<T> GetParseData(IReply reply)
    {
        // A null parse result becomes an empty list, so the model always receives a list.
        return reply.GetParsData<List<T>>() ?? [];
    }

    private void RaiseResourceAccessStatusChangeEvent(
        StatusesResourceAccessEventArgs eventArg
    )
    {
        ResourceAccessStatusChangeEvent?.Invoke(this, eventArg);
    }

    private void RaiseResourceItemAccessStatusChangeEvent(
        StatusesResourceItemAccessEventArgs eventArg
    )
    {
        ResourceItemAccessStatusChangeEvent?.Invoke(this, eventArg);
    }


    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomResourceControllerStandard<T, Tm>>();
}
