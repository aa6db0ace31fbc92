/*
 * Builds today's scheduler table rows from the event controller and keeps the fetched events, so
 * that a tapped row index can be mapped back to its Event. PrepareEventViewData replaces the
 * stored list and emits rows in that same order, so GetCurTouchedEvent is only valid for indexes
 * into the most recently prepared table. EmptySchedulerMessage starts as a localized "being
 * synchronized" text and is switched to "no events today" when the controller reports a successful
 * resource access.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.SchedulerFe;
 
// ReSharper disable PossibleUnintendedLinearSearchInList
 
namespace Zenralix.Implementations.Presenters.SchedulerFe.Standard;
 
public class SchedulerFePresenter : ISchedulerFePresenter
{
    /// <summary>
    /// Site id that marks an event without a site; such rows show the localized "no site" text.
    /// </summary>
    private const int EmptySiteId = -1;
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SchedulerFePresenter>();
    private readonly IEventController _eventController;
    private readonly IL10NProvider _l10NProvider;
    /// <summary>
    /// Starts empty, so GetCurTouchedEvent fails for any row until PrepareEventViewData has run.
    /// </summary>
    private IList<Event> _events = new List<Event>();
 
    public SchedulerFePresenter(IEventController eventController, IL10NProvider l10NProvider)
    {
        _eventController = eventController;
        _eventController.ResourceAccessStatusChangeEvent += OnRequestDataStatusChangeEvent;
 
        _l10NProvider = l10NProvider;
 
        EmptySchedulerMessage = _l10NProvider.GetStringFor("events_being_synchronized",
            "Events being synchronized, please wait...");
    }
 
    public string EmptySchedulerMessage { get; set; }
 
    public IList<ISchedulerFeTableItem> PrepareEventViewData()
    {
        var tableForToday = new List<ISchedulerFeTableItem>();

        // Replacing _events here keeps row i of the returned table pointing at _events[i].
        _events = _eventController.GetEventsToday();
        
        // Each event becomes one row. A null SiteName shows as "". Duration keeps only the hour
        // and minute, so 9:05 to 10:30 gives "09:05-10:30". With FieldCount 10, FieldFilled 3,
        // MandatoryCount 4 and MandatoryFilled 1: GreenFilled is 3/10 = 0.3, RedFilled adds the 3
        // unfilled mandatory fields for (3+3)/10 = 0.6, and Degree is 1/4 = 0.25. Loading is true
        // while Content is null, and IsStartEdit is false once the event is closed.
        foreach (var item in _events)
            tableForToday.Add(new SchedulerFETableItem(item.Name)
            {
                SiteName = !item.Site.id.Equals(EmptySiteId)
                        ? item.SiteName ?? ""
                        : _l10NProvider.GetStringFor("no_site", "no site"),
                Duration = $"{item.StartDate.Hour:D2}:{item.StartDate.Minute:D2}-{item.EndDate.Hour:D2}:{item.EndDate.Minute:D2}",
                GreenFilled = item.FieldCount != 0 ? (float)item.FieldFilled / (float)item.FieldCount : 0.0f,
                RedFilled = item.FieldCount != 0
                    ? (float)(item.FieldFilled + (item.MandatoryCount - item.MandatoryFilled)) / (float)item.FieldCount
                    : 0.0f,
                    
                // Specific logic depending on the database mandatory_count field.
                Degree = item.MandatoryCount != 0 // If there are any mandatory fields
                         && item.FieldCount!= 0 // If there are any fields at all
                    ? (float)(item.MandatoryFilled) / (float)item.MandatoryCount // The actual division
                    : item.FieldCount > 0
                        ? 1 // If there are no mandatory fields, but there are normal ones - 1
                        : -1, // If there are no fields at all - circle empty (-1)
                        
                Loading = item.Content == null,
                IsSent = item.Closed,
                IsSending = item.State == Event.States.Filling,
                IsStartEdit = item.StartEdit && !item.Closed
            });
        Logger.Debug("tableEventsItems : count " + tableForToday.Count);

        return tableForToday.ToList();
    }

    public Event GetCurTouchedEvent(int row)
    {
        // Throws ArgumentOutOfRangeException when row is outside the last prepared list.
        return _events[row];
    }

    private void OnRequestDataStatusChangeEvent(object? sender, StatusesResourceAccessEventArgs arg)
    {
        // The message is reset first, so any status other than SUCCESS leaves the "being
        // synchronized" text in place.
        EmptySchedulerMessage = _l10NProvider.GetStringFor("events_being_synchronized",
            "Events being synchronized, please wait...");
        if (arg.Value == Statuses.ResourceAccess.SUCCESS)
        {
            EmptySchedulerMessage = _l10NProvider.GetStringFor("no_events_today", "No events for today");
        }
    }
}
