using Newtonsoft.Json.Linq;
using Xunit;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

namespace Streamline.Tests.Support;

/// <summary>
/// The geo field editor (IGeoJsonPresenter) with the callbacks a map page gives it: what it
/// draws, its legend, hover tools and pop-ups are kept; every confirmation is answered yes; a
/// touch reaches 30 m. Loads wait for the presenter's StopLoading. The sample's geo JSON 6001 is
/// the route (field 1026) of work order 2001.
/// </summary>
internal sealed class GeoEditor
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private readonly SemaphoreSlim _stopped = new(0);
    private readonly AppHost _app;

    public GeoEditor(AppHost app)
    {
        _app = app;
        Presenter = app.Get<IGeoJsonPresenter>();
        Presenter.StopLoading = () => _stopped.Release();
        Presenter.DrawGeoJsonObjects = objects => Drawn = objects.ToList();
        Presenter.BuildLegendItems = items => Legend = items.ToList();
        Presenter.BuildHoverTools = tools => HoverTools = tools;
        Presenter.ShowPopup = (_, items) => Popup = items;
        Presenter.ShowInfoToast = message => Toasts.Add(message);
        Presenter.ConfirmAction = (_, yes, _) => yes();
        Presenter.TouchDiameterInMetersFrom = _ => 30;
        Presenter.DistanceToPoint = (line, point) => line.Min(v => PositioningExtension.DeterminingDistances(v, point));
        Presenter.ClosestPointToPoint = (line, point) => line.MinBy(v => PositioningExtension.DeterminingDistances(v, point));
    }

    public IGeoJsonPresenter Presenter { get; }
    public List<GeoObject> Drawn { get; private set; } = [];
    public List<GeoLegendItem> Legend { get; private set; } = [];
    public IList<HoverToolsItem> HoverTools { get; private set; }
    public IList<GeoObjectContextActionItem> Popup { get; private set; }
    public List<string> Toasts { get; } = [];

    public void Open(bool isReadOnly = false)
    {
        Presenter.RequestGeoJsonObjects(6001, 102, 2001, 1026, isReadOnly);
        WaitForRedraw();
    }

    public void WaitForRedraw() => Assert.True(_stopped.Wait(Timeout), "the editor did not finish drawing");

    /// <summary>Long-presses at a spot after selecting there and runs the pop-up's action.</summary>
    public void RunAction(Coordinates at, string title)
    {
        Presenter.HandleTap(at);
        Presenter.HandleLongPress(at);
        Popup.Single(item => item.Title == title).Action();
    }

    public static Coordinates At(double longitude, double latitude) => new(latitude, longitude);

    /// <summary>The geo JSON 6001 as the server keeps it.</summary>
    public static JObject ServerGeo(AppHost app) => JObject.Parse(File.ReadAllText(Path.Combine(app.ServerData, "geo_json.json")));

    public static JArray ServerDrawing(AppHost app) => (JArray)ServerGeo(app)["geo_jsons"]![0]!["drawing"]!["features"];

    public JObject ServerGeo() => ServerGeo(_app);

    public JArray ServerDrawing() => ServerDrawing(_app);

    public JObject ServerElement(int id) => ServerGeo()["elements"]!.OfType<JObject>().FirstOrDefault(e => e.Value<int>("id") == id);

    /// <summary>Waits until the server's geo JSON meets the condition (the editor saves drawings
    /// in the background).</summary>
    public static void WaitForServer(Func<bool> condition) =>
        Assert.True(SpinWait.SpinUntil(() =>
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                return false; // read while the server was writing it
            }
        }, Timeout), "the server's geo JSON did not change");

    public void WaitForServer(Func<GeoEditor, bool> condition) => WaitForServer(() => condition(this));
}
