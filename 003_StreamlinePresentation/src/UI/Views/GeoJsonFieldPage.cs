using GeoJson.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

namespace Streamline.Presentation.UI.Views;

/// <summary>
/// The geo field's drawing, on a page over the form, as the geo field presenter edits it: the map
/// (the web page and bridge MapPage uses) shows the objects the legend leaves on, and its taps,
/// long presses and drags go to the presenter, which hit-tests them with the distances the page
/// works out from the map's coordinates and zoom. Below the map: the legend's switches, the drawing
/// tools, the selected object (the context view) and the objects shown. An object's actions come
/// as an action sheet, a question as an alert; a record's form, the association list and the
/// association form open over the page. Close goes back to the form.
/// </summary>
public class GeoJsonFieldPage : ContentPage
{
    private const string GridRoute = "GridViewPage";
    private const string FormRoute = "COFormPage";
    private const string SelectedColor = "#FF5722";

    /// <summary>
    /// A finger's touch on the map, in the map's pixels (web mercator, 256-pixel tiles: a pixel is
    /// EquatorMetersPerPixel × cos(latitude) / 2^zoom metres).
    /// </summary>
    private const double TouchPixels = 40;
    private const double EquatorMetersPerPixel = 156543.03392;

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJsonFieldPage>();

    private readonly IGeoJsonPresenter _presenter;
    private readonly IMapWebViewBridge _bridge = new MapWebViewBridge();
    private readonly AsyncQueue<Action> _work = new(action => Task.Run(action));
    private readonly bool _readOnly;
    private readonly WebView _map = new();
    private readonly VerticalStackLayout _legend = new() { Spacing = 2 };
    private readonly HorizontalStackLayout _tools = new() { Spacing = 8 };
    private readonly VerticalStackLayout _context = new() { Spacing = 2 };
    private readonly VerticalStackLayout _objects = new() { Spacing = 2 };
    private readonly ActivityIndicator _loading = new();

    /// <summary>
    /// The objects as the presenter last drew and updated them (its own instances).
    /// </summary>
    private List<GeoObject> _drawn = [];
    private bool _isMapReady;
    private Action _onFormSubmitted;

