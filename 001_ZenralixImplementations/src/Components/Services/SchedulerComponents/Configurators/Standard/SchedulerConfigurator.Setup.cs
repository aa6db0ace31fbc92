using System;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Scheduler;

namespace Zenralix.Implementations.Components.Services.SchedulerComponents.Configurators.Standard
{
    public partial class SchedulerConfigurator
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SchedulerConfigurator>();

        /// <summary>
        /// Registers every periodic action with the scheduler. The periods come from the remote
        /// settings (tracking interval in seconds, the others in minutes) or, for the notifications,
        /// from the user's settings; a value of 0 there takes the default period. Unpaused actions
        /// run once at once, in this order, on the calling thread.
        /// </summary>
        private void SetupScheduler(bool paused)
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            AddAction(_positionTrackingService.SendPositionIfNeed,
                remoteSettings.TrackingInterval * MilliSecsPerSecond, SendPositionDefaultTime, paused);
            AddAction(_locationStateCheckerService.CheckLocationState, 0, CheckLocationStateDefaultTime, paused);
            AddAction(() => _eventController.SyncEventsTodaySync(),
                remoteSettings.SchedulerUpdateInterval * MilliSecsPerMinute, SyncEventsTodayDefaultTime, paused);
            AddAction(_activityController.SyncActivityEvents, 0, SyncActivitiesDefaultTime, paused);
            AddAction(_siteController.SyncSlSites, 0, SyncSitesDefaultTime, paused);
            AddAction(SyncCOResourcesTask, remoteSettings.CoUpdateInterval * MilliSecsPerMinute, SyncCoResourcesDefaultTime, paused);
            AddAction(_customRecordSynchronisationService.SyncCustomRecordsIfNeed,
                remoteSettings.CiUpdateInterval * MilliSecsPerMinute, SyncCRecordsDefaultTime, paused);
            // The service itself skips a sync when one ran within the current minute.
            AddAction(_customInstanceMapViewSyncService.SyncIfNeed, 0, MilliSecsPerMinute, paused);
            AddAction(UpdateNotificationTask, _notificationsSettings.UpdateInterval * MilliSecsPerMinute,
                UpdateNotificationDefaultTime, paused);
            AddAction(_resourcesSynchronisationService.SyncResources, 0, MilliSecsPerHour, paused);
            AddAction(_memoryOptimizationService.OptimizeLogsDirectory, 0, OptimizeLogsDirectoryDefaultTime, paused);
            AddAction(UpdateServiceTask, 0, MilliSecsPerDay, paused);
        }

        /// <summary>
        /// Adds a periodic action; a failing run is logged, so it neither stops the setup nor the
        /// actions after it.
        /// </summary>
        private void AddAction(SchedulerActionDelegate action, int period, int defaultPeriod, bool paused)
        {
            _scheduler.AddAction(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.Error($"Scheduled {action.Method.Name} failed: {e.Message}", e);
                }
            }, period > 0 ? period : defaultPeriod, true, paused);
        }
    }
}
