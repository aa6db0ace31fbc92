using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Logger;

namespace Streamline.Infrastructure.Location;

/// <summary>
/// The device's location through MAUI Geolocation: the last known fix first, then foreground
/// listening at the accuracy the location settings ask for. Tracking starts on creation and
/// restarts when those settings change. Every fix becomes the actual point; LocationUpdatedEvent is
/// raised when the device has moved at least DistanceFilter metres since the last one raised.
/// </summary>
public class LocationProviderDroid : ILocationProvider
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<LocationProviderDroid>();
    private static readonly TimeSpan MinimumUpdateTime = TimeSpan.FromSeconds(5);
    private readonly ILocationSettings _locationSettings;
    private readonly object _sync = new();
    private Microsoft.Maui.Devices.Sensors.Location _actualLocation;
    private Microsoft.Maui.Devices.Sensors.Location _reportedLocation;

    public event EventHandler AuthorizationChangedEvent;

    public event EventHandler LocationUpdatedEvent;

    public LocationProviderDroid(ILocationSettings locationSettings)
    {
        _locationSettings = locationSettings;
        _locationSettings.LocationSettingsChanged += (_, _) => RestartTracking();
        Geolocation.Default.LocationChanged += (_, e) => OnLocation(e.Location);
        RestartTracking();
    }

    public void RestartTracking()
    {
        StopWork();
        _ = StartTrackingAsync();
    }

    public void StopWork()
    {
        try
        {
            if (Geolocation.Default.IsListeningForeground)
                Geolocation.Default.StopListeningForeground();
        }
        catch (Exception ex)
        {
            Logger.Error("Stop location tracking failed: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// An empty point (0, 0) until the first fix arrives.
    /// </summary>
    public LocationPoint GetActualLocationPoint()
    {
        var location = _actualLocation;
        if (location == null)
            return new LocationPoint();
        return new LocationPoint(location.Latitude, location.Longitude, location.Altitude ?? 0, 0, string.Empty,
            location.Accuracy ?? 0, 0, IsGpsOn(), IsGlsOn(), location.Timestamp.UtcDateTime);
    }

    /// <summary>
    /// UTC time of the actual fix; the default DateTime until there is one.
    /// </summary>
    public DateTime GetActualLocationPointTime() => _actualLocation?.Timestamp.UtcDateTime ?? default;

    public bool IsGpsOn()
    {
        try
        {
            return Geolocation.Default.IsEnabled;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// MAUI does not tell network location apart from GPS: both are the device's location setting.
    /// </summary>
    public bool IsGlsOn() => IsGpsOn();

    public bool IsMockLocationsAllowed() => _actualLocation?.IsFromMockProvider ?? false;

    private async Task StartTrackingAsync()
    {
        try
        {
            var lastKnown = await Geolocation.Default.GetLastKnownLocationAsync();
            if (lastKnown != null)
                OnLocation(lastKnown);

            var request = new GeolocationListeningRequest(ToGeolocationAccuracy(_locationSettings.DesiredAccuracy), MinimumUpdateTime);
            // Listening is started from the main thread, as the platform's location manager wants.
            await MainThread.InvokeOnMainThreadAsync(() => Geolocation.Default.StartListeningForegroundAsync(request));
        }
        catch (PermissionException ex)
        {
            Logger.Warn("Location permission is not granted: " + ex.Message);
            AuthorizationChangedEvent?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            Logger.Error("Start location tracking failed: " + ex.Message, ex);
        }
    }

    private void OnLocation(Microsoft.Maui.Devices.Sensors.Location location)
    {
        bool moved;
        lock (_sync)
        {
            _actualLocation = location;
            moved = _reportedLocation == null ||
                    Microsoft.Maui.Devices.Sensors.Location.CalculateDistance(_reportedLocation, location, DistanceUnits.Kilometers) * 1000
                    >= _locationSettings.DistanceFilter;
            if (moved)
                _reportedLocation = location;
        }

        if (moved)
            LocationUpdatedEvent?.Invoke(this, EventArgs.Empty);
    }

    private static GeolocationAccuracy ToGeolocationAccuracy(AccuracyType accuracy) => accuracy switch
    {
        AccuracyType.Best or AccuracyType.BestForNavigation => GeolocationAccuracy.Best,
        AccuracyType.NearestTenMeters => GeolocationAccuracy.High,
        AccuracyType.HundredMeters => GeolocationAccuracy.Medium,
        AccuracyType.Kilometer => GeolocationAccuracy.Low,
        _ => GeolocationAccuracy.Lowest,
    };
}
