/*
 * Exercises the map, geo field editor, older map and report presenters against the stub server's
 * sample sites and work orders. The constructor logs in and syncs metadata before every test. The
 * presenter tests resolve a presenter, hook its callback properties to capture what it would draw
 * or open, start a load or sync, and wait up to GeoEditor.Timeout. The geo field tests start the
 * real app on a DeviceHost through OpenRoute, tap controls by their screen text and feed map
 * events through Map, a streamline-map URL carrying JSON. GeoEditor.ServerDrawing and ServerGeo
 * read back what reached the server.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Messages;
using Streamline.Presentation.UI.Pages;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using MapGroup = Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map.MapGroup;
using MapLayer = Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map.MapLayer;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Presenters.CoReportPresenter;
using Zenralix.Interfaces.Presenters.CoReportPresenter.Beans;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using GeoLegendSection = Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans.GeoLegendSection;
using Zenralix.Interfaces.Presenters.MapPresenters;



/// <summary>
/// Map, geo and report jobs through their presenters as the container joins them, against
/// stubs/Server and its sample: sites 101 placed on the map (views 1102 map, 1103 map_co2, 1104
/// report), work order 2001 whose route (field 1026) is geo JSON 6001. The route is edited on the
/// app's geo field page on the device host, its map played by the events its web page posts.
/// </summary>
[Collection(DeviceCollection.Name)]
public class MapJobsTests : IDisposable
{
    private const int Sites = 101;
    /// <summary>
    /// The same timeout GeoEditor uses for its server waits, so the screen waits and the server
    /// waits agree.
    /// </summary>
    private static readonly TimeSpan Timeout = GeoEditor.Timeout;
    private readonly AppHost _app = new();
    /// <summary>
    /// Stays null unless a test calls OpenRoute, which is why Dispose uses the null-conditional
    /// call.
    /// </summary>
    private DeviceHost _device;

    public MapJobsTests()
    {
        _app.LoginAndSyncMetadata();
    }

    public void Dispose()
    {
        // The device app was built from the host's container, so it is disposed before the host.
        _device?.Dispose();
        _app.Dispose();
    }

    [Fact]
    public void MapOfAViewDrawsItsGeoJsonWithALegend()
    {
        var presenter = _app.Get<IMapCo2PresenterOptimized>();
        var stopped = new ManualResetEventSlim();
        string raw = null;
        IList<GeoLegendSection> legend = null;
        string title = null;
        presenter.DrawGeoJsonRaw = (json, _) => raw = json;
        presenter.DrawLegend = sections => legend = sections;
        presenter.UpdateTitle = (name, _, _) => title = name;
        // StopLoading marks the end of the load. All callbacks are set before Load so nothing
        // drawn early is missed.
        presenter.StopLoading = stopped.Set;

        presenter.Load(Sites, 1103, 0, 0, 0);

        Assert.True(stopped.Wait(Timeout));
        Assert.Equal("Sites board", title);
        Assert.Contains("North warehouse", raw);
        // Assert.Single both checks there is exactly one legend section and returns it.
        var section = Assert.Single(legend);
        // The section's groups are the three sample sites, expected in name order.
        Assert.Equal(new[] { "City shop", "Head office", "North warehouse" }, section.Groups.Select(g => g.Name));
    }

    [Fact]
    public void GeoFieldIsDrawnAndEditedWithItsTools()
    {
        OpenRoute();

        // The legend starts with three objects, one free point and two free lines. The drawing
        // tools are listed after them.
        Assert.Contains("[x] Objects (3)", _device.Screen());
        Assert.Contains("[x] Free points (1)", _device.Screen());
        Assert.Contains("[x] Free lines (2)", _device.Screen());
        Assert.Contains("(Point) (Line)", string.Join(" ", Lines()));
        // Six screen lines are expected between the (Line) tool button and the (Close) button.
        Assert.Equal(6, Lines().SkipWhile(l => l != "(Line)").Skip(1).TakeWhile(l => l != "(Close)").Count());

        // A free point drawn with the point tool, then a line of two taps with the line tool.
        _device.Tap("Point");
        Map("emptyTapped", 4.90, 52.36);
        // The free drawing holds one point and two lines, three features, so the new point takes
        // it to four.
        GeoEditor.WaitForServer(() => GeoEditor.ServerDrawing(_app).Count == 4);
        _device.Tap("Line");
        Map("emptyTapped", 4.88, 52.35);
        Map("emptyTapped", 4.89, 52.355);
        // The second tap on Line ends the line. Only then is the drawing expected to reach five
        // features.
        _device.Tap("Line");
        GeoEditor.WaitForServer(() => GeoEditor.ServerDrawing(_app).Count == 5);

        // Switching the free lines off in the legend hides them: the free points stay listed.
        Assert.True(_device.WaitFor("[x] Free lines (3)", Timeout), _device.Screen());
        _device.Tap("Free lines");
        Assert.True(_device.WaitUntil(_ => Lines().Count(l => l == "#-1") == 2, Timeout), _device.Screen());

        // Removed from the map through the free point's context actions.
        RunAction(4.91, 52.37, "Remove from map");
        Assert.True(_device.WaitFor("(Yes)", Timeout), _device.Screen());
        _device.Tap("Yes");
        // The wait ends once no feature of the server's drawing has 4.91 in its geometry.
        GeoEditor.WaitForServer(() => !GeoEditor.ServerDrawing(_app).Any(f => f["geometry"]!.ToString().Contains("4.91")));
    }

    [Fact]
    public void RecordIsAssociatedWithAMapObjectAndTheAssociationRemoved()
    {
        OpenRoute();

        RunAction(4.91, 52.37, "Associate");
        // The association list: the user picks work order 2002.
        Assert.True(_device.WaitUntil(s => s.Contains("- Fix loading dock door") && !s.Contains("(busy)"), Timeout), _device.Screen());
        // The association list is the grid page of work orders (object 102), which is why 2001 and
        // 2002 were synced in OpenRoute.
        Assert.True(Shell.Current.CurrentPage is GridViewPage { CoId: 102 });
        _device.Tap("Fix loading dock door");

        Assert.True(_device.WaitUntil(s => s.Contains("(Point)") && s.Contains("Fix loading dock door"), Timeout), _device.Screen());
        // After association, the point is stored as a geo element linked to record 2002 with the
        // same coordinates.
        var associated = GeoEditor.ServerGeo(_app)["elements"]!.Single(e => e.Value<int?>("record_id") == 2002);
        Assert.Equal("[4.91,52.37]", associated["coordinates"]!.ToString(Newtonsoft.Json.Formatting.None));
        // The sample drawing had only this one free point, so no Point geometry should remain in
        // the free drawing.
        Assert.DoesNotContain(GeoEditor.ServerDrawing(_app), f => f["geometry"]!["type"]!.ToString() == "Point");

        RunAction(4.91, 52.37, "Remove association");
        Assert.True(_device.WaitFor("(Yes)", Timeout), _device.Screen());
        _device.Tap("Yes");

        Assert.True(_device.WaitUntil(s => !s.Contains("Fix loading dock door"), Timeout), _device.Screen());
        // Removing the association is expected to put a Point back into the server's free drawing.
        GeoEditor.WaitForServer(() => GeoEditor.ServerDrawing(_app).Any(f => f["geometry"]!["type"]!.ToString() == "Point"));
    }

    [Fact]
    public void OldMapSyncsItsLayersAndSearchesThem()
    {
        var presenter = _app.Get<IMapPresenter>();
        // A semaphore rather than an event, because DrawAnnotations fires once per stage and the
        // test waits for both.
        var drawn = new SemaphoreSlim(0);
        IList<MapLayer> layers = null;
        IList<MapGroup> found = null;
        var searched = new ManualResetEventSlim();
        presenter.DrawAnnotations = l =>
        {
            layers = l;
            drawn.Release();
        };
        presenter.UpdateSearchResults = (groups, _) =>
        {
            found = groups;
            searched.Set();
        };
        // A delay of 1 makes the typed search run almost at once.
        _app.Get<ISearchBehaviourSettings>().InputDelayPerformSearch = 1;

        // Blocking on Result is acceptable here: the sync returns one layer with the three site
        // points.
        var synced = presenter.SyncAreaSync(Sites, 1102, "", "").Result;
        Assert.Equal(3, synced.Single().Points.Count);

        presenter.SyncAreaWithPortalTwoStages(Sites, 1102);
        // Two waits, one per stage. The layers field then holds the second drawing.
        Assert.True(drawn.Wait(Timeout));
        Assert.True(drawn.Wait(Timeout));
        Assert.Equal(new[] { 301, 302, 303 }, layers.SelectMany(l => l.Points).Select(p => p.Id).OrderBy(id => id));
        Assert.True(presenter.ShowQuickSearch(Sites, 1102));

        // "sites_map" is the layer searched. Only site 302 matches "warehouse".
        presenter.OnSymbolTyped("warehouse", ["sites_map"], 0);

        Assert.True(searched.Wait(Timeout));
        var point = found.SelectMany(g => g.Layers).SelectMany(l => l.Points).Single();
        Assert.Equal(302, point.Id);
        Assert.Contains("North warehouse", point.SearchResult);
    }

    [Fact]
    public void ReportIsShownAndItsLinksOpenAViewAFormAndAMap()
    {
        // Site 301 is stored on the device first, so the report and the edit link can find it.
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([301], Sites);
        var presenter = _app.Get<ICoReportPresenter>();
        CoReportEntity shown = null;
        (int, int, string) view = default;
        (int, int) form = default;
        (int, int) map = default;
        presenter.DataSetChangedEvent += (_, args) => shown = args.Value;
        presenter.OpenView = (coId, viewId, query) => view = (coId, viewId, query);
        presenter.OpenForm = (coId, ciId) => form = (coId, ciId);
        presenter.OpenMapView = (coId, viewId, _, _, _, _, _) => map = (coId, viewId);

        presenter.RequestToBuildViewData(Sites, 1104);
        // The grid link becomes OpenView with view 1101 and the query string. The edit link
        // becomes OpenForm for record 301.
        presenter.OnLinkClicked("/co/site/grid/all_sites?category=office");
        presenter.OnLinkClicked("/co/site/301/edit");
        // Asking this presenter for the map view 1102 ends in OpenMapView rather than a report.
        presenter.RequestToBuildViewData(Sites, 1102);

        // No wait comes before these asserts, so the test expects the presenter's events and
        // callbacks to have fired before the calls above returned.
        Assert.Contains("Head office", shown.Data.Single());
        Assert.Equal((Sites, 1101, "category=office"), view);
        Assert.Equal((Sites, 301), form);
        Assert.Equal((Sites, 1102), map);
    }

    /// <summary>
    /// Opens the route (geo JSON 6001) of work order 2001 from its form as the user does: the geo
    /// field's page, with its map, legend and tools.
    /// </summary>
    private void OpenRoute()
    {
        // Both work orders are synced so the association list can offer 2002.
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([2001, 2002], 102);
        // The app is built from the same container as _app, so it shares its login and stub
        // server.
        _device = DeviceHost.Start(() => Streamline.MauiProgram.CreateMauiApp(_app.Container));
        Assert.True(_device.WaitFor("tabs:", Timeout), _device.Screen());
        // Opens work order 2001's form by message. The waits below poll the screen text until the
        // Route field shows and no (busy) marker remains.
        WeakReferenceMessenger.Default.Send(new OpenFormMessage(102, 2001, 1201, null));
        Assert.True(_device.WaitUntil(s => s.Contains("Route") && !s.Contains("(busy)"), Timeout), _device.Screen());
        _device.Tap("Route");
        // The geo page is ready once its web page and tools are on screen and loading has stopped.
        Assert.True(_device.WaitUntil(s => s.Contains("(web page)") && s.Contains("(Line)") && !s.Contains("(busy)"), Timeout), _device.Screen());
    }

    /// <summary>
    /// An event of the map as its web page posts it, at a zoom where a touch reaches about 30 m.
    /// </summary>
    private void Map(string type, double longitude, double latitude) =>
        _device.Navigate("streamline-map://" + Uri.EscapeDataString(new JObject
        {
            ["type"] = type, ["id"] = "", ["lat"] = latitude, ["lng"] = longitude, ["zoom"] = 17
        }.ToString(Newtonsoft.Json.Formatting.None)));

    /// <summary>
    /// Taps the point on the map, long-presses it and chooses the action from its sheet.
    /// </summary>
    private void RunAction(double longitude, double latitude, string action)
    {
        // The click comes before the long press, the order the map page posts them in.
        Map("markerClicked", longitude, latitude);
        Map("markerLongPressed", longitude, latitude);
        Assert.True(_device.WaitFor($"({action})", Timeout), _device.Screen());
        _device.Tap(action);
    }

    /// <summary>
    /// Splits the screen text into lines and trims each, so the asserts can compare whole entries.
    /// </summary>
    private List<string> Lines() => _device.Screen().Split(Environment.NewLine).Select(l => l.Trim()).ToList();
}
