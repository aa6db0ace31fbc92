using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.CustomInstanceMapViewSynchronisation;

namespace Zenralix.Implementations.Components.Services.CustomInstanceMapViewSynchronisation.Standard;

/// <summary>
/// Brings the records of the maps opened on this device up to date: every map view that has
/// stored layers gets a diff sync of its whole area (no conditions, no map layers key). The
/// periodic call runs only with background map updating switched on, and once a minute at most.
/// </summary>
public class CustomInstanceMapViewSynchronisationServiceStandard : ICustomInstanceMapViewSynchronisationService
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceMapViewSynchronisationServiceStandard>();

    private readonly ICustomObjectController _objectController;
    private readonly ICustomViewController _viewController;
    private readonly ICustomInstanceMapViewController _mapViewController;
    private readonly IMapViewSettings _mapViewSettings;
    private readonly object _locker = new();
    /// <summary>
    /// Start of the UTC minute of the last Sync, or MinValue so that the first SyncIfNeed always
    /// runs.
    /// </summary>
    private DateTime _lastSyncMinute = DateTime.MinValue;

    public CustomInstanceMapViewSynchronisationServiceStandard(ICustomObjectController objectController,
        ICustomViewController viewController, ICustomInstanceMapViewController mapViewController,
        IMapViewSettings mapViewSettings)
    {
        _objectController = objectController;
        _viewController = viewController;
        _mapViewController = mapViewController;
        _mapViewSettings = mapViewSettings;
    }

    public void SyncIfNeed()
    {
        if (!_mapViewSettings.BgMapUpdating)
        {
            return;
        }

        var now = DateTime.UtcNow;
        // Cut to the clock minute, so two calls at 10:15:59 and 10:16:00 fall in different minutes
        // and can both sync.
        var minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
        lock (_locker)
        {
            if (minute == _lastSyncMinute)
            {
                return;
            }
        }

        Sync();
    }

    public void Sync()
    {
        lock (_locker)
        {
            var now = DateTime.UtcNow;
            // Stamped before the loop, so a call in a later minute syncs again even if this pass
            // runs long. That call waits on the lock first.
            _lastSyncMinute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
            // A null list from either controller counts as empty.
            foreach (var customObject in _objectController.GetCustomObjects() ?? [])
            {
                foreach (var view in (_viewController.GetEntriesBy(customObject.Id) ?? [])
                             .Where(x => x.ViewType == CustomViewType.Map))
                {
                    // Skips map views without stored layers.
                    if (_mapViewController.GetLocalBy(customObject.Id, view.Id) == null)
                    {
                        continue;
                    }

                    // A failed result is only logged. Nothing retries it before the next call.
                    var result = _mapViewController.SyncMapSortedDiffSync(customObject.Id, view.Id, string.Empty, string.Empty);
                    Logger.Debug($"Map view {view.Id} of {customObject.Id} synced: {result.Status}");
                }
            }
        }
    }
}
