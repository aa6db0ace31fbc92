using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Streamline.Messages;
using Streamline.Presentation.Services;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// The map of a view's geo objects: the map presenter draws into the page's WebView through the
/// bridge, and the map's taps, long presses and drags go back to the presenter. The legend, hover
/// tools, action sheet, messages and spinner are handed to the page as requests. The map is loaded
/// once the web page reports it is ready, again on each later appearance and on a sync.
/// </summary>
public partial class MapPageViewModel : ObservableObject, IDisposable
{
    private const string GridRoute = "GridViewPage";
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapPageViewModel>();

    private readonly int _coId;
    private readonly int _viewId;
    private readonly int _embeddedCoId;
    private readonly int _recordId;
    private readonly int _formId;
    private readonly IMapWebViewBridge _bridge;
    private readonly IMapCo2PresenterOptimized _presenter;
    /// <summary>
    /// Set once the WebView reports ready and never reset, so later appearances load at once.
    /// </summary>
    private bool _isMapReady;

    [ObservableProperty] private string _title = string.Empty;

    [ObservableProperty] private string _subtitle = string.Empty;

    public MapPageViewModel(int coId, int viewId, int embeddedCoId, int recordId, int formId, IMapWebViewBridge bridge)
    {
        _coId = coId;
        _viewId = viewId;
        _embeddedCoId = embeddedCoId;
        _recordId = recordId;
        _formId = formId;
        _bridge = bridge;
        _presenter = MauiProgram.Container.Get<IMapCo2PresenterOptimized>();
        LoadMapDataCommand = new RelayCommand(LoadMapData);
    }

    public event Action<string> ShowErrorRequested;
    public event Action<string> ShowInfoRequested;
    public event Action<IList<GeoLegendSection>> DrawLegendRequested;
    public event Action<IList<IList<HoverToolsItem>>> BuildHoverToolsRequested;
    public event Action<Coordinates, IList<MapActionItemContext>> ShowPopupRequested;
    public event Action<string> StartLoadingRequested;
    public event Action StopLoadingRequested;

    public LegendViewModel LegendViewModel { get; } = new();

    public ICommand LoadMapDataCommand { get; }

