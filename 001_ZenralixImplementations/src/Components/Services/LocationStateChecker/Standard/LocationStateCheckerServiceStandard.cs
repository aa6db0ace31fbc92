using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Services.LocationStateChecker;

namespace Zenralix.Implementations.Components.Services.LocationStateChecker.Standard;

/// <summary>
/// Checks the device's location against the remote settings: the client is locked while GPS is
/// off and the settings force it on, or while fake locations are allowed and the settings forbid
/// them. The event is raised when the state changes (the first check always reports).
/// </summary>
public class LocationStateCheckerServiceStandard : ILocationStateCheckerService
{
    private readonly ILocationProvider _locationProvider;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private LocationStateAction _state = LocationStateAction.NotDefined;

    public LocationStateCheckerServiceStandard(ILocationProvider locationProvider,
        IRemoteSettingsController remoteSettingsController)
    {
        _locationProvider = locationProvider;
        _remoteSettingsController = remoteSettingsController;
    }

    public event EventHandler<LocationStateEventArgs>? LocationStateChangeEvent;

    public void CheckLocationState()
    {
        var settings = _remoteSettingsController.GetRemoteSettings();
        var locked = (settings.GpsForceOn && !_locationProvider.IsGpsOn()) ||
                     (settings.ForbidFakeGps && _locationProvider.IsMockLocationsAllowed());
        var state = locked ? LocationStateAction.LockClient : LocationStateAction.Ok;
        if (state == _state)
        {
            return;
        }

        _state = state;
        LocationStateChangeEvent?.Invoke(this, new LocationStateEventArgs(state));
    }
}
