using Newtonsoft.Json.Linq;
using Streamline.StubServer;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Implementations.Presenters.Notification.Standard;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.Services.LocationStateChecker;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Components.Services.PositionTracking;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators.Beans;
using Zenralix.Interfaces.Components.Services.Update;
using Zenralix.Interfaces.Presenters.ConnectorGraph;
using Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;
using Zenralix.Interfaces.Presenters.CustomObjectsList;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.MoreMenu;
using Zenralix.Interfaces.Presenters.NotificationPanel;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Presenters.Settings;
using Zenralix.Interfaces.Presenters.Settings.Beans;
using Zenralix.Interfaces.Presenters.SpinnerItems;
using Zenralix.Interfaces.Presenters.TabBar;
using Zenralix.Interfaces.Presenters.TabBar.Beans;
using Zenralix.Interfaces.Presenters.TXPresenters;
using Zenralix.Interfaces.Presenters.UserInfo;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The app-wide presenters and background services as the container joins them, against
/// stubs/Server and its sample data (sites 101, work orders 102 with view 1201, notification n-1
/// about work order 2004): each job once, then the branches they decide on.
/// </summary>
[Collection(DeviceCollection.Name)]
public class AppPresenterJobsTests : IDisposable
{
    /// <summary>
    /// The work-order object id in the sample data.
    /// </summary>
    private const int WorkOrders = 102;
    /// <summary>
    /// Every wait is bounded by this, so a missing event fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();

    /// <summary>
    /// The sample's notifications to views are left out: these jobs follow n-1.
    /// </summary>
    public AppPresenterJobsTests() => EditServerFile("notifications.json", notifications => notifications.Where(n => n.Value<string>("id") != "n-1").ToList().ForEach(n => n.Remove()));

    public void Dispose() => _app.Dispose();

    [Fact]
    public async Task TabBarIsBuiltFromTheSyncedObjects()
    {
        _app.LoginAndSyncMetadata();

        var tabs = await _app.Get<ITabBarPresenter>().BuildInitialTabBars();

        // Only custom-object tabs are compared by heading; the scheduler tab must be absent, the
        // notifications badge unset before any update, and More last.
        Assert.Equal(["Sites", "Work orders"], tabs.Where(t => t.ItemType == TabBarSectionItemType.CustomObject).Select(t => t.Heading));
        Assert.DoesNotContain(tabs, t => t.ItemType == TabBarSectionItemType.Scheduler);
        Assert.Null(Assert.Single(tabs, t => t.ItemType == TabBarSectionItemType.Notifications).Badge);
        Assert.Equal(TabBarSectionItemType.More, tabs.Last().ItemType);
    }

    [Fact]
    public void NewNotificationsAreRaisedOnceAndCountedOnTheTabBar()
    {
        _app.LoginAndSyncMetadata();
        var tabBar = _app.Get<ITabBarPresenter>();
        var badges = new List<int>();
        tabBar.ChangeNotificationsTabBadgeEvent += (_, args) => badges.Add(args.Value);
        var service = _app.Get<INotificationService>();
        var raised = new List<CustomLocalNotificationItem>();
        service.NewNotificationsItemsEvent += (_, args) => raised.AddRange(args.Value);

        service.UpdateNotifications();

        var item = Assert.Single(raised);
        Assert.Equal(("n-1", "m-1", "New work order", true), (item.NotificationId, item.MessageId, item.Title, item.Unread));
        Assert.Equal(1, tabBar.UnreadNotificationsCount);
        Assert.Equal(1, badges.Last());

        // A forced update raises nothing again for n-1, which is already known.
        service.UpdateNotifications(forcibly: true);

        Assert.Single(raised);
    }

