using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.Events.Standard.Models;
using Zenralix.Implementations.Components.Events.Standard.ParametersForNetRequests;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Beans.FlexObjects.AttributeTypes;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Compilations.Controllers;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;
using static Zenralix.Interfaces.Components.ActivityEvents.Models.ActivityEvent;
using static Zenralix.Interfaces.Components.Events.Models.EventOptions;

namespace Zenralix.Implementations.Components.Events.Standard.Controllers;

/// <summary>
/// Field events with the server: today's events (events), the bucket of events to take
/// (events/bucket), taking one now (events/take_now), creating (events/create), removing
/// (events/remove) and reporting (events/report). An event created without a connection gets a
/// negative id; its report waits until it can be sent, and sending it first creates the event on
/// the server and merges the local one into it. Requests are made and waited for on the caller's
/// thread; ResourceAccessStatusChangeEvent tells a list sync, ResourceItemAccessStatusChangeEvent
/// an operation on one event.
/// </summary>
public class EventControllerStandard : IEventController
{
    private const string HttpParams = "params";
    private const string HttpCommandEvents = "events";
    private const string HttpCommandBucket = "events/bucket";
    private const string HttpCommandTakeNow = "events/take_now";
    private const string HttpCommandCreate = "events/create";
    private const string HttpCommandRemove = "events/remove";
    private const string HttpCommandReport = "events/report";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<EventControllerStandard>();

    private readonly IEventModel _model;
    private readonly IActivityEventModel _activityEventModel;
    private readonly ICompilationController _compilationController;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;
    private readonly object _locker = new();

