using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using Streamline.Messages;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls.Notifications;
using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The notifications page, the in-app drop-down and the map page through their view models as the
/// container joins them, against stubs/Server and its sample: notification n-1 about work order
/// 2004 (view 1201), sites 101 placed on map view 1103. The map's web page stands here as the
/// surface the view model draws on.
/// </summary>
[Collection(DeviceCollection.Name)]
public class PageViewModelJobsTests : IDisposable
{
    /// <summary>
    /// Object ids in the server's sample: 101 holds the sites and 102 holds the work orders that
    /// every notification here points at.
    /// </summary>
    private const int Sites = 101;
    private const int WorkOrders = 102;
    /// <summary>
    /// One limit for every wait in this class, because loads, messages and toasts arrive from other
    /// threads.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();
    /// <summary>
    /// Blocking collections let the test thread wait, with a timeout, for what handlers on other
    /// threads add.
    /// </summary>
    private readonly BlockingCollection<OpenFormMessage> _openedForms = new();
    private readonly BlockingCollection<string> _toasts = new();

    /// <summary>
    /// Each test logs in itself, so server files edited here or at the start of a test are what its
    /// first sync reads.
    /// </summary>
    public PageViewModelJobsTests()
    {
        // The sample's notifications to views are left out: these pages follow n-1.
        EditServerFile("notifications.json", notifications => notifications.Where(n => n.Value<string>("id") != "n-1").ToList().ForEach(n => n.Remove()));
        // View models built with new resolve their services from this container, so it must be set
        // before any of them is constructed.
        MauiProgram.Container = _app.Container;
        // The test instance is the recipient, and Dispose unregisters it. Otherwise forms opened
        // in a later test would reach this disposed collection.
        WeakReferenceMessenger.Default.Register<OpenFormMessage>(this, (_, message) => _openedForms.Add(message));
        // A static event, so it has to be unhooked in Dispose. Otherwise toasts from later tests
        // would be added here.
        ToastService.Shown += OnToast;
    }

    public void Dispose()
    {
        // Static handlers come off before the host goes, so nothing is added while the host shuts
        // down.
        ToastService.Shown -= OnToast;
        WeakReferenceMessenger.Default.UnregisterAll(this);
        _app.Dispose();
    }

    [Fact]
    public void NotificationsPageListsRefreshesAndOpensTheFormMarkingItRead()
    {
        _app.LoginAndSyncMetadata();
        var page = new NotificationsViewModel();

        page.OnAppearing();
        // Only n-1 is left on the server, so one row means the first load has finished.
        WaitUntil(() => page.Notifications.Count == 1 && !page.IsRefreshing);
        var item = OnMain(() => page.Notifications[0]);
        Assert.Equal(("New work order", "Paint shop front was assigned to you", true), (item.Title, item.Text, item.Unread));
        Assert.False(page.IsLoading);

        // The command acts on the selected notification, so the selection is set first.
        page.SelectedNotification = item;
        page.NotificationSelectedCommand.Execute(null);

        // The form request comes through the messenger and may come from another thread, so this
        // waits instead of checking once.
        Assert.True(_openedForms.TryTake(out var opened, Timeout), "no form was opened");
        Assert.Equal((WorkOrders, 2004, 1201), (opened.CoId, opened.CiId, opened.ViewId));
        // After the form is opened, a refresh must still list n-1, now marked read.
        page.RefreshCommand.Execute(null);
        WaitUntil(() => !page.IsRefreshing && page.Notifications.Count == 1 && !page.Notifications[0].Unread);
        page.OnDisappearing();
    }