    [Fact]
    public void NotificationsPanelListsAMessageOpensItsRecordAndMarksItRead()
    {
        _app.LoginAndSyncMetadata();
        var tabBar = _app.Get<ITabBarPresenter>();
        var badges = new List<int>();
        tabBar.ChangeNotificationsTabBadgeEvent += (_, args) => badges.Add(args.Value);
        var panel = _app.Get<INotificationPanelPresenter>();

        // The handler is attached before RequestNewData so an event raised during that call is not
        // missed.
        var items = Wait<IList<CustomLocalNotificationItem>>(done =>
        {
            panel.NewDataEvent += (_, args) => done(args.Value);
            panel.RequestNewData();
        });
        (int, int, int) opened = default;
        panel.OpenForm = (coId, viewId, ciId) => opened = (coId, viewId, ciId);
        panel.OnNotificationSelected(items.Single().NotificationId, items.Single().MessageId);

        Assert.Equal((WorkOrders, 1201, 2004), opened);
        Assert.False(Assert.Single(panel.RequestToBuildData()).Unread);
        // The badge must first have shown 1 and then dropped to 0 once the message was opened.
        Assert.Contains(1, badges);
        Assert.Equal(0, badges.Last());
        Assert.Equal(0, tabBar.UnreadNotificationsCount);
    }

    [Fact]
    public void RecordNotificationCountersAreClearedPerRecord()
    {
        _app.LoginAndSyncMetadata();
        var presenter = _app.Get<NotificationPresenterStandard>();

        var item = Assert.Single(presenter.UpdateNotifications());

        Assert.Equal((WorkOrders, 1201), (item.CoId, item.ViewId));
        Assert.Equal(1, presenter.GetInstanceNotificationsCountBy(WorkOrders, 1201));
        presenter.ClearNotification(WorkOrders, 1201, 2004);
        Assert.Equal(0, presenter.GetInstanceNotificationsCountBy(WorkOrders, 1201));
    }

    [Fact]
    public void ViewSwitcherListsTheObjectsViewsAndRemembersTheActiveOne()
    {
        _app.LoginAndSyncMetadata();
        var switcher = _app.Get<ISpinnerItemPresenter>();

        var item = Assert.Single(switcher.PrepareSpinnerViewData(WorkOrders));

        Assert.Equal(("Open work orders", 1201), (item.Name, item.Id));
        Assert.Equal(1201, switcher.LastActiveView);
    }

    [Fact]
    public void ViewScriptsAskTheUserThroughTheJsUiActions()
    {
        // The view's visibility rule becomes a confirm() script, so every PrepareSpinnerViewData
        // call asks once: two calls, two questions.
        EditServerFile($"metadata/{WorkOrders}/views.json", views => views[0]["visibility_rule"] = "confirm('Show open orders?')");
        _app.LoginAndSyncMetadata();
        var asked = new List<string>();
        // Captured by ConfirmFunc, so changing it changes the reply to the next question.
        var answer = false;
        _app.Get<IJsUiActionsPresenter>().ConfirmFunc = message =>
        {
            asked.Add(message);
            return answer;
        };
        var switcher = _app.Get<ISpinnerItemPresenter>();

        Assert.DoesNotContain(switcher.PrepareSpinnerViewData(WorkOrders), i => i.Id == 1201);
        answer = true;
        Assert.Contains(switcher.PrepareSpinnerViewData(WorkOrders), i => i.Id == 1201);
        Assert.Equal(["Show open orders?", "Show open orders?"], asked);
    }

    [Fact]
    public void MoreMenuShowsTheUserAndTheLastServerSync()
    {
        _app.LoginAndSyncMetadata();
        var menu = _app.Get<IMoreMenuPresenter>();

        Wait<bool>(done =>
        {
            menu.SourceUpdatedEvent += (_, _) => done(true);
            menu.RequestLoad();
        });

        Assert.Equal("Dana Demo", menu.GetUserInfo().DisplayName);
        var serverSync = Assert.Single(menu.GetItems(), i => i.Route == "serversync");
        // Only the digit layout is checked, not the order of day and month.
        Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d$", serverSync.Subheading);
        Assert.False(serverSync.ShouldSpinIcon);
        Assert.DoesNotContain(menu.GetItems(), i => i.Heading is "Scheduler" or "TX Manager");
    }

