/*
 * Connects the event controller to a view through assignable callback properties, any of which may
 * be left null and is then skipped. The constructor subscribes to both controller status events,
 * so every resource or item status change calls FillEventViewData through ReloadEvents. SyncEvents
 * runs the day's sync on a background task, bracketed by StartRefresh and StopRefresh. RemoveEvent
 * runs on the caller's thread and reports either a localized success text or the controller's
 * error message through AfterRemoveEventAction.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.SchedulerFe;
 
namespace Zenralix.Implementations.Presenters.SchedulerFe.Standard;
 
public class SchedulerFEService : ISchedulerFeService
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SchedulerFEService>();
    private readonly IEventController _eventController;
    private readonly string _successRemoveEventMessage;

    public SchedulerFEService(IEventController eventController, IL10NProvider l10NProvider)
    {
        _eventController = eventController;
        // Both handlers only log and then call ReloadEvents, so the view refills whichever kind of
        // status change arrives.
        _eventController.ResourceAccessStatusChangeEvent += OnRequestDataStatusChangeEvent;
        _eventController.ResourceItemAccessStatusChangeEvent += OnRequestItemDataStatusChangeEvent;

        // Resolved once here, with an English fallback if the key has no translation.
        _successRemoveEventMessage = l10NProvider.GetStringFor("success_remove_event_msg", "Event successfully removed");
    }

    public Action? StartRefresh { get; set; }
    public Action? StopRefresh { get; set; }
    public Action? FillEventViewData { get; set; }
    public Action? SyncEventErrorAction { get; set; }
    public Action<string>? AfterRemoveEventAction { get; set; }

    public void ReloadEvents()
    {
        Logger.Debug("Start ReloadEvents");
 
        FillEventViewData?.Invoke();
    }
    
    public void SyncEvents()
    {
        Logger.Debug("Start SyncEvents");

        // StartRefresh runs on the caller's thread, while StopRefresh and SyncEventErrorAction run
        // on the task's thread-pool thread.
        StartRefresh?.Invoke();
        
        // The task is not awaited or returned, so SyncEvents returns as soon as the task is
        // queued.
        Task.Factory.StartNew(() =>
        { 
            try
            { 
                var result = _eventController.SyncEventsTodaySync();
                // Any status other than SUCCESS triggers the error callback; an exception is only
                // logged and does not trigger it.
                if (result != Statuses.ResourceAccess.SUCCESS)
                    SyncEventErrorAction?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error($"SyncEvents throw {e.Message} {e.StackTrace}", e);
            }
            // Placed after the try/catch so the refresh indicator stops whether the sync
            // succeeded, failed or threw.
            StopRefresh?.Invoke();
        });
    }

    public bool CanRemoveEvent(Event removeEvent)
    {
        return _eventController.CanRemoveEvent(removeEvent);
    }

    public void RemoveEvent(Event removeEvent)
    {
        var result = _eventController.RemoveEventSync(removeEvent);
        // Callers get a single string: the preloaded success text for SUCCESS, and
        // result.ErrorMessage for any other status.
        AfterRemoveEventAction?.Invoke(result.Status == Statuses.ResourceAccess.SUCCESS ? _successRemoveEventMessage : result.ErrorMessage);
    }
 
    private void OnRequestItemDataStatusChangeEvent(object? sender, StatusesResourceItemAccessEventArgs arg)
    {
        Logger.Debug($"OnRequestItemDataStatusChangeEvent: {$"Sender {sender}, Status = {arg.Value}"}");
 
        ReloadEvents();
    }
 
    private void OnRequestDataStatusChangeEvent(object? sender, StatusesResourceAccessEventArgs arg)
    {
        Logger.Debug($"OnRequestDataStatusChangeEvent: Sender {sender}, Status = {arg.Value}");
 
        ReloadEvents();
    }
}
