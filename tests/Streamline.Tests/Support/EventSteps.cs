using Newtonsoft.Json.Linq;
using Streamline.Device;
using Xunit;
using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Presenters.CreateNewEvent;
using Zenralix.Interfaces.Presenters.SchedulerFe;

namespace Streamline.Tests.Support;

/// <summary>
/// Steps the field-event tests share: signing in with the sample's events of the day moved to
/// today, the syncs the app's scheduler runs, and waiting for the event controller's results.
/// </summary>
internal static class EventSteps
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Moves the sample's events that are not in the bucket to today (same times, local), signs
    /// in and syncs sites, activities and today's events.
    /// </summary>
    public static void SignInWithEventsToday(this AppHost app)
    {
        var file = Path.Combine(app.ServerData, "events", "events.json");
        var events = JArray.Parse(File.ReadAllText(file));
        foreach (var entry in events.Where(e => !(bool)e["bucket"]))
        {
            foreach (var key in new[] { "start_date", "end_date", "due_date", "start_from_date" })
            {
                var time = DateTimeOffset.Parse((string)entry[key]!).TimeOfDay;
                entry[key] = new DateTimeOffset(DateTime.Today + time).ToString("yyyy-MM-dd HH:mm:ss zzz");
            }
        }

        File.WriteAllText(file, events.ToString());
        app.Get<IAuthorizationService>().Login("demo", "demo123");
        app.SyncSitesAndActivities();
        app.SyncEventsToday();
    }

    public static void SyncSitesAndActivities(this AppHost app)
    {
        var sites = app.Get<ISlSiteController>();
        WaitFor(sites, sites.SyncSlSites);
        var activities = app.Get<IActivityEventController>();
        WaitFor(activities, activities.SyncActivityEvents);
    }

    /// <summary>
    /// Today's events through the scheduler's service, as its pull-to-refresh does.
    /// </summary>
    public static void SyncEventsToday(this AppHost app)
    {
        var stopped = new ManualResetEventSlim();
        var service = app.Get<ISchedulerFeService>();
        service.StopRefresh = stopped.Set;
        service.SyncEvents();
        Assert.True(stopped.Wait(Timeout));
    }

    /// <summary>
    /// Chooses the activity of a new event and, as the due date, the day its end falls on (the due
    /// date is today, the end an hour from now: after 23:00 that is tomorrow, which the form refuses).
    /// </summary>
    public static void ChooseActivity(this ICreateNewEventPresenter presenter, string activity)
    {
        presenter.ChangeTableItemValue(0, activity);
        presenter.ChangeTableItemValue(5, presenter.CreateNewEventTableItems[3].Value[..10]);
    }

    /// <summary>
    /// Runs the action and returns the event controller's next result for one event.
    /// </summary>
    public static ResourceOperationResult NextEventResult(this AppHost app, Action action)
    {
        var result = new TaskCompletionSource<ResourceOperationResult>();
        EventHandler<StatusesResourceItemAccessEventArgs> handler = (_, e) => result.TrySetResult(e.Value);
        var controller = app.Get<IEventController>();
        controller.ResourceItemAccessStatusChangeEvent += handler;
        try
        {
            action();
            Assert.True(result.Task.Wait(Timeout));
            return result.Task.Result;
        }
        finally
        {
            controller.ResourceItemAccessStatusChangeEvent -= handler;
        }
    }

    /// <summary>
    /// Puts the phone at a place and waits until the app's location provider has the fix.
    /// </summary>
    public static void StandAt(this AppHost app, double latitude, double longitude)
    {
        DeviceServices.Geolocation.SetLocation(latitude, longitude);
        var provider = app.Get<ILocationProvider>();
        Assert.True(SpinWait.SpinUntil(() =>
        {
            var point = provider.GetActualLocationPoint();
            return Math.Abs(point.Latitude - latitude) < 1e-6 && Math.Abs(point.Longitude - longitude) < 1e-6;
        }, Timeout));
    }

    /// <summary>
    /// The server's stored copy of an event.
    /// </summary>
    public static JObject ServerEvent(this AppHost app, long id) =>
        app.Server.Events.OfType<JObject>().SingleOrDefault(e => (long)e["id"] == id);

    private static void WaitFor(IControllerEventHandler controller, Action sync)
    {
        var done = new ManualResetEventSlim();
        EventHandler<StatusesResourceAccessEventArgs> handler = (_, _) => done.Set();
        controller.ResourceAccessStatusChangeEvent += handler;
        sync();
        Assert.True(done.Wait(Timeout));
        controller.ResourceAccessStatusChangeEvent -= handler;
    }
}
