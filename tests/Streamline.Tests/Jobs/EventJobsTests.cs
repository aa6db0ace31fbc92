/*
 * Drives the field-event jobs end to end: each test signs in on a fresh AppHost, works the
 * presenters and services the container resolves, then checks both what the screens show and what
 * the stub server stored, read back through ServerEvent. xUnit builds a new instance for every
 * test, so each test gets its own host, and Dispose releases it afterwards. The Collection
 * attribute keeps these tests from running in parallel with the other device tests.
 */
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.USchedulers.Controllers;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Presenters.Bucket;
using Zenralix.Interfaces.Presenters.CreateNewEvent;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans;
using Zenralix.Interfaces.Presenters.SchedulerFe;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The field-event jobs through their presenters and services as the container builds them,
/// against stubs/Server: today's events, the bucket, a new event, an event's report form and the
/// calendar's scheduler items.
/// </summary>
[Collection(DeviceCollection.Name)]
public class EventJobsTests : IDisposable
{
    private readonly AppHost _app = new();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void TodaysEventsAreListedAndOneIsRemoved()
    {
        var presenter = _app.Get<ISchedulerFePresenter>();
        _app.SignInWithEventsToday();

        // Sorting by the zero-padded "HH:mm-HH:mm" text puts the rows in start-time order, for
        // example "09:00-10:00" before "11:00-11:30", whatever order the presenter returns them
        // in.
        var rows = presenter.PrepareEventViewData().OrderBy(r => r.Duration).ToList();
        Assert.Equal(new[] { "Site inspection", "Meter reading" }, rows.Select(r => r.Heading));
        Assert.Equal(new[] { "Head office", "North warehouse" }, rows.Select(r => r.SiteName));
        Assert.Equal(new[] { "09:00-10:00", "11:00-11:30" }, rows.Select(r => r.Duration));
        Assert.Equal("No events for today", presenter.EmptySchedulerMessage);

        var service = _app.Get<ISchedulerFeService>();
        // The index is looked up in a fresh, unsorted PrepareEventViewData list, because
        // GetCurTouchedEvent indexes the presenter's own order, not the sorted rows above.
        var reading = presenter.GetCurTouchedEvent(presenter.PrepareEventViewData().ToList().FindIndex(r => r.Heading == "Meter reading"));
        string message = null;
        service.AfterRemoveEventAction = m => message = m;
        // The server's events/remove only accepts an event that is not closed and whose activity
        // has skip_available set, so this also checks that the seeded data allows removal.
        Assert.True(service.CanRemoveEvent(reading));
        service.RemoveEvent(reading);

        Assert.Equal("Event successfully removed", message);
        Assert.Equal(new[] { "Site inspection" }, presenter.PrepareEventViewData().Select(r => r.Heading));
        // Checks the server side as well: the stored entry must be gone, not just hidden from the
        // list.
        Assert.Null(_app.ServerEvent(802));
    }

    [Fact]
    public void BucketIsListedAndAnEventTakenNow()
    {
        _app.Get<IAuthorizationService>().Login("demo", "demo123");
        _app.SyncSitesAndActivities();
        var service = _app.Get<IBucketService>();
        var refreshed = new SemaphoreSlim(0);
        var stopped = new ManualResetEventSlim();
        // The service calls these UI hooks during a sync, so each one needs a handler; StopRefresh
        // marks the end of the sync and FillEventViewData signals every refresh.
        service.StartRefresh = () => { };
        service.StopRefresh = stopped.Set;
        service.FillEventViewData = () => refreshed.Release();
        service.BucketLoadingPopStart = () => { };
        service.BackToRootViewController = () => { };

        service.SyncBucketEvents();
        Assert.True(stopped.Wait(EventSteps.Timeout));
        var rows = _app.Get<IBucketPresenter>().PrepareEventViewData();
        Assert.Equal(new[] { "Site inspection", "Meter reading" }, rows.Select(r => r.Heading));
        Assert.Equal(new[] { "North warehouse", "City shop" }, rows.Select(r => r.SiteName));
        // Bucket rows show the due date as dd/MM/yyyy.
        Assert.Equal("27/03/2025", rows[1].EndDate);

        Assert.Equal(803, service.GetCurTouchedEvent(1).Id);
        // On the server, events/take_now clears the bucket flag and sets the start to now. The end
        // is the start plus the activity's default_duration in seconds, or plus 3600 when the
        // activity has none.
        service.AcceptRetrieving();
        // Refreshes can arrive more than once, so the test waits on each one until the bucket is
        // down to one row. The timeout turns a missing refresh into a failure instead of a hang.
        while (_app.Get<IBucketPresenter>().PrepareEventViewData().Count != 1)
        {
            Assert.True(refreshed.Wait(EventSteps.Timeout));
        }

        // Once taken, the event leaves the bucket and shows up among today's events.
        var taken = _app.Get<ISchedulerFePresenter>().PrepareEventViewData().Single();
        Assert.Equal(("Meter reading", "City shop"), (taken.Heading, taken.SiteName));
        Assert.False((bool)_app.ServerEvent(803)["bucket"]);
    }

