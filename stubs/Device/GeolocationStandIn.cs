// Stand-in for MAUI Geolocation: a GPS fixed at a settable place. Every fix it gives is taken at
// the moment it is asked for; while listening it reports a fix every MinimumTime (at least a
// second) and one at once when the place is set.
using Microsoft.Maui.Devices.Sensors;

namespace Streamline.Device;

public sealed class GeolocationStandIn : IGeolocation
{
    private readonly object _sync = new();
    private double _latitude = 52.5200;
    private double _longitude = 13.4050;
    private double _altitude = 34;
    private Timer _timer;

    public bool IsEnabled => true;

    public bool IsListeningForeground
    {
        get { lock (_sync) return _timer != null; }
    }

    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;

    /// <summary>
    /// Never raised: this GPS does not fail.
    /// </summary>
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed
    {
        add { }
        remove { }
    }

    public void SetLocation(double latitude, double longitude, double altitude = 0)
    {
        lock (_sync)
            (_latitude, _longitude, _altitude) = (latitude, longitude, altitude);
        if (IsListeningForeground)
            Report();
    }

    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Fix());

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
    {
        var period = request.MinimumTime < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : request.MinimumTime;
        lock (_sync)
        {
            _timer?.Dispose();
            _timer = new Timer(_ => Report(), null, period, period);
        }
        return Task.FromResult(true);
    }

    public void StopListeningForeground()
    {
        lock (_sync)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    private void Report() => LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(Fix()));

    private Location Fix()
    {
        lock (_sync)
            return new Location(_latitude, _longitude, _altitude) { Accuracy = 5, Timestamp = DateTimeOffset.UtcNow };
    }
}
