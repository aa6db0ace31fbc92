using System.Globalization;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Presentation.Services;

/// <summary>
/// Joins a WebView to the map page the app ships (map/index.html, drawn with Leaflet). Calls into
/// the map run its functions on <c>window.streamlineMap</c>; the page posts each of its events as
/// a navigation to <c>streamline-map://</c> followed by the URL-encoded JSON of the event
/// (<c>{type, id, lat, lng, index, coordinates, message, zoom}</c>), which the bridge cancels and
/// raises as the matching .NET event.
/// </summary>
public class MapWebViewBridge : IMapWebViewBridge
{
	public const string PageUrl = "map/index.html";
	private const string MessageScheme = "streamline-map://";
	private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapWebViewBridge>();

	private WebView _webView;

	public event Action MapReady;
	public event Action<string, double, double> MarkerClicked;
	public event Action<string, double, double> PolylineClicked;
	public event Action<string, double, double> PolygonClicked;
	public event Action<string, double, double> MarkerLongPressed;
	public event Action<string, double, double> PolylineLongPressed;
	public event Action<string, double, double> PolygonLongPressed;
	public event Action<double, double> EmptyTapped;
	public event Action<string, double, double> FeatureDragEnded;
	public event Action<string, int, double, double> LineVertexTapped;
	public event Action<string, int, double, double> LineMidpointTapped;
	public event Action<string, int, double, double> LineVertexDragEnded;
	public event Action<string, double[][]> LineMidpointDragEnded;
	public event Action SnapEngaged;
	public event Action<string> ErrorOccurred;

	public double Zoom { get; private set; } = 17;

	public void DrawGeoJsonRaw(string geoJsonString, bool fitBounds) =>
		Run("drawGeoJsonRaw", JToken.Parse(string.IsNullOrEmpty(geoJsonString) ? "{}" : geoJsonString), fitBounds);

	public void ShowInitialPosition(BoundingBox bb) =>
		Run("showInitialPosition", bb.MinLatitude, bb.MinLongitude, bb.MaxLatitude, bb.MaxLongitude);

	public void ApplyAppearanceOptions(AppearanceOptions options)
	{
		if (options == null)
			return;

		Run("applyAppearanceOptions", new JObject
		{
			["draw"] = options.IsDrawEnabled,
			["snapping"] = options.Snapping ?? true,
			["zoom"] = options.Zoom,
			["minZoom"] = options.MinZoom,
			["maxZoom"] = options.MaxZoom
		});
	}

	public void UpdateFeatureVisibility(string visibleJson, string hiddenJson) =>
		Run("updateFeatureVisibility", JToken.Parse(visibleJson), JToken.Parse(hiddenJson));

	public void ShowLineDrawingCursor(double lng, double lat) => Run("showLineDrawingCursor", lng, lat);

	public void HideLineDrawingCursor() => Run("hideLineDrawingCursor");

	public void SetSnappingEnabled(bool enabled) => Run("setSnappingEnabled", enabled);

	public void SelectMapFeature(string id) => Run("selectMapFeature", id);

	public void DeselectMapFeature() => Run("deselectMapFeature");

	/// <summary>
	/// Loads the map page the first time the WebView is given; later calls (the page appearing
	/// again) only listen to it again.
	/// </summary>
	public void Initialize(WebView webView)
	{
		Detach();
		_webView = webView;
		_webView.Navigating += OnNavigating;
		if (_webView.Source == null)
		{
			_webView.Source = new UrlWebViewSource { Url = PageUrl };
		}
	}

	public void Detach()
	{
		if (_webView == null)
			return;

		_webView.Navigating -= OnNavigating;
		_webView = null;
	}

	public void OnMessageReceived(string message)
	{
		JObject json;
		try
		{
			json = JObject.Parse(message);
		}
		catch (JsonException e)
		{
			Logger.Error($"Unreadable map message '{message}': {e.Message}", e);
			return;
		}

		var id = json.Value<string>("id");
		var lat = json.Value<double?>("lat") ?? 0;
		var lng = json.Value<double?>("lng") ?? 0;
		var index = json.Value<int?>("index") ?? -1;
		Zoom = json.Value<double?>("zoom") ?? Zoom;
		switch (json.Value<string>("type"))
		{
			case "mapReady": MapReady?.Invoke(); break;
			case "markerClicked": MarkerClicked?.Invoke(id, lat, lng); break;
			case "polylineClicked": PolylineClicked?.Invoke(id, lat, lng); break;
			case "polygonClicked": PolygonClicked?.Invoke(id, lat, lng); break;
			case "markerLongPressed": MarkerLongPressed?.Invoke(id, lat, lng); break;
			case "polylineLongPressed": PolylineLongPressed?.Invoke(id, lat, lng); break;
			case "polygonLongPressed": PolygonLongPressed?.Invoke(id, lat, lng); break;
			case "emptyTapped": EmptyTapped?.Invoke(lat, lng); break;
			case "featureDragEnded": FeatureDragEnded?.Invoke(id, lat, lng); break;
			case "lineVertexTapped": LineVertexTapped?.Invoke(id, index, lat, lng); break;
			case "lineMidpointTapped": LineMidpointTapped?.Invoke(id, index, lat, lng); break;
			case "lineVertexDragEnded": LineVertexDragEnded?.Invoke(id, index, lat, lng); break;
			case "lineMidpointDragEnded":
				LineMidpointDragEnded?.Invoke(id, json["coordinates"]?.ToObject<double[][]>() ?? []);
				break;
			case "snapEngaged": SnapEngaged?.Invoke(); break;
			case "error": ErrorOccurred?.Invoke(json.Value<string>("message")); break;
			default: Logger.Warn($"Unknown map message '{message}'"); break;
		}
	}

	private void OnNavigating(object sender, WebNavigatingEventArgs e)
	{
		if (e.Url == null || !e.Url.StartsWith(MessageScheme, StringComparison.OrdinalIgnoreCase))
			return;

		e.Cancel = true;
		OnMessageReceived(Uri.UnescapeDataString(e.Url.Substring(MessageScheme.Length)));
	}

	/// <summary>
	/// Calls a function of the map page with JSON arguments, on the main thread, as WebViews need.
	/// Calls made while no WebView is joined are dropped: the page asks for the map again when it
	/// is shown.
	/// </summary>
	private void Run(string function, params object[] args)
	{
		var script = $"window.streamlineMap.{function}({string.Join(",", args.Select(ToJs))});";
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			var webView = _webView;
			if (webView == null)
				return;

			try
			{
				await webView.EvaluateJavaScriptAsync(script);
			}
			catch (Exception e)
			{
				Logger.Error($"Map call {function} failed: {e.Message}", e);
			}
		});
	}

	private static string ToJs(object value) => value switch
	{
		JToken token => token.ToString(Formatting.None),
		double number => number.ToString("R", CultureInfo.InvariantCulture),
		_ => JsonConvert.SerializeObject(value)
	};
}