    [Fact]
    public void NewEventIsCreatedForASiteAndAnActivity()
    {
        _app.Get<IAuthorizationService>().Login("demo", "demo123");
        _app.SyncSitesAndActivities();
        var presenter = _app.Get<ICreateNewEventPresenter>();
        var backToScheduler = false;
        presenter.BackToScheduler = () => backToScheduler = true;

        Assert.Equal(new[] { "Site inspection", "Meter reading" }, presenter.ActivitiesNames);
        presenter.ChooseActivity("Meter reading");
        presenter.UpdateTableSource();
        Assert.True(presenter.CreateNewEventTableItems[1].CanEdit);
        presenter.SetChosenSite(303);
        // The result carries the status and the new event's id, which the check below looks up on
        // the server.
        var result = _app.NextEventResult(presenter.CreateEvent);

        Assert.True(backToScheduler);
        Assert.Equal(ResourceAccess.Success, result.Status);
        var row = _app.Get<ISchedulerFePresenter>().PrepareEventViewData().Single();
        Assert.Equal(("Meter reading", "City shop"), (row.Heading, row.SiteName));
        var stored = _app.ServerEvent(result.Id);
        // The server copies the user_id from the signed-in account, and the chosen site id 303 is
        // stored because it is greater than zero.
        Assert.Equal((402L, 303L, 1L), ((long)stored["activity"]["id"], (long)stored["site"]["id"], (long)stored["user_id"]));
    }

    [Fact]
    public void NewEventWithAnActivityThatIsNotListedIsRefused()
    {
        _app.Get<IAuthorizationService>().Login("demo", "demo123");
        _app.SyncSitesAndActivities();
        var presenter = _app.Get<ICreateNewEventPresenter>();
        var backToScheduler = false;
        string error = null;
        presenter.BackToScheduler = () => backToScheduler = true;
        presenter.ShowErrorMessage = message => error = message;

        // "Meter" does not exactly match any activity name, so no activity is chosen: the
        // presenter shows an error and stays on the screen.
        presenter.ChooseActivity("Meter");
        presenter.UpdateTableSource();
        presenter.CreateEvent();

        Assert.Equal(("Please select Activity", false), (error, backToScheduler));
    }

    [Fact]
    public void EventFormIsFilledAndItsReportSent()
    {
        _app.SignInWithEventsToday();
        _app.StandAt(52.5200, 13.4050);
        var form = _app.Get<IEventSchedulerFEPresenter>();
        IList<IEventSchedulerFETableItem> rows = null;
        form.ShowFields = shown => rows = shown;
        form.OpenFolder = form.PrepareEventFieldsViewData;
        // The camera hook at once supplies the bytes 1, 2, 3, which the sent report carries as the
        // base64 text "AQID".
        form.OpenCameraWithCurSource = _ => form.CameraImageReady([1, 2, 3]);

        form.PrepareEventFieldsViewData(801, "");
        Assert.Equal(new[] { "Safety", "Photo of the entrance", "Overall condition", "Additional photo" }, rows.Select(r => r.Heading));
        Assert.Equal(new[] { "Good", "Fair", "Poor" }, rows[2].Options);
        // A null action on the folder row opens it, since OpenFolder is wired to
        // PrepareEventFieldsViewData, so the rows become the folder's two fields.
        rows[0].ActionOnField(0, null);
        Assert.Equal(new[] { "Emergency exits clear", "Notes" }, rows.Select(r => r.Heading));
        rows[0].ActionOnField(0, true);
        rows[1].ActionOnField(1, "Exit B was blocked by boxes; cleared");
        // Reopening the top level shows "2/2" because both fields in the folder are now filled.
        form.PrepareEventFieldsViewData(801, "");
        Assert.Equal("2/2", rows[0].Value);
        rows[1].ActionOnField(1, null);
        // Choosing option index 1 picks "Fair", which the report sends as "fair".
        rows[2].ActionOnField(2, 1);
        Assert.True(rows[1].IsPhotoFilled);
        Assert.Equal("Fair", rows[2].Value);

        var send = _app.Get<IEventSchedulerFESendReportOperation>();
        var result = _app.NextEventResult(send.SendReport);

        Assert.Equal(ResourceAccess.Success, result.Status);
        var report = _app.ServerEvent(801);
        var answers = report["report"]["dynamic"].ToDictionary(d => (string)d["id"], d => (string)d["v"]);
        Assert.Equal("true", answers["safety.exits"]);
        Assert.Equal("fair", answers["condition"]);
        Assert.Equal("AQID", answers["entrance"]);
        Assert.Equal(52.52, (double)report["end_fill_location"]["lat"], 4);
        // The server stores wrong_location exactly as received, so a JSON null here means the
        // client sent null.
        Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, report["wrong_location"].Type);
        // The server marks a reported event closed with state 3, and re-reading it through the
        // client's controller shows Event.States.Sent.
        var sent = _app.Get<IEventController>().GetEventsToday().Single(e => e.Id == 801);
        Assert.True(sent.Closed);
        Assert.Equal(Event.States.Sent, sent.State);
    }

    [Fact]
    public void CalendarViewGetsTheSchedulerItemsOfADateRange()
    {
        _app.Get<IAuthorizationService>().Login("demo", "demo123");

        // The server returns the records of view 1201 of object 102 whose start date falls in [1
        // March, 1 April), where 1 April itself is excluded.
        var result = _app.Get<ICustomUSchedulerController>()
            .GetUSchedulerItems(102, 1201, new DateTime(2025, 3, 1), new DateTime(2025, 4, 1));

        Assert.Equal(ResourceAccess.Enabled, result.Status);
        var item = Assert.Single(result.Result);
        Assert.Equal((102, "work_order"), (item.CoId, item.Alias));
        Assert.Equal(new[] { 2001, 2002 }, item.Records.Select(r => r.Id).OrderBy(id => id));
    }
}