    [Fact]
    public void ServerSyncReportsTheStepThatFailed()
    {
        // Failing the views command must fail the sync and name the object-models step in the
        // message.
        _app.Server.Register("custom_objects/views", _ => Reply.Error(Status.Error, "Views are not available"));
        var operation = _app.Get<IServerSyncOperation>();
        var changes = 0;
        operation.StatesChangedEvent += (_, _) => changes++;

        Assert.False(RunMetadataSync(login: true));

        Assert.Equal(ServiceStateValue.Error, operation.GetStateValue());
        Assert.StartsWith("custom objects models:", operation.GetMessage());
        Assert.True(changes > 0);
    }

    [Fact]
    public void SettingsAreListedAndSavedOnlyBeforeLogin()
    {
        var presenter = _app.Get<ISettingsPresenter>();
        var notifications = _app.Get<INotificationsSettings>();

        Assert.Contains(presenter.ConstructSettingsItems().SelectMany(g => g.SectionItems), i => i.Header == "Host:");
        // Before login the save is applied; after login the same kind of save is ignored and the
        // sound stays off.
        presenter.UpdateSettings([new SettingsItemResult("Notifications sound:", null, false)]);
        Assert.False(notifications.NotificationsSoundEnabled);

        _app.LoginAndSyncMetadata();
        presenter.UpdateSettings([new SettingsItemResult("Notifications sound:", null, true)]);
        Assert.False(notifications.NotificationsSoundEnabled);
    }

    [Fact]
    public void UserInfoListsTheSignedInUser()
    {
        _app.LoginAndSyncMetadata();
        var presenter = _app.Get<IUserInfoPresenter>();

        var rows = Wait<Dictionary<string, string>>(done =>
        {
            presenter.UserInfoData += (_, args) => done(args.Value.ToDictionary(i => i.Header, i => i.Value));
            presenter.RequestUserInfo();
        });

        Assert.Equal(("demo", "Dana Demo", "demo@example.com"), (rows["Login"], rows["Name"], rows["E-mail"]));
        Assert.Equal(_app.Get<ISettings>().Host, rows["Server"]);
    }

    [Fact]
    public void ObjectsListShowsTheVisibleObjectsWithTheUsersFavourites()
    {
        _app.LoginAndSyncMetadata();
        var list = _app.Get<ICustomObjectsListPresenter>();

        LoadObjects(list);
        list.ToggleFavorite(WorkOrders);

        Assert.Equal([("Sites", false), ("Work orders", true)], list.GetVisibleObjects().Select(o => (o.Name, o.IsFavorite)));
        Assert.True(list.IsLoaded);
    }

    [Fact]
    public void ObjectsListDropsAnObjectWhoseAccessIsTakenAway()
    {
        _app.LoginAndSyncMetadata();
        var list = _app.Get<ICustomObjectsListPresenter>();
        LoadObjects(list);
        // With the permission rule false on the server, the next metadata sync must drop the
        // object.
        EditServerFile($"metadata/{WorkOrders}/permissions.json", permissions => permissions[0]["rule"] = "false");

        Wait<bool>(done =>
        {
            list.SourceUpdatedEvent += (_, _) =>
            {
                // Earlier updates may still list the object, so the wait ends only on one without
                // it.
                if (list.GetVisibleObjects().All(o => o.Id != WorkOrders))
                {
                    done(true);
                }
            };
            Assert.True(RunMetadataSync());
        });

        Assert.Equal(["Sites"], list.GetVisibleObjects().Select(o => o.Name));
    }

