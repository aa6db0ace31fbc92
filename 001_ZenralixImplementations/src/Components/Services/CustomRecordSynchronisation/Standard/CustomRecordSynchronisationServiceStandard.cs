/*
 * Runs foreground and background synchronisation of custom records, guarded by a shared
 * in-progress flag and by the mode that SwitchMode sets. A foreground pass uploads locally edited
 * instances, runs the next custom sync task and refreshes the quick cache. It then syncs instances
 * through the old or the new periodic worker, chosen from the remote CoSync setting, and publishes
 * CIs and COs states and start events along the way. The IfNeed variants compare server time with
 * the stored last-sync times and the remote interval before they start a pass. While a meta
 * archive still needs downloading, a foreground pass pauses and a ten-second one-shot timer
 * retries it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Workers.CustomSyncTasks;
using Zenralix.Interfaces.Components.Workers.DataCachingWorkers;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;

namespace Zenralix.Implementations.Components.Services.CustomRecordSynchronisation.Standard
{
    public class CustomRecordSynchronisationServiceStandard : ICustomRecordSynchronisationService
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomRecordSynchronisationServiceStandard>();

        private const int MilliSecsPerMinute = 60000;
        /// <summary>
        /// Fallback interval in milliseconds, 15 × 60000, used when the remote CiUpdateInterval is
        /// zero or negative.
        /// </summary>
        private const int SyncCRecordsDefaultTime = 900000; // 15 Min
        /// <summary>
        /// Milliseconds per second; TimeSpan.TicksPerSecond / OneSecond gives 10000 ticks per
        /// millisecond in the interval maths below.
        /// </summary>
        private const int OneSecond = 1000;

        private readonly IRemoteSettingsController _remoteSettings;
        private readonly IPeriodicSyncWorker _periodicSyncWorker;
        private readonly IPeriodicSyncWorkerOld _periodicSyncWorkerOld;
        private readonly ICustomSyncTasksWorker _customSyncTasksWorker;
        private readonly IDataQuickCachingWorker _quickCachingWorker;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly ISyncCiSettings _syncCiSettings;
        private readonly ISyncCoSettings _syncCoSettings;
        private readonly IUserProfileController _userProfileController;

        /// <summary>
        /// Set while a pass runs, and neither entry point starts while it is true. It is cleared at
        /// the end of a pass, when the task throws, by SwitchMode or by the restart timer.
        /// </summary>
        private bool _isCRecordsInSync;
        /// <summary>
        /// Selects which entry point may run: SyncCustomRecords only when false,
        /// SyncCustomRecordsInBG only when true.
        /// </summary>
        private bool _isBackground;

        /// <summary>
        /// One entry per resource, CIs then COs. SetStateForResourceAndRise replaces entries in
        /// place, so this order is kept, and the constructor rebuilds the list with server time.
        /// </summary>
        public IList<ServiceState> States { get; } = new List<ServiceState>
        {
            new(ServiceStateResource.CIs, ServiceStateValue.NONE, DateTime.Now, string.Empty),
            new(ServiceStateResource.COs, ServiceStateValue.NONE, DateTime.Now, string.Empty)
        };

        public event EventHandler<ServiceStatesArgs>? StateChangedEvent;
        public event EventHandler<StringEventArgs>? StartSynchronisationEvent;
        public event EventHandler<StringEventArgs>? StopSynchronisationEvent;

        /// <summary>
        /// One-shot retry timer created in the constructor; it must exist before SwitchMode or
        /// RestartSyncAfterPause touch it.
        /// </summary>
        private Timer _timer;


        public CustomRecordSynchronisationServiceStandard(
            IRemoteSettingsController remoteSettings,
            IPeriodicSyncWorker periodicSyncWorker,
            IPeriodicSyncWorkerOld periodicSyncWorkerOld,
            ICustomSyncTasksWorker customSyncTasksWorker,
            IDataQuickCachingWorker quickCachingWorker,
            IInternetConnectionChecker internetConnectionChecker,
            IServerTimeProviderReadOnly serverTimeProvider,
            ISyncCiSettings syncCiSettings,
            ISyncCoSettings syncCoSettings,
            IUserProfileController userProfileController)
        {
            _remoteSettings = remoteSettings;
            _periodicSyncWorker = periodicSyncWorker;
            _periodicSyncWorkerOld = periodicSyncWorkerOld;
            _customSyncTasksWorker = customSyncTasksWorker;
            _quickCachingWorker = quickCachingWorker;
            _internetConnectionChecker = internetConnectionChecker;
            _serverTimeProvider = serverTimeProvider;
            _syncCiSettings = syncCiSettings;
            _syncCoSettings = syncCoSettings;
            _userProfileController = userProfileController;
            // The timer is created first because SwitchMode and the restart path dereference it;
            // states are then reset and announced.
            SetupRestartTimer();
            PrepareSyncStates();
        }

        /// <summary>
        /// Synchronized locks on this instance, so checking and setting the in-progress flag cannot
        /// interleave with the other synchronized entry point; the pass itself runs on a task after
        /// the lock is released.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SyncCustomRecords()
        {
            if (_isBackground || _isCRecordsInSync || IsOffline() || !_userProfileController.IsUserLogged())
            {
                Logger.Debug($"Ignore sync iteration because "
                             + $"previous process is not finished = {_isCRecordsInSync}, or it is offline = {IsOffline()}, "
                             + $"or it is background {_isBackground}, or user is logged out {!_userProfileController.IsUserLogged()}");
                return;
            }
            
            // Set before the task starts, so a second call arriving meanwhile is ignored.
            _isCRecordsInSync = true;
            
            Task.Factory.StartNew(() =>
            {
                RaiseStartSynchronisationEvent();
                
                // When a meta archive download is still pending, the pass stops here and leaves
                // the flag set. Other calls are then ignored until the timer elapses, clears the
                // flag and calls this method again.
                if (CheckNeedRestartSync())
                {
                    RestartSyncAfterPause();
                    return;
                }
                
                Logger.Debug("Start records sync");

                _periodicSyncWorker.SyncLocallyEditedInstances();

                PrepareForSyncResource(ServiceStateResource.CIs);
                _customSyncTasksWorker.StartNextTask();
                // The tasks worker returns no result, so the CIs outcome is inferred. Being
                // offline afterwards gives FORBIDDEN and an ERROR state; otherwise the result is
                // NOT_MODIFIED, which IsOperationComplete counts as SUCCESS.
                AfterSyncResource(ServiceStateResource.CIs, new ResourceOperationResult(-1, IsOffline() ? ResourceAccess.FORBIDDEN : ResourceAccess.NOT_MODIFIED));
                _quickCachingWorker.SyncDataSync();

                PrepareForSyncResource(ServiceStateResource.COs);
                // Each iteration the worker reports through the callback sets COs to PROCESS with
                // its message; the returned result then decides SUCCESS or ERROR.
                var result2 = StartPeriodicSyncInstances();
                AfterSyncResource(ServiceStateResource.COs, result2);
                
                // Stored in whole seconds; SyncCustomRecordsIfNeed reads it back.
                _syncCiSettings.TimeOfLastCiSync = ConstructTimeOfLastSync();
                
                _isCRecordsInSync = false;
                
                RaiseStopSynchronisationEvent();
            }).ContinueWith(t =>
            {
                // Runs only when the task throws; clearing the flag here lets the next call start
                // a pass.
                Logger.Error($"Records sync failed {t.Exception!.Message}", t.Exception!);
                _isCRecordsInSync = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void SyncCustomRecordsIfNeed()
        {
            var remoteSettings = _remoteSettings.GetRemoteSettings();
            var interval = remoteSettings.CiUpdateInterval > 0
                ? remoteSettings.CiUpdateInterval * MilliSecsPerMinute
                : SyncCRecordsDefaultTime;
            // All values are compared in milliseconds: the stored seconds are multiplied by
            // 10,000,000 and divided by 10,000, and the current server ticks are divided by
            // 10,000. With CiUpdateInterval 5 the interval is 300000 ms, so a last sync 400
            // seconds ago gives a diff of 400000 and starts SyncCustomRecords, which still applies
            // its own guards.
            var timeAfterLastSync = _syncCiSettings.TimeOfLastCiSync * TimeSpan.TicksPerSecond / (TimeSpan.TicksPerSecond / OneSecond);
            var time = _serverTimeProvider.CurrentTime.Ticks / (TimeSpan.TicksPerSecond / OneSecond);
            var diff = time - timeAfterLastSync;
            
            if (diff > interval)
            {
                SyncCustomRecords();
            }
        }

        /// <summary>
        /// Background counterpart: it runs only in background mode, does not check login, publishes
        /// no states or events and skips the meta-archive pause.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SyncCustomRecordsInBG()
        {
            if (!_isBackground || _isCRecordsInSync || IsOffline())
            {
                Logger.Debug($"Ignore BG sync iteration because "
                             + $"previous process is not finished = {_isCRecordsInSync} or it is offline = {IsOffline()} "
                             + $"or it is foreground {!_isBackground}");
                return;
            }
            _isCRecordsInSync = true;

            Task.Factory.StartNew(() =>
            {
                Logger.Debug("Start records BG sync");

                _periodicSyncWorker.SyncLocallyEditedInstances();

                _customSyncTasksWorker.StartNextTask();

                // With the old mechanism selected, the background pass syncs nothing beyond local
                // edits and the next custom task.
                if (!NeedUseOldSyncMechanism())
                {
                    Logger.Debug("Start new BG sync mechanism");
                    _periodicSyncWorker.SyncOnlyUpdates();
                    Logger.Debug("End new BG sync mechanism");
                }

                // Kept apart from the foreground time, so each mode keeps its own schedule.
                _syncCiSettings.TimeOfLastCiBgSync = ConstructTimeOfLastSync();
                
                Logger.Debug("End records BG sync");
                
                _isCRecordsInSync = false;
            }).ContinueWith(t =>
            {
                Logger.Error($"Records BG sync failed {t.Exception!.Message}", t.Exception!);
                _isCRecordsInSync = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void SyncCustomRecordsInBGIfNeed()
        {
            var remoteSettings = _remoteSettings.GetRemoteSettings();
            var interval = remoteSettings.CiUpdateInterval > 0
                ? remoteSettings.CiUpdateInterval * MilliSecsPerMinute
                : SyncCRecordsDefaultTime;
            // Same millisecond comparison as SyncCustomRecordsIfNeed, made against the background
            // timestamp.
            var diff = _serverTimeProvider.CurrentTime.Ticks / (TimeSpan.TicksPerSecond / OneSecond) - _syncCiSettings.TimeOfLastCiBgSync * TimeSpan.TicksPerSecond / (TimeSpan.TicksPerSecond / OneSecond);
            
            if (diff > interval)
            {
                SyncCustomRecordsInBG();
            }
        }

        /// <summary>
        /// Stops any pending restart and clears the in-progress flag, so a pass in the new mode can
        /// start at once. A pass already running on a task is not stopped and clears the flag
        /// itself when it ends.
        /// </summary>
        public void SwitchMode(bool isBackground)
        {
            _isBackground = isBackground;
            _timer.Stop();
            _periodicSyncWorker.SwitchMode(isBackground);
            _periodicSyncWorkerOld.SwitchMode(isBackground);
            _isCRecordsInSync = false;
        }

        private bool IsOperationComplete(ResourceOperationResult opResult)
        {
            // NOT_MODIFIED counts as complete, so an unchanged resource is shown as SUCCESS.
            return opResult.Status == ResourceAccess.OK || opResult.Status == ResourceAccess.NOT_MODIFIED;
        }

        private void SetupRestartTimer()
        {
            // Ten-second interval, disabled until RestartSyncAfterPause enables it.
            _timer = new Timer(10 * OneSecond) { Enabled = false };
            _timer.Elapsed += (sender, e) =>
            {
                Logger.Debug("Restart sync because timer is Elapsed");
                // The flag must be cleared first; otherwise SyncCustomRecords would ignore this
                // retry, because the paused pass left it set.
                _isCRecordsInSync = false;
                SyncCustomRecords();
            };
        }

        private bool IsOffline()
        {
            return _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.NO_CONNECTION;
        }
        
        private bool CheckNeedRestartSync()
        {
            return IsMetaArchiveDownloading();
        }
        
        private bool IsMetaArchiveDownloading()
        {
            // True while the archive route is allowed and the archive is not yet marked as
            // downloaded; once it is marked, foreground passes go ahead.
            return CanDownloadByArchive() && !_syncCoSettings.IsMetaArchiveWasDownloaded;
        }
        
        private bool CanDownloadByArchive()
        {
            var rs = _remoteSettings.GetRemoteSettings();

            if (!string.IsNullOrEmpty(rs.CoSync))
            {
                try
                {
                    // CoSync is parsed as an integer and divided by ten. A result of 1 always
                    // allows the archive, 2 defers to SyncCoMetaArchive, and anything else denies
                    // it; for "21", 21 / 10 = 2. A non-numeric value makes Convert.ToInt32 throw,
                    // which is logged and yields false.
                    var setting = Convert.ToInt32(rs.CoSync) / 10;

                    if (setting == 1)
                    {
                        return true;
                    }

                    if (setting == 2)
                    {
                        return _syncCoSettings.SyncCoMetaArchive;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Wrong co_sync setting '{rs.CoSync}' " + $"throw {e.Message} {e.StackTrace}", e);
                }
            }

            return false;
        }

        private void RestartSyncAfterPause()
        {
            Logger.Debug("RestartSyncAfterPause");
            // AutoReset false makes the timer fire once; SwitchMode stops it if the mode changes
            // first.
            _timer.AutoReset = false;
            _timer.Enabled = true;
        }

        private bool NeedUseOldSyncMechanism()
        {
            var rs = _remoteSettings.GetRemoteSettings();

            if (!string.IsNullOrEmpty(rs.CoSync))
            {
                try
                {
                    // Uses the remainder after dividing by ten: 1 selects the new mechanism, and 2
                    // selects it only when CoMetaCache is set. Any other value, or one that cannot
                    // be parsed, keeps the old mechanism. For "21", 21 % 10 = 1, so the new one is
                    // used.
                    var setting = Convert.ToInt32(rs.CoSync) % 10;

                    if (setting == 1)
                    {
                        return false;
                    }

                    if (setting == 2)
                    {
                        return !_syncCoSettings.CoMetaCache;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Wrong co_sync setting '{rs.CoSync}' " + $"throw {e.Message} {e.StackTrace}", e);
                }
            }

            return true;
        }

        private ResourceOperationResult StartPeriodicSyncInstances()
        {
            // Both workers get the same per-iteration callback, so COs state reporting is
            // identical for either mechanism.
            if (NeedUseOldSyncMechanism())
            {
                Logger.Debug("Start old sync mechanism");
                var result = _periodicSyncWorkerOld
                    .SyncInstances(PrepareForPeriodicSyncIteration);
                Logger.Debug("End old sync mechanism");
                return result;
            }
            Logger.Debug("Start new sync mechanism");
            var result2 = _periodicSyncWorker
                .SyncInstances(PrepareForPeriodicSyncIteration);
            Logger.Debug("End new sync mechanism");
            return result2;
        }
        
        private long ConstructTimeOfLastSync()
        {
            // Whole seconds of server time; the IfNeed methods scale this back to milliseconds.
            var result = _serverTimeProvider.CurrentTime.Ticks / TimeSpan.TicksPerSecond;
            Logger.Debug($"ConstructTimeOfLastSync return: {result}");
            return result;
        }

        private void PrepareSyncStates()
        {
            // Replaces the initial entries so their dates come from server time, then publishes
            // both states.
            States.Clear();
            States.Add(new ServiceState(ServiceStateResource.CIs, ServiceStateValue.NONE, _serverTimeProvider.CurrentTime, string.Empty));
            States.Add(new ServiceState(ServiceStateResource.COs, ServiceStateValue.NONE, _serverTimeProvider.CurrentTime, string.Empty));
            RaiseStateChangedEvent(States);
        }
        
        private void PrepareForSyncResource(ServiceStateResource stateResource, string message = "")
        {
            SetStateForResourceAndRise(stateResource, ServiceStateValue.PROCESS, message);
        }

        private void SetStateForResourceAndRise(ServiceStateResource stateResource, ServiceStateValue stateValue, string message = "")
        {
            // Finds the entry by resource rather than by position; if the resource is missing,
            // nothing is replaced and the event carries an empty list.
            var index = States.ToList().FindIndex((x) => x.Resource.Equals(stateResource));
            if ((index >= 0) && (index < States.Count))
            {
                var oldState = States.ElementAt(index);
                States.RemoveAt(index);
                // The date is kept while the state value stays the same, so repeated PROCESS
                // updates from periodic iterations keep the time processing began. A new value
                // stamps the current server time.
                States.Insert(index, new ServiceState(stateResource, stateValue, oldState.State.Equals(stateValue) ? oldState.Date : _serverTimeProvider.CurrentTime, message));
            }
            // Subscribers receive only the changed resource's entry, whereas PrepareSyncStates
            // sends both.
            RaiseStateChangedEvent(States.ToList().Where((x) => x.Resource.Equals(stateResource)).ToList());
        }

        private void AfterSyncResource(ServiceStateResource stateResource, ResourceOperationResult operationResult)
        {
            SetStateForResourceAndRise(stateResource, IsOperationComplete(operationResult) ? ServiceStateValue.SUCCESS : ServiceStateValue.ERROR);
        }

        private void PrepareForPeriodicSyncIteration(string message)
        {
            // Passed to SyncInstances as the per-iteration callback.
            PrepareForSyncResource(ServiceStateResource.COs, message);
        }

        private void RaiseStartSynchronisationEvent()
        {
            StartSynchronisationEvent?.Invoke(this, new("CustomRecordSynchronisationServiceStandard: Start"));
        }

        private void RaiseStopSynchronisationEvent()
        {
            StopSynchronisationEvent?.Invoke(this, new("CustomRecordSynchronisationServiceStandard: Stop"));
        }

        private void RaiseStateChangedEvent(IList<ServiceState> states)
        {
            StateChangedEvent?.Invoke(this, new ServiceStatesArgs(states));
        }
    }
}