    /// <summary>
    /// Takes the shared presenter's callbacks (the map shown last owns them) and the map's events;
    /// a map already loaded in the WebView is loaded again, a new one when it reports ready.
    /// </summary>
    public void OnAppearing()
    {
        // The presenter comes from the container and these callbacks are assigned anew on each
        // appearance, so the map appearing last owns them.
        _presenter.DrawGeoJsonRaw = _bridge.DrawGeoJsonRaw;
        _presenter.ShowInitialPosition = _bridge.ShowInitialPosition;
        _presenter.ApplyAppearanceOptions = _bridge.ApplyAppearanceOptions;
        _presenter.ShowLineDrawingCursor = _bridge.ShowLineDrawingCursor;
        _presenter.HideLineDrawingCursor = _bridge.HideLineDrawingCursor;
        _presenter.SetSnappingEnabled = _bridge.SetSnappingEnabled;
        _presenter.SelectMapFeature = _bridge.SelectMapFeature;
        _presenter.DeselectMapFeature = _bridge.DeselectMapFeature;
        _presenter.DrawLegend = sections => DrawLegendRequested?.Invoke(sections);
        _presenter.BuildHoverTools = sections => BuildHoverToolsRequested?.Invoke(sections);
        _presenter.ShowPopup = (coordinates, actions) => ShowPopupRequested?.Invoke(coordinates, actions);
        _presenter.StartLoading = message => StartLoadingRequested?.Invoke(message);
        _presenter.StopLoading = () => StopLoadingRequested?.Invoke();
        _presenter.ShowError = message => ShowErrorRequested?.Invoke(message);
        _presenter.ShowInfo = message => ShowInfoRequested?.Invoke(message);
        // Title updates may come off the main thread; null shows as empty.
        _presenter.UpdateTitle = (title, subtitle, _) => MainThread.BeginInvokeOnMainThread(() =>
        {
            Title = title ?? string.Empty;
            Subtitle = subtitle ?? string.Empty;
        });
        _presenter.OpenForm = (coId, ciId, viewId, instance) =>
            WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, viewId, instance));
        // A popup form opens as a full form; its last argument is not used.
        _presenter.OpenFormPopup = (coId, ciId, viewId, instance, _) =>
            WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, viewId, instance));
        _presenter.OpenMapView = (coId, viewId, conditions, layers, mode, record, formMode) =>
            WeakReferenceMessenger.Default.Send(new OpenMapViewMessage(coId, viewId, conditions, layers, mode, record, formMode));
        _presenter.OpenView = (coId, viewId, _) => MainThread.BeginInvokeOnMainThread(() =>
            Shell.Current?.GoToAsync($"{GridRoute}?coId={coId}&viewId={viewId}"));
        _presenter.GoBack = () => MainThread.BeginInvokeOnMainThread(() => Shell.Current?.GoToAsync(".."));

        // Subscribing first removes every handler, so repeated appearances never add a second one.
        SubscribeToBridge(true);
        // Before the map reports ready, OnMapReady does the load instead.
        if (_isMapReady)
            LoadMapData();
    }

    /// <summary>
    /// Shows and hides the features the legend switched, as JSON lists of their ids.
    /// </summary>
    public void UpdateFeatureVisibility(IList<string> visibleIds, IList<string> hiddenIds)
    {
        // Both lists go over as JSON arrays of ids, such as ["a","b"].
        _bridge.UpdateFeatureVisibility(JsonConvert.SerializeObject(visibleIds), JsonConvert.SerializeObject(hiddenIds));
    }

    /// <summary>
    /// Lets go of the map's events and the presenter's callbacks when the page goes away, so a
    /// hidden map draws and shows nothing.
    /// </summary>
    public void Dispose()
    {
        SubscribeToBridge(false);
        // Set to empty delegates, not null; the next page to appear assigns them again.
        _presenter.DrawGeoJsonRaw = (_, _) => { };
        _presenter.DrawLegend = _ => { };
        _presenter.BuildHoverTools = _ => { };
        _presenter.ShowPopup = (_, _) => { };
        _presenter.StartLoading = _ => { };
        _presenter.StopLoading = () => { };
        _presenter.ShowError = _ => { };
        _presenter.ShowInfo = _ => { };
        _presenter.UpdateTitle = (_, _, _) => { };
    }

    private void LoadMapData()
    {
        _presenter.Load(_coId, _viewId, _embeddedCoId, _recordId, _formId);
    }

    private void SubscribeToBridge(bool subscribe)
    {
        // With subscribe false this only unsubscribes.
        _bridge.MapReady -= OnMapReady;
        _bridge.MarkerClicked -= OnFeatureTapped;
        _bridge.PolylineClicked -= OnFeatureTapped;
        _bridge.PolygonClicked -= OnFeatureTapped;
        _bridge.MarkerLongPressed -= OnFeatureLongPressed;
        _bridge.PolylineLongPressed -= OnFeatureLongPressed;
        _bridge.PolygonLongPressed -= OnFeatureLongPressed;
        _bridge.EmptyTapped -= OnEmptyTapped;
        _bridge.FeatureDragEnded -= OnFeatureDragEnded;
        _bridge.LineVertexTapped -= OnLineVertexTapped;
        _bridge.LineMidpointTapped -= OnLineMidpointTapped;
        _bridge.LineVertexDragEnded -= OnLineVertexDragEnded;
        _bridge.LineMidpointDragEnded -= OnLineMidpointDragEnded;
        _bridge.ErrorOccurred -= OnMapError;
        if (!subscribe)
            return;

        _bridge.MapReady += OnMapReady;
        _bridge.MarkerClicked += OnFeatureTapped;
        _bridge.PolylineClicked += OnFeatureTapped;
        _bridge.PolygonClicked += OnFeatureTapped;
        _bridge.MarkerLongPressed += OnFeatureLongPressed;
        _bridge.PolylineLongPressed += OnFeatureLongPressed;
        _bridge.PolygonLongPressed += OnFeatureLongPressed;
        _bridge.EmptyTapped += OnEmptyTapped;
        _bridge.FeatureDragEnded += OnFeatureDragEnded;
        _bridge.LineVertexTapped += OnLineVertexTapped;
        _bridge.LineMidpointTapped += OnLineMidpointTapped;
        _bridge.LineVertexDragEnded += OnLineVertexDragEnded;
        _bridge.LineMidpointDragEnded += OnLineMidpointDragEnded;
        _bridge.ErrorOccurred += OnMapError;
    }

    private void OnMapReady()
    {
        _isMapReady = true;
        LoadMapData();
    }

    private void OnFeatureTapped(string id, double lat, double lng) => _presenter.HandleTap(id, new Coordinates(lat, lng));

    private void OnFeatureLongPressed(string id, double lat, double lng)
    {
        // A long press does nothing when the presenter offers no context menu.
        if (_presenter.CanShowContextMenu)
            _presenter.HandleLongPress(id, new Coordinates(lat, lng));
    }

    /// <summary>
    /// A tap on no feature goes to the overload without an id.
    /// </summary>
    private void OnEmptyTapped(double lat, double lng) => _presenter.HandleTap(new Coordinates(lat, lng));

    private void OnFeatureDragEnded(string id, double lat, double lng) => _presenter.HandleDragEnd(id, new Coordinates(lat, lng));

    private void OnLineVertexTapped(string id, int index, double lat, double lng) =>
        _presenter.HandleLineVertexTap(id, index, new Coordinates(lat, lng));

    private void OnLineMidpointTapped(string id, int index, double lat, double lng) =>
        _presenter.HandleLineMidpointTap(id, index, new Coordinates(lat, lng));

    private void OnLineVertexDragEnded(string id, int index, double lat, double lng) =>
        _presenter.HandleLineVertexDragEnd(id, index, new Coordinates(lat, lng));

    /// <summary>
    /// The map sends GeoJSON positions, longitude first.
    /// </summary>
    private void OnLineMidpointDragEnded(string id, double[][] positions) =>
        _presenter.HandleLineMidpointDragEnd(id, positions.Select(p => new Coordinates(p[1], p[0])).ToList());

    /// <summary>
    /// Map errors are only logged, not shown to the user.
    /// </summary>
    private void OnMapError(string message) => Logger.Error($"Map page: {message}");
}
