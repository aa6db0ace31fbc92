using Newtonsoft.Json.Linq;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

namespace Streamline.Tests.Maps;

/// <summary>
/// The geometry rules the geo editor's operations rest on, through the editor against the
/// sample's geo JSON 6001: free lines L1 (4.8952,52.3702 → 4.9,52.375 → 4.905,52.38) and L2
/// (4.92,52.38 → 4.93,52.385), point 6103 on line 6102, point 6101 of site 302 that may not be
/// edited.
/// </summary>
[Collection(DeviceCollection.Name)]
public class GeoRulesTests : IDisposable
{
    private readonly AppHost _app = new();
    private readonly GeoEditor _editor;

    public GeoRulesTests()
    {
        _app.LoginAndSyncMetadata();
        _editor = new GeoEditor(_app);
    }

    public void Dispose() => _app.Dispose();

    [Fact]
    public void LineMovedOntoAnotherLinesStartIsMergedEndToStart()
    {
        _editor.Open();
        var l1 = _editor.Drawn.OfType<GeoPolyline>().Single(l => l.IsDefault && l.Coordinates.Count == 3);
        // A tap on L1's middle vertex selects L1.
        _editor.Presenter.HandleTap(GeoEditor.At(4.9, 52.375));

        // L1 is dragged so that it ends on L2's start, 4.92,52.38.
        _editor.Presenter.OnDrag([new GeoPolyline
        {
            CollectionId = l1.CollectionId, Index = l1.Index,
            Coordinates = [GeoEditor.At(4.91, 52.37), GeoEditor.At(4.915, 52.375), GeoEditor.At(4.92, 52.38)]
        }]);
        _editor.WaitForRedraw();

        // The merge gives one line: L1's three dragged points, then L2's last point, 4.93,52.385.
        var line = Assert.Single(_editor.ServerDrawing(), f => f["geometry"]!["type"]!.ToString() == "LineString");
        Assert.Equal("[[4.91,52.37],[4.915,52.375],[4.92,52.38],[4.93,52.385]]",
            line["geometry"]!["coordinates"]!.ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void LineBrokenAtAVertexBecomesTwoSegmentsSharingABreakPoint()
    {
        _editor.Open();

        _editor.RunAction(GeoEditor.At(4.9, 52.375), "Break");
        _editor.WaitForRedraw();

        // Elements with ids above 6103 are the ones the break created.
        var elements = _editor.ServerGeo()["elements"]!.OfType<JObject>().Where(e => e.Value<int>("id") > 6103).ToList();
        // Line coordinates are a list of pairs and a point's are a single pair, so the first item
        // tells them apart.
        var segments = elements.Where(e => e["coordinates"]![0] is JArray)
            .Select(e => e["coordinates"]!.ToString(Newtonsoft.Json.Formatting.None)).OrderBy(c => c);
        Assert.Equal(new[] { "[[4.8952,52.3702],[4.9,52.375]]", "[[4.9,52.375],[4.905,52.38]]" }, segments);
        var point = Assert.Single(elements, e => e["coordinates"]![0] is not JArray);
        // The break point belongs to both new segments.
        Assert.Equal(2, point["parents"]!.Count());
        Assert.Single(_editor.ServerDrawing(), f => f["geometry"]!["type"]!.ToString() == "LineString");
    }

    [Fact]
    public void PointMovedOffItsLineLeavesTheLineAndKeepsItsPlace()
    {
        _editor.Open();
        var point = _editor.Drawn.OfType<GeoPoint>().Single(p => p.DataId == 6103);
        _editor.Presenter.HandleTap(point.Coordinates);

        _editor.Presenter.OnDrag([new GeoPoint { CollectionId = point.CollectionId, Index = point.Index, Coordinates = GeoEditor.At(4.955, 52.365) }]);

        // The server is polled until the point has no parent lines.
        _editor.WaitForServer(e => !e.ServerElement(6103)["parents"]!.Any());
        Assert.Equal("[4.955,52.365]", _editor.ServerElement(6103)["coordinates"]!.ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal(3, _editor.ServerElement(6102)["coordinates"]!.Count());
    }

    [Fact]
    public void ObjectThatMayNotBeEditedAndAReadOnlyFieldOfferNoEditing()
    {
        _editor.Open();
        _editor.Presenter.HandleTap(GeoEditor.At(4.91, 52.37));
        Assert.True(_editor.Presenter.CanEditGeoObject);

        _editor.Presenter.HandleTap(GeoEditor.At(4.91, 52.39));
        Assert.False(_editor.Presenter.CanEditGeoObject);

        // A second editor on the same app, opened read-only.
        var readOnly = new GeoEditor(_app);
        readOnly.Open(isReadOnly: true);
        readOnly.Presenter.HandleTap(GeoEditor.At(4.91, 52.37));
        readOnly.Presenter.HandleLongPress(GeoEditor.At(4.91, 52.37));
        // In read-only mode neither the tap nor the long press offers hover tools or a popup.
        Assert.Null(readOnly.HoverTools);
        Assert.Null(readOnly.Popup);
        Assert.False(readOnly.Presenter.CanEditGeoObject);
    }
}