    [Fact]
    public void NotificationsDropDownShowsANewNotificationAndOpensIt()
    {
        _app.LoginAndSyncMetadata();
        var dropDown = new NotificationsPopup();
        var closed = new ManualResetEventSlim();
        dropDown.CloseRequested += (_, _) => closed.Set();
        dropDown.OnAppearing();
        var service = _app.Get<INotificationService>();
        // This is hooked before UpdateNotifications. A handler added later would miss the items
        // that call raises.
        service.NewNotificationsItemsEvent += (_, args) => args.Value.ToList().ForEach(dropDown.AddItem);

        service.UpdateNotifications();

        // ItemsSource is read on the main thread, after the items the handler posted there.
        WaitUntil(() => dropDown.ItemsSource.Count() == 1);
        var shown = OnMain(() => dropDown.ItemsSource.Single());
        Assert.Equal(("New work order", "Paint shop front was assigned to you"), (shown.Title, shown.Comment));
        Assert.False(string.IsNullOrEmpty(shown.FormattedTime));
        dropDown.OnItemSelected(shown);
        // Selecting an item closes the drop-down and also opens the form. Both are checked.
        Assert.True(closed.Wait(Timeout));
        Assert.True(_openedForms.TryTake(out var opened, Timeout), "no form was opened");
        Assert.Equal((WorkOrders, 2004), (opened.CoId, opened.CiId));
    }

    /// <summary>
    /// The settings page refills its groups keeping a collapsed section collapsed; the section must
    /// still show its rows when it is expanded again.
    /// </summary>
    [Fact]
    public void CollapsedGroupKeepsItsRowsAcrossARefresh()
    {
        // Each call builds a new group, so the refresh below passes an instance other than the one
        // attached and shown.
        Group Section(bool expanded) => new("Network", "Network", expanded,
            [new SettingsItemModel("Host:", "a"), new SettingsItemModel("Port:", "1")]);
        var list = new GroupedList<Group>();
        var shown = Section(true);
        list.AttachHandlers(shown);
        list.SetGroups([shown]);
        // The section starts expanded, so this tap collapses it.
        shown.HeaderTapCommand!.Execute(null);

        // The incoming group is collapsed. The attached one must stay empty and still keep its
        // rows for the next expand.
        list.UpdateGroups([Section(false)]);

        Assert.Empty(shown);
        shown.HeaderTapCommand!.Execute(null);
        Assert.Equal(["Host:", "Port:"], shown.Cast<SettingsItemModel>().Select(i => i.Id));
    }

    [Fact]
    public void NotificationsPageWithoutNotificationsSaysSo()
    {
        // This replaces the file the constructor edited, so the first sync finds no notifications
        // at all.
        File.WriteAllText(Path.Combine(_app.ServerData, "notifications.json"), "[]");
        _app.LoginAndSyncMetadata();
        var page = new NotificationsViewModel();

        page.OnAppearing();

        WaitUntil(() => !page.IsLoading && !page.IsRefreshing && page.IsEmptyMessageVisible);
        Assert.Equal("No notifications", page.EmptyMessage);
        Assert.Empty(page.Notifications);
    }

    [Fact]
    public void ANotificationWhoseRecordOrViewIsGoneIsReportedAndOpensNothing()
    {
        // 2005 is deleted on the server; view 1299 does not exist.
        _app.Server.AddNotification(Notification("n-2", "form", 1201, 2005));
        // n-2 targets a form and n-3 targets a view. With n-1 the page shows three rows.
        _app.Server.AddNotification(Notification("n-3", "view", 1299, 2001));
        _app.LoginAndSyncMetadata();
        var page = new NotificationsViewModel();
        page.OnAppearing();
        WaitUntil(() => page.Notifications.Count == 3 && !page.IsRefreshing);

        foreach (var id in new[] { "n-2", "n-3" })
        {
            page.SelectedNotification = OnMain(() => page.Notifications.Single(n => n.NotificationId == id));
            page.NotificationSelectedCommand.Execute(null);
            // Each failed selection gives exactly one toast, taken here before the next selection.
            Assert.True(_toasts.TryTake(out var toast, Timeout), "nothing was said");
            Assert.Equal("What the notification points at is no longer available", toast);
        }

        Assert.Empty(_openedForms);
    }