    [Fact]
    public void TxManagerListsTheUploadedFile()
    {
        _app.LoginAndSyncMetadata();
        var records = _app.Get<ICustomInstanceController>();
        var tx = _app.Get<ITXManagerPresenter>();
        // Completion events may fire before any row is complete; TrySetResult keeps the first
        // complete one and ignores the rest.
        var complete = new TaskCompletionSource<bool>();
        tx.PrepareDownloadViewDataCompleteEvent += (_, _) =>
        {
            if (tx.DownloadViewData.Any(r => r.IsComplete))
            {
                complete.TrySetResult(true);
            }
        };
        records.SyncInstancesForSync([2002], WorkOrders);
        // The file is written under temp id -7 before the attachment is created; its 5 bytes match
        // the size given and the "5 B" shown.
        _app.Get<IStorageManager>().WriteFile(PathHelper.GetOriginAttachmentSubPath(-7, WorkOrders, 2002, "photo.txt"), "hello"u8.ToArray());

        records.CreateAttachmentSync(WorkOrders, 2002, new AttachmentInfo("photo.txt", 5, 0, 0, 0) { TempId = -7 });

        Assert.True(complete.Task.Wait(Timeout), "the upload did not complete");
        var row = Assert.Single(tx.DownloadViewData);
        Assert.Equal(("photo.txt", 1f, false), (row.Heading, row.Progress, row.IsError));
        var details = tx.GetTXRowDetailsData(0);
        Assert.Equal(("photo.txt", "5 B", "Success"), (Path.GetFileName(details.FileName), details.Size, details.Status));
    }

    [Fact]
    public void ConnectorGraphLinksTwoEndsAndGivesTheValueBack()
    {
        var presenter = _app.Get<IConnectorGraphPresenter>();
        // A blocking collection so the test can wait for updates raised on another thread; Take
        // fails after Timeout.
        var updates = new System.Collections.Concurrent.BlockingCollection<ConnectorGraphValue>();
        presenter.NeedUpdateData += (_, args) => updates.Add(args.Value);
        (bool changed, string value) closed = default;
        presenter.ClosePage = (changed, value) => closed = (changed, value);

        presenter.SetUpPresenter(new CustomObjectFormItem { FieldValue = GraphJson, IsEnabled = true });
        // Drains the update raised by SetUpPresenter so the next Take sees the touch.
        Take(updates);
        presenter.OnTouched("a1");
        Assert.True(Take(updates).GetItemBy("a1").IsSelected);
        presenter.OnTouched("b1");
        var link = Assert.Single(Take(updates).Links);
        presenter.RequestLeavePage(true);

        Assert.Equal(("a1", "b1"), (link.From, link.To));
        Assert.True(closed.changed);
        Assert.Equal("b1", JObject.Parse(closed.value)["links"]![0]!.Value<string>("to"));
    }

    [Fact]
    public void ConnectorGraphAsksBeforeRemovingALinkAndIgnoresTouchesWhenReadOnly()
    {
        var presenter = _app.Get<IConnectorGraphPresenter>();
        var updates = new System.Collections.Concurrent.BlockingCollection<ConnectorGraphValue>();
        presenter.NeedUpdateData += (_, args) => updates.Add(args.Value);
        var asked = new System.Collections.Concurrent.BlockingCollection<Action>();
        presenter.ConfirmRequest = (_, yes) => asked.Add(yes);
        var linked = JObject.Parse(GraphJson);
        linked["links"] = new JArray(new JObject { ["from"] = "a1", ["to"] = "b1" });

        presenter.SetUpPresenter(new CustomObjectFormItem { FieldValue = linked.ToString(), IsEnabled = true });
        Take(updates);
        // Touching an end that is already linked asks first; the link goes only once the given
        // action runs.
        presenter.OnTouched("b1");
        Assert.True(asked.TryTake(out var removeLink, Timeout));
        removeLink();
        Assert.Empty(Take(updates).Links);

        presenter.SetUpPresenter(new CustomObjectFormItem { FieldValue = GraphJson, IsEnabled = false });
        Take(updates);
        presenter.OnTouched("a1");
        // In read-only mode, no update within 300 ms counts as the touch being ignored.
        Assert.False(updates.TryTake(out _, TimeSpan.FromMilliseconds(300)));
    }