    private GeoJsonFieldPage(string title, bool readOnly)
    {
        _presenter = MauiProgram.Container.Get<IGeoJsonPresenter>();
        _readOnly = readOnly;
        Title = title;
        var close = new Button { Text = "Close" };
        close.Clicked += (_, _) => Navigation.PopAsync(false);
        var panel = new ScrollView
        {
            MaximumHeightRequest = 320,
            Content = new VerticalStackLayout
            {
                Padding = 20,
                Spacing = 12,
                Children = { new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = 16 }, _loading, _legend, _tools, _context, _objects, close }
            }
        };
        Grid.SetRow(panel, 1);
        // The page's own bridge raises the map's events only while the page is shown; the page
        // draws points and lines, no polygons.
        _bridge.MapReady += OnMapReady;
        _bridge.MarkerClicked += OnFeatureTapped;
        _bridge.PolylineClicked += OnFeatureTapped;
        _bridge.MarkerLongPressed += OnFeatureLongPressed;
        _bridge.PolylineLongPressed += OnFeatureLongPressed;
        _bridge.EmptyTapped += OnEmptyTapped;
        _bridge.LineVertexTapped += OnLineHandleTapped;
        _bridge.LineMidpointTapped += OnLineHandleTapped;
        _bridge.FeatureDragEnded += OnFeatureDragEnded;
        _bridge.LineVertexDragEnded += OnLineVertexDragEnded;
        _bridge.LineMidpointDragEnded += OnLineMidpointDragEnded;
        _bridge.ErrorOccurred += OnMapError;
        Content = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) },
            Children = { _map, panel }
        };
    }

    public static Task ShowAsync(string title, int geoJsonId, int coId, int ciId, int fieldId, bool readOnly)
    {
        var navigation = DialogHost.Page?.Navigation;
        if (navigation == null)
            return Task.CompletedTask;

        var page = new GeoJsonFieldPage(title, readOnly);
        page.Attach();
        page._presenter.RequestGeoJsonObjects(geoJsonId, coId, ciId, fieldId, readOnly);
        return navigation.PushAsync(page, false);
    }

    /// <summary>
    /// The map is joined again each time the page shows (a list or form opened over it let it go),
    /// and shows the objects as they are now; a record's form opened from the page has been left.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _bridge.Initialize(_map);
        Draw();
        if (Interlocked.Exchange(ref _onFormSubmitted, null) is { } submitted)
            _work.Enqueue(submitted);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _bridge.Detach();
    }

    /// <summary>
    /// Takes the presenter's callbacks. The page keeps them while it is open, lists and forms over
    /// it included, so what they do (an association) still redraws it.
    /// </summary>
    private void Attach()
    {
        _presenter.StartLoading = () => OnMain(() => _loading.IsRunning = true);
        _presenter.StopLoading = () => OnMain(() => _loading.IsRunning = false);
        _presenter.ShowInfoToast = message => _ = ToastService.ShowInfoAsync(message);
        _presenter.BuildLegendItems = items =>
        {
            var shown = items.ToList();
            OnMain(() => ShowLegend(shown));
        };
        _presenter.DrawGeoJsonObjects = objects =>
        {
            var drawn = objects.ToList();
            OnMain(() =>
            {
                _drawn = drawn;
                Draw();
            });
        };
        _presenter.UpdateGeoJsonObjects = objects =>
        {
            var changed = objects.ToList();
            OnMain(() =>
            {
                _drawn.AddRange(changed.Where(o => !_drawn.Contains(o)));
                Draw();
            });
        };
        _presenter.RemoveGeoJsonObject = removed => OnMain(() =>
        {
            _drawn.Remove(removed);
            Draw();
        });
        _presenter.BuildHoverTools = tools =>
        {
            var shown = tools.ToList();
            OnMain(() => ShowTools(shown));
        };
        _presenter.ShowContextView = item => OnMain(() => Fill(_context, new[] { item.Text, item.Hint }.Where(t => !string.IsNullOrEmpty(t))));
        _presenter.HideContextView = () => OnMain(() => _context.Clear());
        _presenter.ShowPopup = (_, actions) => OnMain(async () =>
        {
            var titles = actions.Select(a => a.Title).ToArray();
            var chosen = await DisplayActionSheetAsync(null, "Cancel", null, titles);
            if (actions.FirstOrDefault(a => a.Title == chosen)?.Action is { } action)
                _work.Enqueue(action);
        });
        _presenter.ConfirmAction = (question, yes, no) => OnMain(async () =>
        {
            if ((await DisplayAlertAsync(string.Empty, question, "Yes", "No") ? yes : no) is { } answer)
                _work.Enqueue(answer);
        });
        _presenter.OpenForm = (coId, ciId, submitted) =>
        {
            _onFormSubmitted = submitted;
            Navigate($"{FormRoute}?coId={coId}&ciId={ciId}");
        };
        _presenter.OpenQuickAssociation = (coId, fieldId) => Navigate($"{GridRoute}?coId={coId}&associationFieldId={fieldId}");
        _presenter.OpenAssociation = (coId, type, addNew) =>
            Navigate($"{GridRoute}?coId={coId}&isPoint={type == GeoJSONObjectType.Point}&addNew={addNew}");
        _presenter.OpenAssociationForm = (coId, ciId, fieldId) => Navigate($"{FormRoute}?coId={coId}&ciId={ciId}&associationFieldId={fieldId}");
        _presenter.TouchDiameterInMetersFrom = at =>
            TouchPixels * EquatorMetersPerPixel * Math.Cos(at.Latitude * Math.PI / 180) / Math.Pow(2, _bridge.Zoom);
        _presenter.DistanceToPoint = (line, point) => point.HaversineDistanceInMeters(ClosestPoint(line, point));
        _presenter.ClosestPointToPoint = ClosestPoint;
    }

    private void OnMapReady()
    {
        _isMapReady = true;
        _bridge.ApplyAppearanceOptions(new AppearanceOptions { IsDrawEnabled = !_readOnly });
        Draw(true);
    }

    private void OnEmptyTapped(double lat, double lng) => _work.Enqueue(() => _presenter.HandleTap(new Coordinates(lat, lng)));

    private void OnFeatureTapped(string id, double lat, double lng) => OnEmptyTapped(lat, lng);

    private void OnLineHandleTapped(string id, int index, double lat, double lng) => OnEmptyTapped(lat, lng);

    private void OnFeatureLongPressed(string id, double lat, double lng) =>
        _work.Enqueue(() => _presenter.HandleLongPress(new Coordinates(lat, lng)));

    private void OnFeatureDragEnded(string id, double lat, double lng)
    {
        if (_drawn.OfType<GeoPoint>().FirstOrDefault(p => IdOf(p) == id) is { } point)
            Drag(new GeoPoint { CollectionId = point.CollectionId, Index = point.Index, Coordinates = new Coordinates(lat, lng) });
    }

    private void OnLineVertexDragEnded(string id, int index, double lat, double lng)
    {
        if (_drawn.OfType<GeoPolyline>().FirstOrDefault(l => IdOf(l) == id) is not { } line || index < 0 || index >= line.Coordinates.Count)
            return;
        var coordinates = line.Coordinates.ToList();
        coordinates[index] = new Coordinates(lat, lng);
        Drag(new GeoPolyline { CollectionId = line.CollectionId, Index = line.Index, Coordinates = coordinates });
    }

    /// <summary>
    /// The map sends GeoJSON positions, longitude first.
    /// </summary>
    private void OnLineMidpointDragEnded(string id, double[][] positions)
    {
        if (_drawn.OfType<GeoPolyline>().FirstOrDefault(l => IdOf(l) == id) is { } line)
            Drag(new GeoPolyline { CollectionId = line.CollectionId, Index = line.Index, Coordinates = positions.Select(p => new Coordinates(p[1], p[0])).ToList() });
    }

    private void Drag(GeoObject moved) => _work.Enqueue(() => _presenter.OnDrag([moved]));

    private void OnMapError(string message) => Logger.Error($"Geo field map: {message}");

    /// <summary>
    /// The objects the legend leaves on: on the map (once it is ready), the selected line with its
    /// handles, and in the list below it.
    /// </summary>
    private void Draw(bool fitBounds = false)
    {
        var shown = _drawn.Where(o => o.IsEnabled).ToList();
        Fill(_objects, shown.Select(o => string.IsNullOrEmpty(o.Name) ? $"#{o.DataId}" : o.Name));
        if (!_isMapReady)
            return;

        var features = new JArray(shown.Select(ToFeature).Where(feature => feature != null));
        _bridge.DrawGeoJsonRaw(new JObject { ["type"] = "FeatureCollection", ["features"] = features }.ToString(Formatting.None), fitBounds);
        if (shown.OfType<GeoPolyline>().FirstOrDefault(line => line.IsSelected) is { } selected)
            _bridge.SelectMapFeature(IdOf(selected));
        else
            _bridge.DeselectMapFeature();
    }

    private static JObject ToFeature(GeoObject geoObject)
    {
        var geometry = geoObject switch
        {
            GeoPoint point => new JObject { ["type"] = "Point", ["coordinates"] = Position(point.Coordinates) },
            GeoPolyline line => new JObject { ["type"] = "LineString", ["coordinates"] = new JArray(line.Coordinates.Select(Position)) },
            _ => null
        };
        if (geometry == null)
            return null;
        var color = geoObject.IsSelected || geoObject.IsLinkedWithSelected ? SelectedColor : (geoObject as GeoPoint)?.MarkerColor ?? geoObject.Color;
        return new JObject
        {
            ["type"] = "Feature",
            ["id"] = IdOf(geoObject),
            ["geometry"] = geometry,
            ["properties"] = new JObject { ["p-name"] = geoObject.Name, ["color"] = color }
        };
    }

    private static JArray Position(Coordinates coordinates) => new(coordinates.Longitude, coordinates.Latitude);

    private static string IdOf(GeoObject geoObject) => $"{geoObject.CollectionId}:{geoObject.Index}";

    /// <summary>
    /// The point of the line nearest to the point, on the local plane LineSegmentFinder measures on
    /// (longitudes shrunk by the cosine of the latitude).
    /// </summary>
    private static Coordinates ClosestPoint(IList<Coordinates> line, Coordinates point) =>
        LineSegmentFinder.ClosestPoint(line.Select(c => new[] { c.Longitude, c.Latitude }).ToArray(), point)
        ?? (line.Count > 0 ? line[0] : point);

    /// <summary>
    /// A switch for each legend item (its name and how many objects it holds); switching one sends
    /// the legend to the presenter, which draws the objects again.
    /// </summary>
    private void ShowLegend(List<GeoLegendItem> items)
    {
        _legend.Clear();
        foreach (var item in items)
        {
            var box = new CheckBox { IsChecked = item.Checked };
            AutomationProperties.SetName(box, $"{item.Name} ({item.Count})");
            box.CheckedChanged += (_, e) =>
            {
                item.Checked = e.Value;
                _work.Enqueue(() => _presenter.OnLegendItemsSwitched(items));
            };
            _legend.Add(box);
        }
    }

    private void ShowTools(List<HoverToolsItem> tools)
    {
        _tools.Clear();
        foreach (var tool in tools)
        {
            var button = new Button { Text = tool.Type switch { HoverToolType.DrawPoint => "Point", HoverToolType.DrawLine => "Line", _ => tool.Type.ToString() } };
            button.Clicked += (_, _) => _work.Enqueue(tool.Action);
            _tools.Add(button);
        }
    }

    private static void Navigate(string route) => OnMain(async () =>
    {
        try
        {
            if (Shell.Current != null)
                await Shell.Current.GoToAsync(route);
        }
        catch (Exception e)
        {
            Logger.Error($"Navigation to {route} failed: {e.Message}", e);
        }
    });

    private static void OnMain(Action action) => MainThread.BeginInvokeOnMainThread(action);

    private static void Fill(VerticalStackLayout layout, IEnumerable<string> lines)
    {
        layout.Clear();
        foreach (var line in lines)
            layout.Add(new Label { Text = line });
    }
}
