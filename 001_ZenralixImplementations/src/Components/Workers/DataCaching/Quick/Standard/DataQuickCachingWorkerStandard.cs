using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Resources;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Workers.DataCachingWorkers;

namespace Zenralix.Implementations.Components.Workers.DataCaching.Quick.Standard;

/// <summary>
/// Downloads the records queued in the quick cache (the map queues the records it shows) so they
/// can be opened offline. Ids already stored locally are not fetched again. A CO's ids leave the
/// queue once they are stored; after a failed download they stay for the next run.
/// </summary>
public class DataQuickCachingWorkerStandard : IDataQuickCachingWorker
{
    public const string StateStarted = "Started";
    public const string StateFinished = "Finished";
    public const string StateFailed = "Failed";

    private readonly ICustomInstanceQuickCacheResource _quickCacheResource;
    private readonly ICustomInstanceController _instanceController;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly object _locker = new();
    private bool _isInSync;

    public DataQuickCachingWorkerStandard(ICustomInstanceQuickCacheResource quickCacheResource,
        ICustomInstanceController instanceController, IRemoteSettingsController remoteSettingsController)
    {
        _quickCacheResource = quickCacheResource;
        _instanceController = instanceController;
        _remoteSettingsController = remoteSettingsController;
    }

    /// <summary>
    /// The data is the state: Started, then Finished, or Failed when some CO could not be
    /// downloaded.
    /// </summary>
    public event EventHandler<StringEventArgs> StateChangeEvent;

    public void SyncData()
    {
        Task.Run(SyncDataSync);
    }

    /// <summary>
    /// A call made while a run is going returns at once.
    /// </summary>
    public void SyncDataSync()
    {
        lock (_locker)
        {
            if (_isInSync)
            {
                return;
            }

            _isInSync = true;
        }

        try
        {
            RaiseStateChangeEvent(StateStarted);
            var isFailed = false;
            foreach (var item in _quickCacheResource.GetList())
            {
                isFailed |= !CacheRecordsOf(item);
            }

            RaiseStateChangeEvent(isFailed ? StateFailed : StateFinished);
        }
        catch (Exception e)
        {
            Logger.Error($"Quick caching throws {e.Message} {e.StackTrace}", e);
            RaiseStateChangeEvent(StateFailed);
        }
        finally
        {
            _isInSync = false;
        }
    }

    private bool CacheRecordsOf(QuickCachingIdsData item)
    {
        var ciIds = item.CiIds ?? new List<int>();
        var missingIds = ciIds.Where(ciId => _instanceController.GetInstanceBy(item.CoId, ciId) == null).ToList();
        if (missingIds.Count > 0)
        {
            var result = _instanceController.SyncInstancesForSync(missingIds, item.CoId,
                _remoteSettingsController.GetRemoteSettings().CoLimitRecordsForSinglePacket);
            if (result.Status != ResourceAccess.Ok && result.Status != ResourceAccess.NotModified)
            {
                Logger.Error($"Quick caching of coId '{item.CoId}' returns {result.Status}: {result.ErrorMessage}");
                return false;
            }
        }

        _quickCacheResource.Delete(new QuickCachingIdsData(item.CoId, ciIds));
        return true;
    }

    private void RaiseStateChangeEvent(string state)
    {
        StateChangeEvent?.Invoke(this, new StringEventArgs(state));
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<DataQuickCachingWorkerStandard>();
}
