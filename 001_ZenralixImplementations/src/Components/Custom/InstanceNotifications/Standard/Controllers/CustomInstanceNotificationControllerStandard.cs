using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Controllers;

/// <summary>
/// Fetches the notifications the server has not delivered yet and keeps them in the notification
/// model. Read marks stay on the device: the server hands each notification out once, so it does
/// not need to learn them. A record counts as notified while its own status in some message of
/// the view is Unread.
/// </summary>
public class CustomInstanceNotificationControllerStandard : ICustomInstanceNotificationController
{
    private const string HttpCommandNotifications = "custom_instances/notifications";

    private readonly ICustomInstanceNotificationModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public CustomInstanceNotificationControllerStandard(ICustomInstanceNotificationModel model,
        INetManager netManager, IRequestParamsData requestParamsData, IParserFactory requestParserBuilder)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// Stores and returns the newly delivered notifications; empty when there are none or the
    /// request fails.
    /// </summary>
    public IList<CustomInstanceNotification> GetNewNotifications()
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandNotifications;
        requestData.Priority = RequestPriority.Background;
        requestData.Parser = _requestParserBuilder.Build();
        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread until the request finishes, so this method is synchronous to
        // its callers.
        task.Wait();
        var reply = task.Result;

        IList<CustomInstanceNotification> notifications = new List<CustomInstanceNotification>();
        // Any non-Ok network status counts as Fail here; timeouts and offline are not told apart.
        var status = reply.Status == NetOperation.Ok ? ResourceAccess.Ok : ResourceAccess.Fail;
        if (status == ResourceAccess.Ok)
        {
            // A null parse result becomes an empty list, which is still handed to the model.
            notifications = reply.GetParsData<List<CustomInstanceNotification>>() ?? [];
            // The model is written only on Ok, so a failed request leaves the stored notifications
            // as they were.
            _model.SetInstanceNotifications(notifications);
        }
        else
        {
            Logger.Error($"GetNewNotifications: {reply.Status} {reply.ErrorMessage}");
        }

        // Raised for both Ok and Fail, so listeners hear of failures too.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        return notifications;
    }

    /// <summary>
    /// The unread records of the view's notifications, each record once.
    /// </summary>
    public IList<NotifiedInstance> GetNotifiedInstancesBy(int coId, int viewId)
    {
        return GetUnreadRecords(_model.GetInstanceNotificationsBy(coId, viewId));
    }

    public bool IsInstanceNotifiedBy(int coId, int viewId, int ciId)
    {
        // One unread occurrence is enough: a record read in one message but unread in another
        // still counts as notified.
        return GetNotifiedInstancesBy(coId, viewId).Any(x => x.Id == ciId);
    }

    public void SetReadNotifiedInstancesBy(int coId, int viewId)
    {
        _model.SetReadNotifiedInstancesBy(coId, viewId);
        // The event id is the object id here, the record id for a single record and 0 for message
        // reads.
        RaiseReadEvent(coId);
    }

    public void SetReadNotifiedInstanceBy(int coId, int viewId, int instanceId)
    {
        _model.SetReadNotifiedInstanceBy(coId, viewId, instanceId);
        RaiseReadEvent(instanceId);
    }

    public int GetInstanceNotificationsCountBy(int coId, int viewId)
    {
        return GetNotifiedInstancesBy(coId, viewId).Count;
    }

    public int GetInstanceNotificationsCountBy(int coId)
    {
        // Dedup runs across all views of the object, so a record unread in two views counts once.
        return GetUnreadRecords(_model.GetInstanceNotificationsBy(coId)).Count;
    }

    public ICustomInstanceNotificationModelReadOnly GetModel()
    {
        return _model;
    }

    public void SetReadFor(string notificationId, string messageId)
    {
        // The read event is raised only when the model reports that something changed.
        if (_model.SetReadFor(notificationId, messageId))
        {
            RaiseReadEvent(0);
        }
    }

    public void SetReadFor(Dictionary<string, IList<string>> messagesIds)
    {
        if (_model.SetReadFor(messagesIds))
        {
            RaiseReadEvent(0);
        }
    }

    public void RemoveOldNotifications(long ticks)
    {
        _model.RemoveOldNotifications(ticks);
        // Listeners get an Ok status after old notifications are dropped, although no request was
        // made.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(ResourceAccess.Ok));
    }

    private static IList<NotifiedInstance> GetUnreadRecords(IEnumerable<CustomInstanceNotification> notifications)
    {
        // Records are flattened over all messages and deduplicated by id, keeping the first.
        // Example: records 5 and 7 unread in one message and 5 unread in another give two records.
        return notifications
            .SelectMany(x => x.Messages)
            .SelectMany(x => x.Records)
            .Where(x => x.Status == NotificationStatus.Unread)
            .GroupBy(x => x.Id)
            .Select(x => x.First())
            .ToList();
    }

    /// <summary>
    /// Lets listeners (the tab bar badge) recount after a read mark.
    /// </summary>
    private void RaiseReadEvent(long id)
    {
        ResourceItemAccessStatusChangeEvent?.Invoke(this,
            new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(id, ResourceAccess.Ok)));
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceNotificationControllerStandard>();
}
