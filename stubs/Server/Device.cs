// The commands the app's background services send for the device: the latest app release per
// platform (mobile_clients/latest, from <data>/mobile_clients.json) and the position reports
// (users/position), which are kept in <data>/positions.json and answered with the sites near the
// point. See README.md.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

public sealed partial class StubServer
{
    /// <summary>Sites within this many metres of a reported point are near it, unless the remote
    /// settings give a radius.</summary>
    private const double DefaultNearRadius = 500;

    /// <summary>The position reports received, oldest first, for tests.</summary>
    public JArray Positions => ReadDataArray("positions.json");

    private void RegisterDeviceCommands()
    {
        Register("mobile_clients/latest", call =>
        {
            var platform = call.Params.Value<string>("device_type") ?? "";
            return ReadData("mobile_clients.json") is JObject releases && releases[platform] is JObject latest
                ? Reply.Ok(latest)
                : Reply.Error(Status.Error, $"No release for {platform}");
        });
        Register("users/position", ReportPosition);
    }

    private Reply ReportPosition(Call call)
    {
        if (call.Gps?["lat"] == null || call.Gps["long"] == null)
        {
            return Reply.Error(Status.Error, "The request has no gps point");
        }

        var lat = call.Gps.Value<double>("lat");
        var lon = call.Gps.Value<double>("long");
        lock (_eventsLock)
        {
            var positions = ReadDataArray("positions.json");
            positions.Add(new JObject
            {
                ["user_id"] = call.Account.Id, ["lat"] = lat, ["long"] = lon,
                ["time"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture),
            });
            WriteData("positions.json", positions);
        }

        var radius = (ReadData("remote_settings.json") as JObject)?.Value<double?>("radius") ?? DefaultNearRadius;
        return Reply.Ok(new JArray(ReadDataArray("events/sites.json").OfType<JObject>()
            .Select(site => (site, distance: Distance(lat, lon, site["gps"]?.Value<double>("lat") ?? 0, site["gps"]?.Value<double>("long") ?? 0)))
            .Where(x => x.distance <= radius)
            .OrderBy(x => x.distance)
            .Select(x => new JObject { ["id"] = x.site["id"], ["name"] = x.site["name"], ["info"] = x.site["info"], ["gps"] = x.site["gps"] })));
    }

    /// <summary>Metres between two points on the earth (haversine).</summary>
    private static double Distance(double lat1, double lon1, double lat2, double lon2)
    {
        static double Rad(double degrees) => degrees * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) +
                Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
    }
}