    [Fact]
    public void MapPageDrawsTheViewWithItsLegendActionsAndSync()
    {
        // Object 101 gets exactly one action of this type, so the long-press popup offers only
        // that action.
        EditServerFile($"metadata/{Sites}/actions.json", new JArray(new JObject
        {
            ["id"] = 1101, ["hash"] = 1, ["name"] = "Inspect site", ["alias"] = "inspect_site", ["type"] = "map_item_context",
            ["order"] = 1, ["script"] = "true", ["mobile_client_script"] = "", ["condition"] = "true", ["client_only"] = true
        }));
        _app.LoginAndSyncMetadata();
        var map = new MapSurface();
        var page = OpenMap(Sites, 1103, map, out var loads);
        var popups = new BlockingCollection<IList<MapActionItemContext>>();
        page.ShowPopupRequested += (_, actions) => popups.Add(actions);

        // The view model loads only after the page reports it is ready. Each finished load
        // releases one count of loads.
        map.Raise("mapReady");

        Assert.True(loads.Wait(Timeout), "the map did not load");
        Assert.Contains("North warehouse", map.Drawn);
        WaitUntil(() => page.Title == "Sites board");
        var section = Assert.Single(page.LegendViewModel.Sections);
        Assert.Equal(["City shop", "Head office", "North warehouse"], section.Groups.Select(g => g.Name));

        var warehouse = section.Groups.Single(g => g.Name == "North warehouse");
        // Clearing IsSelected alone hides nothing. OnItemToggled raises VisibilityChanged, and
        // that raise reaches map.Hidden through OpenMap's handler.
        warehouse.IsSelected = false;
        page.LegendViewModel.OnItemToggled(warehouse);
        Assert.Equal([warehouse.Id], JArray.Parse(map.Hidden).Values<string>());

        // The legend group's id is sent as the pressed marker's id.
        map.Raise("markerLongPressed", warehouse.Id, 52.55, 13.4);
        Assert.True(popups.TryTake(out var actions, Timeout), "no actions were offered");
        Assert.Equal(["Inspect site"], actions.Select(a => a.Name));

        // The received queue is emptied so the next assertion sees only requests made by the
        // reload.
        ClearReceived();
        page.LoadMapDataCommand.Execute(null);
        Assert.True(loads.Wait(Timeout), "the map did not load again");
        Assert.Contains("custom_instances/views/cache", _app.Server.Received);
        page.Dispose();
    }

    [Fact]
    public void MapOfAViewWithNoGeoObjectsDrawsAnEmptyMapWithoutLegend()
    {
        // View 1203 is a map view on work orders, which have no geo objects. It is added before
        // login so the metadata sync picks it up.
        EditServerFile($"metadata/{WorkOrders}/views.json", views => ((JArray)views).Add(new JObject
        {
            ["id"] = 1203, ["hash"] = 1, ["name"] = "Orders board", ["alias"] = "orders_board", ["type"] = "map_co2",
            ["visible"] = true, ["visibility_rule"] = "true", ["condition_script"] = "", ["order"] = 2,
            ["layout"] = new JObject { ["id"] = 1201 }, ["filter"] = new JObject { ["id"] = 1201 }, ["appearance"] = 0
        }));
        _app.LoginAndSyncMetadata();
        var map = new MapSurface();
        var page = OpenMap(WorkOrders, 1203, map, out var loads);
        var errors = new List<string>();
        page.ShowErrorRequested += errors.Add;

        map.Raise("mapReady");

        Assert.True(loads.Wait(Timeout), "the map did not load");
        // An empty map is still drawn as a collection with no features, not skipped.
        Assert.Empty(JObject.Parse(map.Drawn)["features"]!);
        WaitUntil(() => page.Title == "Orders board");
        Assert.False(page.LegendViewModel.HasLegend);
        // A map with nothing to show is not reported as an error.
        Assert.Empty(errors);
    }

    [Fact]
    public void MapBridgeRaisesTheEventsThePagePosts()
    {
        var bridge = new MapWebViewBridge();
        var seen = new List<string>();
        bridge.MapReady += () => seen.Add("ready");
        bridge.PolygonClicked += (id, lat, lng) => seen.Add($"polygon {id} {lat} {lng}");
        bridge.EmptyTapped += (lat, lng) => seen.Add($"empty {lat} {lng}");
        bridge.LineVertexDragEnded += (id, index, lat, lng) => seen.Add($"vertex {id} {index} {lat} {lng}");
        // The three given points become "3 5", the count and the first coordinate of the middle
        // point.
        bridge.LineMidpointDragEnded += (id, coordinates) => seen.Add($"line {id} {coordinates.Length} {coordinates[1][0]}");
        bridge.ErrorOccurred += message => seen.Add($"error {message}");
        var webView = new WebView();
        // Initialize points the web view at the bridge's own page and takes its navigations as
        // messages.
        bridge.Initialize(webView);

        foreach (var message in new[]
        {
            """{"type":"mapReady"}""",
            """{"type":"polygonClicked","id":"p1","lat":52.5,"lng":13.4}""",
            """{"type":"emptyTapped","lat":1.5,"lng":2.5}""",
            """{"type":"lineVertexDragEnded","id":"l1","index":2,"lat":3,"lng":4}""",
            """{"type":"lineMidpointDragEnded","id":"l1","coordinates":[[1,2],[5,6],[3,4]]}""",
            """{"type":"error","message":"no tiles"}""",
            "not json"
        })
        {
            ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(Microsoft.Maui.WebNavigationEvent.NewPage, null,
                "streamline-map://" + Uri.EscapeDataString(message)));
        }

