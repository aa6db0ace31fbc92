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
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using GeoLegendSection = Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans.GeoLegendSection;
using Zenralix.Interfaces.Presenters.MapPresenters;
using Zenralix.Interfaces.Presenters.CustomViews;



/// <summary>
/// Map, geo and report jobs through their presenters as the container joins them, against
/// stubs/Server and its sample: sites 101 placed on the map (views 1102 map, 1103 map_co2, 1104
/// report), work order 2001 whose route (field 1026) is geo JSON 6001.
/// </summary>
[Collection(DeviceCollection.Name)]
public class MapJobsTests : IDisposable
{
    private const int Sites = 101;
    private static readonly TimeSpan Timeout = GeoEditor.Timeout;
    private readonly AppHost _app = new();

    public MapJobsTests()
    {
        _app.LoginAndSyncMetadata();
    }

    public void Dispose() => _app.Dispose();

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
        presenter.StopLoading = stopped.Set;

        presenter.Load(Sites, 1103, 0, 0, 0);

        Assert.True(stopped.Wait(Timeout));
        Assert.Equal("Sites board", title);
        Assert.Contains("North warehouse", raw);
        var section = Assert.Single(legend);
        Assert.Equal(new[] { "City shop", "Head office", "North warehouse" }, section.Groups.Select(g => g.Name));
    }

    [Fact]
    public void GeoFieldIsDrawnAndEditedWithItsTools()
    {
        var editor = new GeoEditor(_app);
        editor.Open();

        Assert.Equal(6, editor.Drawn.Count);
        Assert.Equal(new[] { "Objects", "Free points", "Free lines" }, editor.Legend.Select(l => l.Name));
        Assert.Equal(new[] { HoverToolType.Point, HoverToolType.Line }, editor.HoverTools.Select(t => t.Type));

        // A free point drawn with the point tool, then a line of two taps with the line tool.
        editor.HoverTools.Single(t => t.Type == HoverToolType.Point).Action();
        editor.Presenter.HandleTap(GeoEditor.At(4.90, 52.36));
        editor.WaitForServer(e => e.ServerDrawing().Count == 4);
        editor.HoverTools.Single(t => t.Type == HoverToolType.Line).Action();
        editor.Presenter.HandleTap(GeoEditor.At(4.88, 52.35));
        editor.Presenter.HandleTap(GeoEditor.At(4.89, 52.355));
        editor.HoverTools.Single(t => t.Type == HoverToolType.Line).Action();
        editor.WaitForServer(e => e.ServerDrawing().Count == 5);

        // Switching the free lines off in the legend hides them.
        editor.Legend.Single(l => l.Name == "Free lines").Checked = false;
        editor.Presenter.OnLegendItemsSwitched(editor.Legend);
        editor.WaitForRedraw();
        Assert.All(editor.Drawn.OfType<GeoPolyline>().Where(l => l.IsDefault), l => Assert.False(l.IsEnabled));

        // Removed from the map through the free point's context actions.
        editor.RunAction(GeoEditor.At(4.91, 52.37), "Remove from map");
        editor.WaitForRedraw();
        Assert.DoesNotContain(editor.ServerDrawing(), f => f["geometry"]!.ToString().Contains("4.91"));
    }

    [Fact]
    public void RecordIsAssociatedWithAMapObjectAndTheAssociationRemoved()
    {
        var editor = new GeoEditor(_app);
        (int CoId, int FieldId) opened = default;
        editor.Presenter.OpenQuickAssociation = (coId, fieldId) => opened = (coId, fieldId);
        editor.Open();
        var freePoint = GeoEditor.At(4.91, 52.37);

        editor.RunAction(freePoint, "Associate");
        Assert.Equal((102, 1026), opened);
        // The association list the editor opened: the user picks work order 2002.
        _app.Get<ICustomAssociationViewPresenter>().OnSelected(102, 2002, 1026);
        editor.WaitForRedraw();

        var associated = Assert.Single(editor.Drawn.OfType<GeoPoint>(), p => p.Id == 2002);
        Assert.Equal(4.91, associated.Coordinates.Longitude);
        Assert.DoesNotContain(editor.ServerDrawing(), f => f["geometry"]!["type"]!.ToString() == "Point");

        editor.RunAction(freePoint, "Remove association");
        editor.WaitForRedraw();

        Assert.DoesNotContain(editor.Drawn, o => o.Id == 2002);
        Assert.Contains(editor.ServerDrawing(), f => f["geometry"]!["type"]!.ToString() == "Point");
    }

    [Fact]
    public void OldMapSyncsItsLayersAndSearchesThem()
    {
        var presenter = _app.Get<IMapPresenter>();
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
        _app.Get<ISearchBehaviourSettings>().InputDelayPerformSearch = 1;

        var synced = presenter.SyncAreaSync(Sites, 1102, "", "").Result;
        Assert.Equal(3, synced.Single().Points.Count);

        presenter.SyncAreaWithPortalTwoStages(Sites, 1102);
        Assert.True(drawn.Wait(Timeout));
        Assert.True(drawn.Wait(Timeout));
        Assert.Equal(new[] { 301, 302, 303 }, layers.SelectMany(l => l.Points).Select(p => p.Id).OrderBy(id => id));
        Assert.True(presenter.ShowQuickSearch(Sites, 1102));

        presenter.OnSymbolTyped("warehouse", ["sites_map"], 0);

        Assert.True(searched.Wait(Timeout));
        var point = found.SelectMany(g => g.Layers).SelectMany(l => l.Points).Single();
        Assert.Equal(302, point.Id);
        Assert.Contains("North warehouse", point.SearchResult);
    }

    [Fact]
    public void ReportIsShownAndItsLinksOpenAViewAFormAndAMap()
    {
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
        presenter.OnLinkClicked("/co/site/grid/all_sites?category=office");
        presenter.OnLinkClicked("/co/site/301/edit");
        presenter.RequestToBuildViewData(Sites, 1102);

        Assert.Contains("Head office", shown.Data.Single());
        Assert.Equal((Sites, 1101, "category=office"), view);
        Assert.Equal((Sites, 301), form);
        Assert.Equal((Sites, 1102), map);
    }
}
