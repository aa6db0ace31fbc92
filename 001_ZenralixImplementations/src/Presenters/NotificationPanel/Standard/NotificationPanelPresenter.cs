using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Components.Services.Notification.EventsArgs;
using Zenralix.Interfaces.Presenters.NotificationPanel;

namespace Zenralix.Implementations.Presenters.NotificationPanel.Standard;

/// <summary>
/// The notifications panel: one row per stored message, newest first, read marks, and where a
/// selected message leads: its record's form when it targets a form with one record, the map when
/// its view is a map view, otherwise the view. A record or view that is no longer there is reported
/// instead.
/// </summary>
public class NotificationPanelPresenter : INotificationPanelPresenter
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NotificationPanelPresenter>();

    private readonly INotificationService _notificationService;
    private readonly ICustomInstanceNotificationController _notificationController;
    private readonly ICustomViewController _customViewController;
    private readonly ICustomInstanceController _instanceController;
    private readonly INotificationsSettings _notificationsSettings;
    private readonly IL10NProvider _l10NProvider;
    /// <summary>
    /// The flag is volatile because the background task writes it while the service event handler
    /// reads it, possibly on another thread.
    /// </summary>
    private volatile bool _isRequesting;

    public NotificationPanelPresenter(INotificationService notificationService,
        ICustomInstanceNotificationController notificationController,
        ICustomViewController customViewController,
        ICustomInstanceController instanceController,
        INotificationsSettings notificationsSettings,
        IL10NProvider l10NProvider)
    {
        _notificationService = notificationService;
        _notificationController = notificationController;
        _customViewController = customViewController;
        _instanceController = instanceController;
        _notificationsSettings = notificationsSettings;
        _l10NProvider = l10NProvider;
        // New notifications fetched by the scheduler refresh the panel too.
        _notificationService.NewNotificationsItemsEvent += OnNewNotificationsItemsEvent;
    }

    public event EventHandler<CustomLocalNotificationItemsArgs> NewDataEvent;

    public Action<string> ShowSpinner { get; set; }
    public Action HideSpinner { get; set; }
    public Action<string> ShowEmptyTableMessage { get; set; }
    public Action HideEmptyTableMessage { get; set; }
    public Action<string> ShowMessage { get; set; }
    public Action<int, int> OpenMap { get; set; }
    public Action<int, int> OpenView { get; set; }
    public Action<int, int, int> OpenForm { get; set; }

    /// <summary>
    /// With sound turned off, the name is empty.
    /// </summary>
    public string RingtoneName => _notificationsSettings.NotificationsSoundEnabled
        ? _notificationsSettings.NotificationsRingtone
        : string.Empty;

    public IList<CustomLocalNotificationItem> RequestToBuildData()
    {
        // There is one item per message, and every message of a notification takes that
        // notification's time. A stored time of 90 becomes 900,000,000 ticks, which is 00:01:30 on
        // day one of year 1. OrderByDescending is stable, so items with equal times keep their
        // stored order.
        var items = _notificationController.GetModel().GetNotifications()
            .SelectMany(notification => notification.Messages.Select(message => new CustomLocalNotificationItem
            {
                NotificationId = notification.Id,
                MessageId = message.Guid,
                Title = message.Title,
                Text = message.Text,
                // Stored times are whole seconds.
                Time = new DateTime(notification.Time * TimeSpan.TicksPerSecond),
                Unread = message.Status == NotificationStatus.Unread
            }))
            .OrderByDescending(x => x.Time)
            .ToList();
        // The empty or non-empty message is shown as a side effect, on the calling thread.
        if (items.Count == 0)
        {
            ShowEmptyTableMessage?.Invoke(_l10NProvider.GetStringFor("no_notifications", "No notifications"));
        }
        else
        {
            HideEmptyTableMessage?.Invoke();
        }

        return items;
    }

    /// <summary>
    /// Fetches new notifications on a background task, then raises NewDataEvent with the whole list.
    /// </summary>
    public void RequestNewData()
    {
        ShowSpinner?.Invoke(_l10NProvider.GetStringFor("loading", "Loading"));
        // Everything inside this task runs off the calling thread, including ShowMessage,
        // HideSpinner and the NewDataEvent handlers. Only ShowSpinner runs on the caller.
        Task.Factory.StartNew(() =>
        {
            // The flag is set inside the task, so service events raised during UpdateNotifications
            // are suppressed. A service event that arrives before the task starts is not.
            _isRequesting = true;
            try
            {
                _notificationService.UpdateNotifications(true);
                RaiseNewDataEvent();
            }
            catch (Exception e)
            {
                Logger.Error($"Refreshing notifications failed: {e.Message}", e);
                ShowMessage?.Invoke(e.Message);
            }
            finally
            {
                // These steps sit in finally so the flag is cleared and the spinner hidden even
                // when the update throws.
                _isRequesting = false;
                HideSpinner?.Invoke();
            }
        });
    }

    public void OnNotificationSelected(string notificationId, string messageId)
    {
        // Both the notification and the message must still be stored, or nothing is marked read.
        var notification = _notificationController.GetModel().GetInstanceNotificationsBy([notificationId]).FirstOrDefault();
        var message = _notificationController.GetModel().GetNotificationMessageBy(notificationId, messageId);
        if (notification == null || message == null)
        {
            ShowMessage?.Invoke(_l10NProvider.GetStringFor("notification_not_found", "The notification is no longer stored"));
            return;
        }

        // The message is marked read before its target is checked, so it counts as read even when
        // the target has gone.
        SetReadFor(notificationId, messageId);
        // A message's own CoId or ViewId overrides the notification's only when it is positive.
        var coId = message.CoId > 0 ? message.CoId : notification.CoId;
        var viewId = message.ViewId > 0 ? message.ViewId : notification.ViewId;
        var records = message.Records;
        var view = _customViewController.GetEntryBy(coId, viewId);
        // The form is opened only for exactly one record. Zero or several records take the view
        // path.
        var isForm = message.Target == NotificationInstanceTarget.Form && records.Count == 1;
        // A record not stored here is asked of the server; one it no longer has is gone.
        if (isForm ? !HasRecord(coId, records[0].Id) : view == null)
        {
            ShowMessage?.Invoke(_l10NProvider.GetStringFor("notification_target_not_found", "What the notification points at is no longer available"));
        }
        else if (isForm)
        {
            OpenForm?.Invoke(coId, viewId, records[0].Id);
        }
        else if (view.ViewType is CustomViewType.Map or CustomViewType.MapCo2)
        {
            OpenMap?.Invoke(coId, viewId);
        }
        else
        {
            OpenView?.Invoke(coId, viewId);
        }
    }

    public void SetReadFor(string notificationId, string messageId)
    {
        _notificationController.SetReadFor(notificationId, messageId);
    }

    /// <summary>
    /// The server is asked only when the record is not found locally, and the lookup is repeated
    /// after the sync.
    /// </summary>
    private bool HasRecord(int coId, int ciId)
    {
        if (_instanceController.GetInstanceBy(coId, ciId) != null)
        {
            return true;
        }

        _instanceController.SyncInstancesForSync([ciId], coId);
        return _instanceController.GetInstanceBy(coId, ciId) != null;
    }

    private void RaiseNewDataEvent()
    {
        NewDataEvent?.Invoke(this, new CustomLocalNotificationItemsArgs(RequestToBuildData()));
    }

    private void OnNewNotificationsItemsEvent(object sender, CustomLocalNotificationItemsArgs args)
    {
        // A refresh asked for through RequestNewData raises the event once, after the update.
        if (!_isRequesting)
        {
            RaiseNewDataEvent();
        }
    }
}