    public EventControllerStandard(
        IEventModel model,
        IActivityEventModel activityEventModel,
        ICompilationController compilationController,
        IServerTimeProviderReadOnly serverTimeProvider,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory parserFactory)
    {
        _model = model;
        _activityEventModel = activityEventModel;
        _compilationController = compilationController;
        _serverTimeProvider = serverTimeProvider;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public IList<Event> GetEventsToday()
    {
        return _model.GetEventsToday();
    }

    public IList<Event> GetEventsBucket()
    {
        return _model.GetEventsBucketBy(null, null);
    }

    /// <summary>
    /// Sends the reports that wait for a connection first, then fetches today's events with the
    /// compilations their forms are built from.
    /// </summary>
    public ResourceAccess SyncEventsTodaySync()
    {
        ResourceAccess status;
        lock (_locker)
        {
            foreach (var waiting in _model.GetSendOfflineEvents())
            {
                CreateReportSync(waiting);
            }

            var today = _serverTimeProvider.CurrentTime.Date;
            var reply = Perform(HttpCommandEvents, new SyncEventsStandard
            {
                StartDate = today.ToZenralixFormatString(),
                EndDate = today.AddDays(1).ToZenralixFormatString()
            });
            var events = reply.Status == NetOperation.Ok ? reply.GetParsData<List<EventStandard>>() : null;
            if (events != null)
            {
                UpdateCompilations(events);
                _model.SetEvents(events.Cast<Event>().ToList());
                status = ResourceAccess.Success;
            }
            else
            {
                status = ToResourceAccess(reply);
            }
        }

        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        return status;
    }

    /// <summary>
    /// Background runs on a pool thread; the other modes on the caller's.
    /// </summary>
    public void SyncEventsBucket(SyncMode mode)
    {
        if (mode == SyncMode.Background)
        {
            Task.Run(SyncEventsBucketSync);
        }
        else
        {
            SyncEventsBucketSync();
        }
    }

    /// <summary>
    /// The server moves the event out of the bucket into today's schedule; it is then kept with
    /// today's events.
    /// </summary>
    public void DoItNowSync(Event entry)
    {
        var reply = Perform(HttpCommandTakeNow, new UpdateEvent { EventId = entry.Id });
        var taken = reply.Status == NetOperation.Ok ? reply.GetParsData<EventStandard>() : null;
        if (taken != null)
        {
            AddAndSave(taken);
        }

        ItemFinished(new ResourceOperationResult(entry.Id, taken != null ? ResourceAccess.Success : ToResourceAccess(reply),
            reply.ErrorMessage ?? string.Empty));
    }

    /// <summary>
    /// Without a connection the event is made here with the next negative id and the result is
    /// SyncIsNotGoing; the server learns of it when its report is sent.
    /// </summary>
    public ResourceOperationResult CreateEventSync(EventTemplate template)
    {
        ResourceOperationResult result;
        lock (_locker)
        {
            var reply = Perform(HttpCommandCreate, template);
            var created = reply.Status == NetOperation.Ok ? reply.GetParsData<EventStandard>() : null;
            if (created != null)
            {
                AddAndSave(created);
                result = new ResourceOperationResult(created.Id, ResourceAccess.Success);
            }
            else if (reply.Status == NetOperation.Offline)
            {
                var offline = CreateOfflineEvent(template);
                AddAndSave(offline);
                result = new ResourceOperationResult(offline.Id, ResourceAccess.SyncIsNotGoing);
            }
            else
            {
                result = new ResourceOperationResult(reply.Id, ToResourceAccess(reply), reply.ErrorMessage ?? string.Empty);
            }
        }

        ItemFinished(result);
        return result;
    }

    /// <summary>
    /// Sends the event's answers with the location of the send. An event made offline is created
    /// on the server first and takes the server's id. Without a connection the report stays
    /// Complete and is sent by the next sync of today's events.
    /// </summary>
    public ResourceOperationResult CreateReportSync(Event entry)
    {
        ResourceOperationResult result;
        lock (_locker)
        {
            var eventEntry = HeldEvent(entry);
            result = eventEntry.Id < 0 ? CreateOnServer(eventEntry) : null;
            if (result == null)
            {
                result = SendReport(eventEntry);
            }

            _model.SaveEvent(eventEntry.Id);
        }

        ItemFinished(result);
        return result;
    }

    public void SetLocationAttribute(int eventId, LocationPoint completeEventFillPoint, WrongLocationAttribute wrongLocation)
    {
        _model.SetLocationAttribute(eventId, completeEventFillPoint, wrongLocation);
    }

    /// <summary>
    /// An event with a report, or one being sent, stays. Of the others, events made on this device
    /// may always be removed, server events only when their activity may be skipped.
    /// </summary>
    public bool CanRemoveEvent(Event entry)
    {
        if (entry == null || entry.Closed || entry.State is Event.States.Sending or Event.States.Sent)
        {
            return false;
        }

        return entry.Id < 0 || (_activityEventModel.GetActivityEventBy(entry.Activity?.id ?? 0)?.SkipAvailable ?? false);
    }

    /// <summary>
    /// The server decides for its events; an event made on this device is only removed here.
    /// </summary>
    public ResourceOperationResult RemoveEventSync(Event entry)
    {
        ResourceOperationResult result;
        lock (_locker)
        {
            var reply = entry.Id < 0 ? null : Perform(HttpCommandRemove, new UpdateEvent { EventId = entry.Id });
            if (reply == null || reply.Status == NetOperation.Ok)
            {
                _model.RemoveEventBy(entry.Id);
                result = new ResourceOperationResult(entry.Id, ResourceAccess.Success);
            }
            else
            {
                result = new ResourceOperationResult(entry.Id, ToResourceAccess(reply), reply.ErrorMessage ?? string.Empty);
            }
        }

        ItemFinished(result);
        return result;
    }

    private void SyncEventsBucketSync()
    {
        var reply = Perform(HttpCommandBucket, new SyncBucket());
        var events = reply.Status == NetOperation.Ok ? reply.GetParsData<List<EventStandard>>() : null;
        if (events != null)
        {
            _model.SetEventsToBucket(events.Cast<Event>().ToList());
        }

        ResourceAccessStatusChangeEvent?.Invoke(this,
            new StatusesResourceAccessEventArgs(events != null ? ResourceAccess.Success : ToResourceAccess(reply)));
    }

    /// <summary>
    /// Null when the event now has a server id; otherwise the result of the failed create.
    /// </summary>
    private ResourceOperationResult CreateOnServer(EventStandard eventEntry)
    {
        var reply = Perform(HttpCommandCreate, new EventTemplate
        {
            ActivityId = eventEntry.Activity?.id ?? 0,
            SiteId = eventEntry.Site.id,
            StartTime = eventEntry.StartDate,
            EndTime = eventEntry.EndDate,
            DueDate = eventEntry.DueDate,
            StartFromDate = eventEntry.StartFromDate
        });
        var created = reply.Status == NetOperation.Ok ? reply.GetParsData<EventStandard>() : null;
        if (created == null)
        {
            return Unsent(eventEntry, reply);
        }

        _model.MergeEvent(eventEntry.Id, created);
        return null;
    }

    private ResourceOperationResult SendReport(EventStandard eventEntry)
    {
        _model.SaveEvent(eventEntry.Id);
        eventEntry.SetState(Event.States.Sending);
        var reply = Perform(HttpCommandReport, new ReportCreate
        {
            ActivityId = eventEntry.Activity?.id ?? 0,
            CompilationId = eventEntry.CompilationHead?.id ?? 0,
            Dynamic = eventEntry.Dynamic,
            EventId = eventEntry.Id,
            SiteId = eventEntry.Site.id,
            CompleteEventFillPoint = eventEntry.CompleteEventFillPoint,
            WrongLocation = eventEntry.WrongLocation
        });
        if (reply.Status != NetOperation.Ok)
        {
            return Unsent(eventEntry, reply);
        }

        eventEntry.SetState(Event.States.Sent);
        eventEntry.MarkAsClose();
        return new ResourceOperationResult(eventEntry.Id, ResourceAccess.Success);
    }

    /// <summary>
    /// Offline the report waits (Complete); any other failure is a send error.
    /// </summary>
    private static ResourceOperationResult Unsent(EventStandard eventEntry, IReply reply)
    {
        eventEntry.SetState(reply.Status == NetOperation.Offline ? Event.States.Complete : Event.States.SentError);
        return new ResourceOperationResult(eventEntry.Id, ToResourceAccess(reply), reply.ErrorMessage ?? string.Empty);
    }

    /// <summary>
    /// The model's instance of the event (the one the forms fill), taken in when it holds none.
    /// </summary>
    private EventStandard HeldEvent(Event entry)
    {
        var held = _model.GetEventsToday().OfType<EventStandard>().FirstOrDefault(e => e.Id == entry.Id);
        if (held != null)
        {
            return held;
        }

        _model.AddEvent(entry);
        return _model.GetEventsToday().OfType<EventStandard>().FirstOrDefault(e => e.Id == entry.Id) ?? (EventStandard)entry;
    }

    private EventStandard CreateOfflineEvent(EventTemplate template)
    {
        var compilation = _activityEventModel.GetActivityEventBy(template.ActivityId)?.Compilation;
        return new EventStandard.EventStandardBuilder(_serverTimeProvider)
        {
            Id = _model.GetNextOfflineId(),
            ActivityId = template.ActivityId,
            SiteId = template.SiteId,
            Compilation = new Event.CompilationOrderData { id = compilation?.Id ?? 0, hash = compilation?.Hash ?? string.Empty },
            StartDate = template.StartTime,
            EndDate = template.EndTime,
            DueDate = template.DueDate,
            StartFromDate = template.StartFromDate
        }.Build();
    }

    private void AddAndSave(EventStandard entry)
    {
        UpdateCompilations(new[] { entry });
        _model.AddEvent(entry);
        _model.SaveEvent(entry.Id);
    }

    private void UpdateCompilations(IEnumerable<EventStandard> events)
    {
        foreach (var head in events.Select(e => e.CompilationHead).Where(h => h != null && h.id > 0)
                     .GroupBy(h => h.id).Select(g => g.First()))
        {
            _compilationController.CheckForUpdate(new CompilationHead(head.id, head.hash ?? string.Empty), ResourcePriority.Hight);
        }
    }

    private IReply Perform(string command, object parameters)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _parserFactory.Build();
        requestData.AddHttpParams(HttpParams, parameters);

        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        Logger.Debug($"{command}: {task.Result.Status} {task.Result.ErrorMessage}");
        return task.Result;
    }

    private static ResourceAccess ToResourceAccess(IReply reply)
    {
        return reply.Status switch
        {
            NetOperation.Offline => ResourceAccess.NoInternetConnection,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Error
        };
    }

    private void ItemFinished(ResourceOperationResult result)
    {
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
    }
}