    [Fact]
    public void JsBackgroundActionsOpenARecordsFormAndCreateOnAView()
    {
        _app.LoginAndSyncMetadata();
        var records = _app.Get<ICustomInstanceController>();
        records.SyncInstancesForSync([2002], WorkOrders);
        var presenter = _app.Get<IJsBgActionsPresenter>();
        (int coId, int ciId) form = default, created = default;
        presenter.OpenForm = (coId, ciId, _, _, _, _) => form = (coId, ciId);
        presenter.OpenFormOnMap = (coId, ciId, _) => created = (coId, ciId);

        presenter.OpenRecord(WorkOrders, 2002, 1201, []);
        presenter.CreateOnView(WorkOrders, 1201, [], "edit");

        Assert.Equal((WorkOrders, 2002), form);
        Assert.Equal(WorkOrders, created.coId);
        // CreateOnView makes a new record with its own id, and it is stored.
        Assert.NotEqual(2002, created.ciId);
        Assert.NotNull(records.GetInstanceBy(WorkOrders, created.ciId));
    }

    [Fact]
    public void UpdateServiceOffersTheNewerReleaseAndOpensItsLink()
    {
        _app.LoginAndSyncMetadata();
        var update = _app.Get<IUpdateService>();
        var changes = 0;
        update.NewReleaseAvailableStateChangedEvent += (_, _) => changes++;
        string asked = null, opened = null;
        update.ConfirmInstallUpdate = (message, answer) =>
        {
            asked = message;
            // Accepting opens the release link through RunUrl.
            answer(true);
        };
        update.RunUrl = url => opened = url;

        update.CheckUpdates(forcibly: true);

        Assert.True(update.IsNewReleaseAvailable);
        Assert.Equal(1, changes);
        Assert.Equal("Version 1.1.0 brings the new calendar. Install it now?", asked);
        Assert.Equal("https://server.example/apps/streamline-1.1.0.apk", opened);
    }

    [Fact]
    public void UpdateServiceIsQuietWithoutANewerReleaseAndForADayAfterASkip()
    {
        _app.LoginAndSyncMetadata();
        var update = _app.Get<IUpdateService>();
        var asked = 0;
        update.ConfirmInstallUpdate = (_, answer) =>
        {
            asked++;
            answer(false);
        };

        update.CheckUpdates(forcibly: true);
        Assert.Equal(1, asked);
        // Cleared so the next check can be seen to send no request: after a declined offer an
        // unforced check stays quiet.
        ClearReceived();
        update.CheckUpdates();
        Assert.DoesNotContain("mobile_clients/latest", _app.Server.Received);

        // With the server's version code at 1 the release is no longer newer, so no offer is made.
        EditServerFile("mobile_clients.json", releases => releases["android"]!["version_code"] = 1);
        update.CheckUpdates(forcibly: true);
        Assert.False(update.IsNewReleaseAvailable);
        Assert.Equal(1, asked);
    }

    [Fact]
    public void PositionIsSentOncePerIntervalAndTheNearestSiteKept()
    {
        _app.LoginAndSyncMetadata();
        var tracking = _app.Get<IPositionTrackingService>();

        tracking.SendPositionIfNeed();
        // A second call within the interval sends nothing, so the server holds one position.
        tracking.SendPositionIfNeed();

        var position = Assert.Single(_app.Server.Positions);
        Assert.Equal((52.52, 13.405), (position.Value<double>("lat"), position.Value<double>("long")));
        Assert.Equal(301, tracking.GetFirstNearestSiteIdOrDefault());
        Assert.Equal([301], tracking.NearestSitesIds());
    }

    [Fact]
    public void LocationStateIsReportedWhenItChanges()
    {
        _app.LoginAndSyncMetadata();
        var checker = _app.Get<ILocationStateCheckerService>();
        var states = new List<LocationStateAction>();
        checker.LocationStateChangeEvent += (_, args) => states.Add(args.Value);

        checker.CheckLocationState();
        // An unchanged state is reported only once.
        checker.CheckLocationState();

        Assert.Equal([LocationStateAction.Ok], states);
    }

