using Microsoft.Maui.Networking;
using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Presenters.CreateNewEvent;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans;
using Zenralix.Interfaces.Presenters.SchedulerFe;

namespace Streamline.Tests.Events;

/// <summary>
/// The rules the field-event jobs rest on: events made offline, events that may not be removed,
/// and the location check of a report.
/// </summary>
[Collection(DeviceCollection.Name)]
public class EventRulesTests : IDisposable
{
    /// <summary>
    /// One app host per test, ended by Dispose. The collection keeps these tests from running
    /// alongside others, since DeviceServices.Connectivity is set through a static.
    /// </summary>
    private readonly AppHost _app = new();

    public EventRulesTests()
    {
        _app.SignInWithEventsToday();
    }

    private IEventController Events => _app.Get<IEventController>();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void OfflineEventsGetNegativeIdsAndAreMergedAfterSend()
    {
        // With no network, created events stay local: the result reports SyncIsNotGoing and ids
        // count down from -1.
        DeviceServices.Connectivity.Set(NetworkAccess.None);
        var first = CreateMeterReading();
        var second = CreateMeterReading();
        Assert.Equal((ResourceAccess.SyncIsNotGoing, -1L), (first.Status, first.Id));
        Assert.Equal(-2L, second.Id);

        // Sending with no network still marks the local event complete.
        FillFirstRowAndSend(-1, "42");
        Assert.Equal(Event.States.Complete, Events.GetEventsToday().Single(e => e.Id == -1).State);

        DeviceServices.Connectivity.Set(NetworkAccess.Internet, ConnectionProfile.WiFi);
        _app.SyncEventsToday();

        // After the sync, the sent event -1 is gone from the local list while -2, never filled in,
        // stays local.
        var ids = Events.GetEventsToday().Select(e => e.Id).ToList();
        Assert.DoesNotContain(-1, ids);
        Assert.Contains(-2, ids);
        // The server copy is found by its site and bucket flag; its id must now be in the local
        // list and it must carry the value "42".
        var merged = _app.Server.Events.Single(e => (long)e["site"]["id"] == 303 && !(bool)e["bucket"]);
        Assert.Contains((int)merged["id"], ids);
        Assert.Equal("42", (string)merged["report"]["dynamic"].Single(d => (string)d["id"] == "reading")["v"]);
    }

    [Fact]
    public void EventWhoseActivityMayNotBeSkippedIsNotRemoved()
    {
        var service = _app.Get<ISchedulerFeService>();
        var inspection = Events.GetEventsToday().Single(e => e.Id == 801);
        string message = null;
        service.AfterRemoveEventAction = m => message = m;

        // RemoveEvent is called even though CanRemoveEvent is false, to check that it reports
        // through AfterRemoveEventAction and keeps the event both locally and on the server.
        Assert.False(service.CanRemoveEvent(inspection));
        service.RemoveEvent(inspection);

        Assert.Equal("Event 801 may not be removed", message);
        Assert.Contains(Events.GetEventsToday(), e => e.Id == 801);
        Assert.NotNull(_app.ServerEvent(801));
    }

    [Fact]
    public void ReportSentAwayFromTheSiteCarriesTheWrongLocation()
    {
        // Away from the site the send still succeeds, and the server copy records a wrong-location
        // reason and the fill position, compared to 4 decimal places.
        _app.StandAt(48.8566, 2.3522);

        var result = FillFirstRowAndSend(802, "1234.5");

        Assert.Equal(ResourceAccess.Success, result.Status);
        var stored = _app.ServerEvent(802);
        Assert.Equal("Users not being prompted for reason", (string)stored["wrong_location"]["wrong_location_reason"]);
        Assert.Equal(48.8566, (double)stored["end_fill_location"]["lat"], 4);
    }

    private ResourceOperationResult CreateMeterReading()
    {
        var presenter = _app.Get<ICreateNewEventPresenter>();
        presenter.ChooseActivity("Meter reading");
        presenter.UpdateTableSource();
        presenter.SetChosenSite(303);
        return _app.NextEventResult(presenter.CreateEvent);
    }

    private ResourceOperationResult FillFirstRowAndSend(int eventId, string value)
    {
        var form = _app.Get<IEventSchedulerFEPresenter>();
        IList<IEventSchedulerFETableItem> rows = null;
        // Set before PrepareEventFieldsViewData, which hands the rows over through ShowFields;
        // rows stays null if they are not delivered during that call.
        form.ShowFields = shown => rows = shown;
        form.PrepareEventFieldsViewData(eventId, "");
        rows[0].ActionOnField(0, value);
        return _app.NextEventResult(_app.Get<IEventSchedulerFESendReportOperation>().SendReport);
    }
}