        Assert.Equal(["ready", "polygon p1 52.5 13.4", "empty 1.5 2.5", "vertex l1 2 3 4", "line l1 3 5", "error no tiles"], seen);
        Assert.Equal(MapWebViewBridge.PageUrl, ((UrlWebViewSource)webView.Source).Url);
    }

    private MapPageViewModel OpenMap(int coId, int viewId, MapSurface map, out SemaphoreSlim loads)
    {
        // The map surface is passed in, so the view model draws on it instead of a web page.
        var page = new MapPageViewModel(coId, viewId, 0, 0, -1, map);
        // Counting from zero makes each Wait pair with exactly one finished load.
        var stopped = new SemaphoreSlim(0);
        loads = stopped;
        // All handlers are wired before OnAppearing, so nothing raised by the first load is
        // missed.
        page.DrawLegendRequested += sections => MainThread.BeginInvokeOnMainThread(() => page.LegendViewModel.LoadLegend(sections));
        page.LegendViewModel.VisibilityChanged += (_, e) => page.UpdateFeatureVisibility(e.VisibleIds.ToList(), e.HiddenIds.ToList());
        // The release is posted to the main thread, so a wait ends only once that thread has
        // reached it.
        page.StopLoadingRequested += () => MainThread.BeginInvokeOnMainThread(() => stopped.Release());
        page.OnAppearing();
        return page;
    }

    private static JObject Notification(string id, string target, int viewId, int recordId) => new()
    {
        ["id"] = id, ["co_id"] = WorkOrders, ["view_id"] = viewId, ["users"] = new JArray(1),
        ["messages"] = new JArray(new JObject
        {
            ["guid"] = "m-" + id, ["title"] = "About " + id, ["text"] = "Look at it", ["target"] = target, ["count"] = 1,
            ["status"] = 0, ["co_id"] = WorkOrders, ["view_id"] = viewId,
            ["records"] = new JArray(new JObject { ["id"] = recordId, ["time"] = 638775672000000000, ["status"] = 0 })
        })
    };

    private void OnToast(object sender, ToastEventArgs args) => _toasts.Add(args.Message);

    /// <summary>
    /// Waits until the condition holds, read on the main thread after what the view model posted
    /// there before.
    /// </summary>
    private static void WaitUntil(Func<bool> condition) =>
        Assert.True(SpinWait.SpinUntil(() => OnMain(condition), Timeout), "the page did not come to the expected state");

    /// <summary>
    /// This blocks the test thread until the main thread has run the read.
    /// </summary>
    private static T OnMain<T>(Func<T> read) => MainThread.InvokeOnMainThreadAsync(read).GetAwaiter().GetResult();

    /// <summary>
    /// Overwrites the whole file with the given content.
    /// </summary>
    private void EditServerFile(string relativePath, JToken content) =>
        File.WriteAllText(Path.Combine(_app.ServerData, relativePath), content.ToString());

    /// <summary>
    /// The edit must change the parsed token in place. Assigning a new token to the parameter is
    /// lost.
    /// </summary>
    private void EditServerFile(string relativePath, Action<JToken> edit)
    {
        var file = Path.Combine(_app.ServerData, relativePath);
        var json = JToken.Parse(File.ReadAllText(file));
        edit(json);
        File.WriteAllText(file, json.ToString());
    }

    private void ClearReceived()
    {
        // Drains the queue of requests the server received. The loop body is empty because
        // TryDequeue does the work.
        while (_app.Server.Received.TryDequeue(out _))
        {
        }
    }

    /// <summary>
    /// Where the map's web page would be: keeps what the view model draws and hides, and posts the
    /// page's events through a real bridge's message entry.
    /// </summary>
    private sealed class MapSurface : IMapWebViewBridge
    {
        /// <summary>
        /// A real bridge used only for its events and message parsing. It is never given a web
        /// view.
        /// </summary>
        private readonly MapWebViewBridge _events = new();

        /// <summary>
        /// Drawn and Hidden hold only the last call's JSON and stay null until the first draw or
        /// hide.
        /// </summary>
        public string Drawn { get; private set; }
        public string Hidden { get; private set; }

        public event Action MapReady { add => _events.MapReady += value; remove => _events.MapReady -= value; }
        public event Action<string, double, double> MarkerClicked { add => _events.MarkerClicked += value; remove => _events.MarkerClicked -= value; }
        public event Action<string, double, double> PolylineClicked { add => _events.PolylineClicked += value; remove => _events.PolylineClicked -= value; }
        public event Action<string, double, double> PolygonClicked { add => _events.PolygonClicked += value; remove => _events.PolygonClicked -= value; }
        public event Action<string, double, double> MarkerLongPressed { add => _events.MarkerLongPressed += value; remove => _events.MarkerLongPressed -= value; }
        public event Action<string, double, double> PolylineLongPressed { add => _events.PolylineLongPressed += value; remove => _events.PolylineLongPressed -= value; }
        public event Action<string, double, double> PolygonLongPressed { add => _events.PolygonLongPressed += value; remove => _events.PolygonLongPressed -= value; }
        public event Action<double, double> EmptyTapped { add => _events.EmptyTapped += value; remove => _events.EmptyTapped -= value; }
        public event Action<string, double, double> FeatureDragEnded { add => _events.FeatureDragEnded += value; remove => _events.FeatureDragEnded -= value; }
        public event Action<string, int, double, double> LineVertexTapped { add => _events.LineVertexTapped += value; remove => _events.LineVertexTapped -= value; }
        public event Action<string, int, double, double> LineMidpointTapped { add => _events.LineMidpointTapped += value; remove => _events.LineMidpointTapped -= value; }
        public event Action<string, int, double, double> LineVertexDragEnded { add => _events.LineVertexDragEnded += value; remove => _events.LineVertexDragEnded -= value; }
        public event Action<string, double[][]> LineMidpointDragEnded { add => _events.LineMidpointDragEnded += value; remove => _events.LineMidpointDragEnded -= value; }
        public event Action SnapEngaged { add => _events.SnapEngaged += value; remove => _events.SnapEngaged -= value; }
        public event Action<string> ErrorOccurred { add => _events.ErrorOccurred += value; remove => _events.ErrorOccurred -= value; }
        public double Zoom => _events.Zoom;

        /// <summary>
        /// Builds the same JSON message the map page would post. A missing id is sent as null.
        /// </summary>
        public void Raise(string type, string id = null, double lat = 0, double lng = 0) =>
            OnMessageReceived(new JObject { ["type"] = type, ["id"] = id, ["lat"] = lat, ["lng"] = lng }.ToString());

        /// <summary>
        /// fitBounds is ignored. Only the drawn GeoJSON is kept for the assertions.
        /// </summary>
        public void DrawGeoJsonRaw(string geoJsonString, bool fitBounds) => Drawn = geoJsonString;
        public void UpdateFeatureVisibility(string visibleJson, string hiddenJson) => Hidden = hiddenJson;
        public void OnMessageReceived(string message) => _events.OnMessageReceived(message);
        /// <summary>
        /// Calls that would only move or style the page do nothing here.
        /// </summary>
        public void ShowInitialPosition(BoundingBox bb) { }
        public void ApplyAppearanceOptions(AppearanceOptions options) { }
        public void ShowLineDrawingCursor(double lng, double lat) { }
        public void HideLineDrawingCursor() { }
        public void SetSnappingEnabled(bool enabled) { }
        public void SelectMapFeature(string id) { }
        public void DeselectMapFeature() { }
        public void Initialize(WebView webView) { }
        public void Detach() { }
    }
}