    [Fact]
    public void SchedulerRunsEveryJobOnStartAndStopsThem()
    {
        _app.LoginAndSyncMetadata();
        var scheduler = _app.Get<ISchedulerConfigurator>();
        var sync = _app.Get<ICustomObjectSynchronisationServiceExtended>();
        var metadataDone = new TaskCompletionSource<bool>();
        sync.StopSynchronisationEvent += (_, _) => metadataDone.TrySetResult(true);
        // Cleared so Received holds only the commands the scheduler sends.
        ClearReceived();

        scheduler.StartScheduler();

        Assert.True(metadataDone.Task.Wait(Timeout), "the metadata sync did not end");
        Assert.Equal(SchedulerStates.Running, scheduler.State);
        Assert.Subset(_app.Server.Received.ToHashSet(), new HashSet<string>
        {
            "users/position", "events", "activities/hash", "sites/hash", "custom_objects/updates",
            "custom_instances/notifications", "mobile_clients/settings", "mobile_clients/latest"
        });

        scheduler.PauseScheduler();
        Assert.Equal(SchedulerStates.Paused, scheduler.State);
        ClearReceived();
        scheduler.StartScheduler();
        Assert.Equal(SchedulerStates.Running, scheduler.State);
        // Resuming after a pause must not rerun these jobs at once.
        Assert.DoesNotContain(_app.Server.Received, cmd => cmd is "users/position" or "events" or "mobile_clients/latest");

        scheduler.StopScheduler();
        Assert.Equal(SchedulerStates.Stopped, scheduler.State);
    }

    private const string GraphJson = """
        {"graph": [
          {"id": "L", "name": "Left panel", "positionType": "left", "type": "root"},
          {"id": "a1", "name": "Port A1", "positionType": "left", "type": "end", "parent": "L"},
          {"id": "R", "name": "Right panel", "positionType": "right", "type": "root"},
          {"id": "b1", "name": "Port B1", "positionType": "right", "type": "end", "parent": "R"}
        ], "links": []}
        """;

    private static ConnectorGraphValue Take(System.Collections.Concurrent.BlockingCollection<ConnectorGraphValue> updates)
    {
        Assert.True(updates.TryTake(out var value, Timeout), "the graph was not updated");
        return value;
    }

    private static T Wait<T>(Action<Action<T>> start)
    {
        var done = new TaskCompletionSource<T>();
        // TrySetResult keeps the first answer and ignores later events.
        start(value => done.TrySetResult(value));
        Assert.True(done.Task.Wait(Timeout), "the answer did not come");
        return done.Task.Result;
    }

    /// <summary>
    /// Ends on the first source update; the IsLoaded value passed on is not checked.
    /// </summary>
    private void LoadObjects(ICustomObjectsListPresenter list) => Wait<bool>(done =>
    {
        list.SourceUpdatedEvent += (_, _) => done(list.IsLoaded);
        list.RequestLoad();
    });

    /// <summary>
    /// Runs the metadata sync, after logging in when asked: true when it finished, false when the
    /// object models step failed.
    /// </summary>
    private bool RunMetadataSync(bool login = false) => _app.SyncMetadata(login
        ? () =>
        {
            _app.Get<IAuthorizationService>().Login("demo", "demo123");
            _app.Get<ICustomObjectSynchronisationServiceExtended>().SyncCOResources();
        }
        : null);

    private void EditServerFile(string relativePath, Action<JToken> edit)
    {
        var file = Path.Combine(_app.ServerData, relativePath);
        var json = JToken.Parse(File.ReadAllText(file));
        edit(json);
        File.WriteAllText(file, json.ToString());
    }

    private void ClearReceived()
    {
        // Received is drained one item at a time until it is empty.
        while (_app.Server.Received.TryDequeue(out _))
        {
        }
    }
}
