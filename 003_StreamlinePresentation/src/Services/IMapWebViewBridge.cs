using Microsoft.Maui.Controls;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Presentation.Services;

/// <summary>
/// Platform-agnostic bridge between a WebView and the map's JavaScript
/// lifecycle.
/// </summary>
public interface IMapWebViewBridge
{
	/// <summary>
	/// Raised when the JS map has loaded and is ready.
	/// </summary>
	event Action MapReady;

	// Feature interactions
	event Action<string, double, double> MarkerClicked;
	/// <summary>
	/// Feature events pass the feature id followed by two coordinates.
	/// </summary>
	event Action<string, double, double> PolylineClicked;
	event Action<string, double, double> PolygonClicked;
	event Action<string, double, double> MarkerLongPressed;
	event Action<string, double, double> PolylineLongPressed;
	event Action<string, double, double> PolygonLongPressed;

	/// <summary>
	/// Map tap on an unoccupied location.
	/// </summary>
	event Action<double, double> EmptyTapped;

	/// <summary>
	/// Raised when a dragged feature is dropped, with its id and the drop position.
	/// </summary>
	event Action<string, double, double> FeatureDragEnded;

	// Line editing
	event Action<string, int, double, double> LineVertexTapped;
	/// <summary>
	/// The int gives the position within the line identified by the string.
	/// </summary>
	event Action<string, int, double, double> LineMidpointTapped;
	event Action<string, int, double, double> LineVertexDragEnded;
	/// <summary>
	/// Passes the line id and its full array of coordinate pairs after the drag.
	/// </summary>
	event Action<string, double[][]> LineMidpointDragEnded;

	/// <summary>
	/// Raised when a drag snaps onto another feature.
	/// </summary>
	event Action SnapEngaged;

	/// <summary>
	/// Carries the error text reported from the map.
	/// </summary>
	event Action<string> ErrorOccurred;

	/// <summary>
	/// The map's zoom level as its last event told it (17, the closest the map fits its drawing
	/// to, before any).
	/// </summary>
	double Zoom { get; }

	// Map/JS → platform
	void DrawGeoJsonRaw(string geoJsonString, bool fitBounds);

	/// <summary>
	/// Positions the map to show the given bounding box.
	/// </summary>
	void ShowInitialPosition(BoundingBox bb);
	void ApplyAppearanceOptions(AppearanceOptions options);
	/// <summary>
	/// Both arguments are JSON strings holding the shown and hidden features.
	/// </summary>
	void UpdateFeatureVisibility(string visibleJson, string hiddenJson);
	/// <summary>
	/// Longitude comes before latitude, following GeoJSON order.
	/// </summary>
	void ShowLineDrawingCursor(double lng, double lat);
	void HideLineDrawingCursor();
	void SetSnappingEnabled(bool enabled);
	void SelectMapFeature(string id);
	void DeselectMapFeature();

	// Lifecycle (called by the hosting page, not by JS)

	/// <summary>
	/// Binds this bridge to the WebView.
	/// </summary>
	void Initialize(WebView webView);

	/// <summary>
	/// Entry point for a raw message posted by the JS context.
	/// </summary>
	void OnMessageReceived(string message);

	/// <summary>
	/// Unbinds the bridge from the WebView it was given in Initialize.
	/// </summary>
	void Detach();
}
