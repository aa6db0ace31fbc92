/*
 * Keeps locally stored custom-object metadata in step with the server. A foreground pass runs one
 * background task that syncs global scripts and translations, then privileges, then the object
 * list, then each object's fields, UI rules, actions, forms, permissions, layouts, views,
 * appearances and filters. Any incomplete step stops the pass and goes through
 * RestartSyncCoResourcesBy, which re-runs it later from a one-shot timer or gives up. A lighter
 * background pass only compares server hashes with local ones and marks changed objects NotSynced
 * for the next foreground pass. Both passes share the _isCoMetaDataInSync flag, which lets only
 * one run at a time, and they report progress through the States list and its events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Interfaces;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Resources;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;

namespace Zenralix.Implementations.Components.Services.CustomObjectSynchronisation.Standard
{
    /// <summary>
    /// The server's co_sync setting decides between the old mechanism, which syncs every object,
    /// and the new one, which syncs only objects whose hashes changed.
    /// </summary>
    public class CustomObjectSynchronisationService : ICustomObjectSynchronisationServiceExtended
    {
        private const int MilliSecsPerMinute = 60 * 10 * 10 * 10;
        /// <summary>
        /// This is the fallback sync interval of 15 minutes (900000 ms), used when the remote
        /// CoUpdateInterval is zero or negative.
        /// </summary>
        private const int SyncCoResourcesDefaultTime = MilliSecsPerMinute * 15;
        private const int OneSecond = 1000;
        /// <summary>
        /// A value of zero or less means no filter. SyncCOResources overwrites this on every
        /// accepted call, and timer retries pass the default, so a retry covers all objects.
        /// </summary>
        private int _coIdFilter = FakeId;
        /// <summary>
        /// Holds one entry each for Translations, Privileges and Models. The Prepare and After
        /// helpers replace entries in place, so their position stays fixed.
        /// PrepareForSyncTranslations rebuilds the list at the start of each foreground pass.
        /// </summary>
        public IList<ServiceState> States { get; } = new List<ServiceState>
        {
            new ServiceState(ServiceStateResource.Translations, ServiceStateValue.Idle, DateTime.Now, string.Empty),
            new ServiceState(ServiceStateResource.Privileges, ServiceStateValue.Idle, DateTime.Now, string.Empty),
            new ServiceState(ServiceStateResource.Models, ServiceStateValue.Idle, DateTime.Now, string.Empty),
        };

        private readonly ICustomObjectController _customObjectController;
        private readonly ICustomViewController _customViewController;
        private readonly ICustomFormController _customFormController;
        private readonly ICustomActionController _customActionController;
        private readonly ICustomFieldController _customFieldController;
        private readonly ICustomLayoutController _customLayoutController;
        private readonly ICustomPermissionController _customPermissionController;
        private readonly ICustomUiRuleController _customUiRuleController;
        private readonly ICustomPrivilegeController _customPrivilegeController;
        private readonly ICustomAppearanceController _customAppearanceController;
        private readonly ICustomFilterController _customFilterController;
        private readonly ICustomInstanceReferenceViewResource _customInstanceRefViewResource;
        private readonly ISyncCoSettings _syncCoSettings;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IUserProfileController _userProfileController;
        /// <summary>
        /// This is the one-shot retry timer. RestartSyncCoResourcesBy arms it, and the RetryTime
        /// setter replaces it.
        /// </summary>
        private Timer _timer;
        private int _retryTime;
        private const int MaxRestartingCount = 3;
        /// <summary>
        /// Counts failed attempts in the current pass. It resets to 0 on success, on logout and
        /// after giving up.
        /// </summary>
        private int _tryRestarting;
        /// <summary>
        /// This flag stays true from the start of a pass until it finishes, gives up or the user
        /// logs out. While a retry waits on the timer it also stays true, so both sync entry points
        /// ignore new calls until then.
        /// </summary>
        private bool _isCoMetaDataInSync;
        private const int FakeId = -1;
        private const string EmptyErrorMessage = "Empty error message";
        private readonly ICustomTranslationController _translationController;
        private readonly IGlobalScriptsResource _globalScriptsResource;
        /// <summary>
        /// All collaborators are stored as given. The timer exists only after RetryTime is
        /// assigned, so it must be set before any restart.
        /// </summary>
        public CustomObjectSynchronisationService(ICustomObjectController customObjectController,
            ICustomViewController customViewController,
            ICustomFormController customFormController,
            ICustomActionController customActionController,
            ICustomFieldController customFieldController,
            ICustomLayoutController customLayoutController,
            ICustomPermissionController customPermissionController,
            ICustomUiRuleController customUiRuleController,
            ICustomPrivilegeController customPrivilegeController,
            ICustomAppearanceController customAppearanceController,
            ICustomFilterController customFilterController,
            ICustomInstanceReferenceViewResource instanceRefViewResource,
            ISyncCoSettings syncCoSettings,
            IRemoteSettingsController remoteSettingsController,
            IInternetConnectionChecker internetConnectionChecker,
            IServerTimeProviderReadOnly serverTimeProvider,
            ICustomTranslationController translationController,
            IGlobalScriptsResource globalScriptsResource,
            IUserProfileController userProfileController
            )
        {
            _customObjectController = customObjectController;
            _customViewController = customViewController;
            _customFormController = customFormController;
            _customActionController = customActionController;
            _customFieldController = customFieldController;
            _customLayoutController = customLayoutController;
            _customPermissionController = customPermissionController;
            _customUiRuleController = customUiRuleController;
            _customPrivilegeController = customPrivilegeController;
            _customAppearanceController = customAppearanceController;
            _customFilterController = customFilterController;
            _customInstanceRefViewResource = instanceRefViewResource;
            _syncCoSettings = syncCoSettings;
            _remoteSettingsController = remoteSettingsController;
            _internetConnectionChecker = internetConnectionChecker;
            _serverTimeProvider = serverTimeProvider;
            _userProfileController = userProfileController;
            // This makes the default retry delay 10 seconds and creates the first timer.
            RetryTime = OneSecond * 10;
            _translationController = translationController;
            _globalScriptsResource = globalScriptsResource;
        }

        public event EventHandler<CustomObjectSynchronisationServiceEventArgs> StartSynchronisationEvent;
        public event EventHandler<CustomObjectSynchronisationServiceEventArgs> StopSynchronisationEvent;

        /// <summary>
        /// Setting this creates a new timer with the given interval and attaches the retry handler.
        /// Earlier timers are not stopped here.
        /// </summary>
        public int RetryTime
        {
            get => _retryTime;
            set
            {
                _retryTime = value;
                _timer = new Timer(_retryTime);
                _timer.Elapsed += (sender, e) =>
                {
                    Logger.Debug("Restart SyncCOResources timer.Elapsed");
                    // The flag is cleared first because SyncCOResources would otherwise ignore the
                    // retry call as a pass still in progress.
                    _isCoMetaDataInSync = false;
                    // The default argument is used, so the filter resets and the retry covers
                    // every object.
                    SyncCOResources();
                };
            }
        }

        /// <summary>
        /// This locks on the instance so the check and set of the in-progress flag are atomic
        /// against SyncCOResourcesInBG. The lock covers only the guard, not the work started in the
        /// task.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SyncCOResources(int coIdFilter = FakeId)
        {
            // A call is ignored when any pass is running or the remote host is reported offline.
            if (_isCoMetaDataInSync || IsOffline())
            {
                Logger.Debug("Ignore sync iteration");
                return;
            }
            _coIdFilter = coIdFilter;

            _isCoMetaDataInSync = true;
            // All the work happens inside the task, so the start and stop events and state events
            // are raised from it and not from the caller's thread.
            Task.Factory.StartNew(() => 
            {
                RaiseStartSynchronisationEvent(new CustomObjectSynchronisationServiceEventArgs());
                // This covers the meta-archive check, global scripts and translations. A postponed
                // result takes the restart path here without raising the failure count.
                var operationResult = CustomActionBeforeSync();
                if (RestartSyncCoResourcesBy(operationResult))
                {
                    return;
                }
                operationResult = SyncPrivilegesSync();
                if (RestartSyncCoResourcesBy(operationResult))
                {
                    return;
                }

                // needIds is filled only by the new mechanism. With the old one it stays empty,
                // and every object is then returned below.
                operationResult = SyncCustomObjectsSync(out var needIds);
                if (RestartSyncCoResourcesBy(operationResult))
                {
                    return;
                }

                // Under the new mechanism this returns only objects listed in needIds. That
                // includes objects the background pass marked NotSynced even when the list sync
                // itself returned SyncNotNeeded.
                var customObjects = GetCustomObjectsForSyncMeta(needIds);
                foreach (var customObject in customObjects)
                {
                    try
                    {
                        // Example: with a filter of 42, only the object whose Id is 42 is synced
                        // and the others are skipped.
                        if (_coIdFilter > 0 && customObject.Id != _coIdFilter)
                        {
                            continue;
                        }
                        var resultMetaDataForCurrentCo = SyncMetaDataForCurrentCo(customObject);
                        // A failure for one object does not stop the loop. The last failing result
                        // is kept, and it triggers a restart of the whole pass after the loop.
                        if (!IsOperationComplete(resultMetaDataForCurrentCo))
                        {
                            operationResult = resultMetaDataForCurrentCo;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one object is turned into an Error result, so the
                        // remaining objects still sync and the pass restarts afterwards.
                        Logger.Error($"{ex.Message} {ex.StackTrace}", ex);

                        operationResult = new ResourceOperationResult(FakeId, ResourceAccess.Error, ex.Message);
                    }
                }

                // The Models state is finalised even when no object matched, using the list-sync
                // result.
                AfterSyncModels(operationResult);

                if (RestartSyncCoResourcesBy(operationResult))
                {
                    return;
                }
                // This stores server time in whole seconds. Only a fully completed pass updates
                // it, and SyncCOResourcesIfNeed measures its interval from this value.
                _syncCoSettings.TimeOfLastSync = ConstructTimeOfLastSync();
                _isCoMetaDataInSync = false;
                _tryRestarting = 0;
                // Only the fully successful path raises the stop event. When the pass restarts or
                // gives up, it is not raised.
                RaiseStopSynchronisationEvent(new CustomObjectSynchronisationServiceEventArgs());
            }).ContinueWith(t =>
            {
                var ex = t.Exception?.GetBaseException();
                Logger.Error($"{ex?.Message} {ex?.StackTrace}", ex);
                RestartSyncCoResourcesBy(new ResourceOperationResult(FakeId, ResourceAccess.Error, ex?.Message));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private long ConstructTimeOfLastSync()
        { // if put not UTC time, on sync after return diff = date.Ticks - _serverTimeProvider.CurrentTime.Ticks and sync will failed
            // Ticks divided by TicksPerSecond gives whole seconds since DateTime.MinValue. The
            // comparisons elsewhere convert it back to milliseconds.
            var resultingTimeOfLastSyncAsLong = _serverTimeProvider.CurrentTime.Ticks/TimeSpan.TicksPerSecond;
            Logger.Debug($"ConstructTimeOfLastSync return: {resultingTimeOfLastSyncAsLong}");
            return resultingTimeOfLastSyncAsLong;
        }

        public void SyncCOResourcesIfNeed()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            // CoUpdateInterval is in minutes. Example: 5 gives 300000 ms, and 0 falls back to
            // 900000 ms.
            var timeNeededSync = remoteSettings.CoUpdateInterval > 0
                ? remoteSettings.CoUpdateInterval * MilliSecsPerMinute
                : SyncCoResourcesDefaultTime;
            // This converts the stored seconds back to milliseconds. Example: 63800000000 s
            // becomes 63800000000000 ms, on the same scale as CurrentTime.Ticks / 10000.
            var timeOfLastSyncOriginalTicks = _syncCoSettings.TimeOfLastSync * TimeSpan.TicksPerSecond / TimeSpan.TicksPerMillisecond;
            // Dividing Ticks by 10000 (ticks per millisecond) gives the current time in
            // milliseconds. A sync starts only when more than the interval has passed since the
            // last successful pass.
            if (_serverTimeProvider.CurrentTime.Ticks / 10000L - timeOfLastSyncOriginalTicks > timeNeededSync)
            {
                Logger.Debug("Sync CO Resources If Need");
                SyncCOResources();
            }
        }

        /// <summary>
        /// This shares the instance lock and the in-progress flag with SyncCOResources, so a
        /// background pass and a foreground pass never overlap.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SyncCOResourcesInBG()
        {    // get list of remote records and compare with local, it only records
            if (_isCoMetaDataInSync || IsOffline())
            {
                Logger.Debug("Ignore BG sync iteration");
                return;
            }

            _isCoMetaDataInSync = true;
            Task.Factory.StartNew(() =>
            {
                Logger.Debug("Start records BG sync");
                // Under the old mechanism nothing is compared. Only the background timestamp is
                // updated.
                if (!NeedUseOldSyncMechanism())
                {
                    Logger.Debug("Start new BG sync mechanism");
                    SyncOnlyUpdates();
                    Logger.Debug("End new BG sync mechanism");
                }

                // This is recorded even when nothing changed, which restarts the interval checked
                // by SyncCOResourcesInBGIfNeed.
                _syncCoSettings.TimeOfLastBgSync = ConstructTimeOfLastSync();
                Logger.Debug("End records BG sync");
                _isCoMetaDataInSync = false;
            }).ContinueWith(t =>
            {
                // On failure the flag is cleared but TimeOfLastBgSync is left alone, so the next
                // IfNeed check can start another pass at once.
                var ex = t.Exception?.GetBaseException();
                Logger.Error($"{ex?.Message} {ex?.StackTrace}", ex);
                _isCoMetaDataInSync = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// This only marks objects for the next foreground pass and downloads nothing. An object is
        /// marked when it is missing locally or its stored hash differs from the server's.
        /// </summary>
        private void SyncOnlyUpdates()
        {
            if (NeedUseOldSyncMechanism()) return;
            var toSync = new List<int>();
            foreach (var item in _customObjectController.GetObjectsUpdates())
            {
                var current = _customObjectController.GetCustomObjectBy(item.CoId);
                if (current == null || !current.Hash.Equals(item.Hash))
                {
                    toSync.Add(item.CoId);
                }
            }

            foreach (var coId in toSync)
            {
                // The NotSynced status is what makes SyncCustomObjectsSync put an object into
                // needIds even after its hash matches.
                _customObjectController.UpdateStatus(coId, CustomObjectStatuses.NotSynced);
            }
        }

        public void SyncCOResourcesInBGIfNeed()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            var timeNeededSync = remoteSettings.CoUpdateInterval > 0
                ? remoteSettings.CoUpdateInterval * MilliSecsPerMinute
                : SyncCoResourcesDefaultTime;
            // This uses the same seconds-to-milliseconds conversion as SyncCOResourcesIfNeed, but
            // against TimeOfLastBgSync.
            var timeOfLastSyncOriginalTicks = _syncCoSettings.TimeOfLastBgSync * TimeSpan.TicksPerSecond / TimeSpan.TicksPerMillisecond;
            if (_serverTimeProvider.CurrentTime.Ticks/10000L - timeOfLastSyncOriginalTicks > timeNeededSync)
            { 
                SyncCOResourcesInBG();
            }
        }

        public event EventHandler<ServiceStatesArgs> StateChangedEvent;

        /// <summary>
        /// Only an explicit Offline status counts as offline. Any other status lets the sync
        /// proceed.
        /// </summary>
        private bool IsOffline()
        {
            return _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;
        }

        /// <summary>
        /// It returns true when the pass must stop, whether a retry is scheduled, the retries are
        /// used up, or the user has logged out. It returns false only for Ok or SyncNotNeeded.
        /// </summary>
        private bool RestartSyncCoResourcesBy(ResourceOperationResult result)
        {
            if (IsOperationComplete(result)) return false;
            // After logout the pass stops without a retry and without counting a failure, and the
            // flag is cleared so a later login can sync.
            if (!_userProfileController.IsUserLogged())
            {
                Logger.Debug("Stop synchronisation because of logout user");
                _isCoMetaDataInSync = false;
                _tryRestarting = 0;
                return true;
            }
            // Postponed results, as during a meta-archive download, do not count. They can
            // therefore be retried every RetryTime for as long as the archive is pending.
            if (result.Status != ResourceAccess.SyncPostpone)
            {
                _tryRestarting++;
            }

            // Example: failures one to three arm the timer. The fourth makes the count 4, which is
            // above 3, so the pass gives up and the flag is cleared for the next external trigger.
            if (_tryRestarting > MaxRestartingCount) //try 3 times
            {
                _isCoMetaDataInSync = false;
                _tryRestarting = 0;
            }
            else
            {
                var message = $"RestartSyncCOResourcesBy " +
                              $"{_serverTimeProvider.CurrentTime:HH:mm:ss tt zz}: " +
                              $"{result.ErrorMessage ?? EmptyErrorMessage}";
                
                Logger.Error(message);
                // AutoReset false makes the timer fire once. Each retry has to be re-armed by a
                // new failure.
                _timer.AutoReset = false;
                _timer.Enabled = true;
            }
            return true;
        }

        /// <summary>
        /// SyncNotNeeded counts as success because it means the local data already matches the
        /// server.
        /// </summary>
        private bool IsOperationComplete(ResourceOperationResult result)
        {
            return result.Status == ResourceAccess.Ok || result.Status == ResourceAccess.SyncNotNeeded;
        }

        /// <summary>
        /// The old mechanism always downloads privileges, and the new one calls the IfNeed variant.
        /// The Privileges state is set to Run before and finalised after.
        /// </summary>
        private ResourceOperationResult SyncPrivilegesSync()
        {
            PrepareForSyncPrivileges();
            var operationResult = NeedUseOldSyncMechanism()
                ? _customPrivilegeController.SyncCustomPrivilegesSync()
                : _customPrivilegeController.SyncCustomPrivilegesIfNeedSync();
            AfterSyncPrivileges(operationResult);
            return operationResult;
        }

        
        /// <summary>
        /// It reads the units digit of co_sync: 1 always selects the new mechanism, and 2 selects
        /// it only when CoMetaCache is set. Anything else returns true, which means the old
        /// mechanism. Example: "21" has units digit 1, so the new mechanism is used.
        /// </summary>
        private bool NeedUseOldSyncMechanism()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            if (!string.IsNullOrEmpty(remoteSettings.CoSync))
            {
                try
                {
                    // A value that does not parse as an integer throws here. It is logged, and the
                    // code falls through to the old mechanism.
                    var coSync = Convert.ToInt32(remoteSettings.CoSync);
                    var unitsPlace = coSync % 10;
                    if (unitsPlace == 1)
                    {
                        return false;
                    }
                    if (unitsPlace == 2) // new mechanism only with success download 
                    {
                        return !_syncCoSettings.CoMetaCache;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Wrong co_sync setting '{remoteSettings.CoSync}' " +
                                 $"throw {ex.Message} {ex.StackTrace}", ex);
                }
            }
            return true;
        }

        /// <summary>
        /// When archive download is allowed but the archive has not arrived, the pass is postponed
        /// before any state is touched. Otherwise translations state is reset, global scripts are
        /// synced, and translations are synced.
        /// </summary>
        private ResourceOperationResult CustomActionBeforeSync()
        {
            if (CanDownloadByArchive() && !_syncCoSettings.IsMetaArchiveWasDownloaded)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.SyncPostpone, 
                    "meta archive is downloading");
            }
            PrepareForSyncTranslations();
            var result = _globalScriptsResource.SyncGlobalScripts();
            var coEngine = _remoteSettingsController.GetRemoteSettings().CoEngine;
            // When CoEngine is 2 or more, the global-scripts result is replaced by Ok, so a
            // failure there cannot restart the pass.
            result = coEngine < 2 ? result : new ResourceOperationResult(FakeId, ResourceAccess.Ok);
            // The script result is the starting value. Any failing translation model replaces it,
            // and the last failure wins.
            result = SyncTranslations(result);
            AfterSyncTranslations(result);
            return result;
        }

        /// <summary>
        /// Under the new mechanism two lists are built. needIds holds objects with a missing or
        /// changed hash, or with NotSynced status, and drives both the object download and the
        /// metadata loop. toSync holds only missing or changed hashes and decides whether any
        /// download is needed.
        /// </summary>
        private ResourceOperationResult SyncCustomObjectsSync(out IList<int> needIds)
        {
            needIds = new List<int>();
            if (NeedUseOldSyncMechanism())
            {
                return _customObjectController.SyncCustomObjectsSync();
            }
            var toSync = new List<int>();
            foreach (var item in _customObjectController.GetObjectsUpdates())
            {
                var current = _customObjectController.GetCustomObjectBy(item.CoId);
                if (current == null || !current.Hash.Equals(item.Hash) ||
                    current.Status == CustomObjectStatuses.NotSynced)
                {
                    needIds.Add(item.CoId);
                }
                if (current == null || !current.Hash.Equals(item.Hash))
                {
                    toSync.Add(item.CoId);
                }
            }

            // When no hash changed, this reports SyncNotNeeded without downloading. needIds may
            // still hold NotSynced objects, and their metadata is synced afterwards.
            if (toSync.Count <= 0)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.SyncNotNeeded);
            }
            return _customObjectController.SyncSpecifiedCustomObjectsSync(needIds);
        }

        private IList<CustomObject> GetCustomObjectsForSyncMeta(IList<int> needIds)
        {
            if (NeedUseOldSyncMechanism())
            {
                return _customObjectController.GetCustomObjects();
            }
            return  _customObjectController.GetCustomObjects()
                .Where(x => needIds.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Each metadata kind is synced only when the object's server hash differs from the local
        /// model hash. Kinds are handled in a fixed order, and the first incomplete result is
        /// returned at once, so later kinds wait for the retry. The method returns SyncNotNeeded
        /// when no hash differed, and otherwise the last result, which is then complete.
        /// </summary>
        private ResourceOperationResult SyncMetaDataForCurrentCo(CustomObject co)
        {
            Logger.Debug("Start sync for co " + co.Alias);
            PrepareSyncMetaDataForCurrentCo(co);
            var operationResult = new ResourceOperationResult(FakeId, ResourceAccess.SyncNotNeeded);
            if (co.Hashes.Fields != _customFieldController.GetModel().GetHash(co.Id))
            {
                operationResult = _customFieldController.SyncFieldsForSync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
                // Instance reference views are rebuilt only when fields were re-synced, because
                // they are derived from the field list.
                IList<ICustomField> fields = _customFieldController.GetCustomFields(co.Id);

                // Existing entries for this object are cleared first so that removed or changed
                // reference fields leave nothing stale. A null field list leaves the object with
                // no entries.
                _customInstanceRefViewResource.RemoveAllForParent(co.Id);
                foreach (ICustomField customField in fields ?? new List<ICustomField>())
                {
                    // A view is registered only for Reference fields whose referenced object id
                    // and sync view id are both positive.
                    if (customField.FieldType == CustomFieldType.Reference)
                    {
                        if ((customField as ICustomFieldReference)?.ReferenceCoId > 0 )
                        {
                            if ((customField as ICustomFieldReference)?.RefSyncViewId > 0)
                            {
                                _customInstanceRefViewResource.Add(co.Id,
                                    (customField as ICustomFieldReference).ReferenceCoId,
                                    (customField as ICustomFieldReference).RefSyncViewId);
                            }
                        }
                    }
                }
            }

            if (co.Hashes.UiRules != _customUiRuleController.GetModel().GetHash(co.Id))
            {
                operationResult = _customUiRuleController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Actions != _customActionController.GetModel().GetHash(co.Id))
            {
                operationResult = _customActionController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Forms != _customFormController.GetModel().GetHash(co.Id))
            {
                operationResult = _customFormController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Permissions != _customPermissionController.GetModel().GetHash(co.Id))
            {
                operationResult = _customPermissionController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Layouts != _customLayoutController.GetModel().GetHash(co.Id))
            {
                operationResult = _customLayoutController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Views != _customViewController.GetModel().GetHash(co.Id))
            {
                operationResult = _customViewController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Appearances != _customAppearanceController.GetModel().GetHash(co.Id))
            {
                operationResult = _customAppearanceController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            if (co.Hashes.Filters != _customFilterController.GetModel().GetHash(co.Id))
            {
                operationResult = _customFilterController.SyncForCoBySync(co.Id);
                if (!IsOperationComplete(operationResult))
                {
                    return operationResult;
                }
            }

            return operationResult;
        }

        /// <summary>
        /// These small wrappers tie each sync step to its fixed entry in States.
        /// </summary>
        private void PrepareForSyncPrivileges()
        {
            PrepareForSyncResource(ServiceStateResource.Privileges);
        }
        
        private void AfterSyncPrivileges(ResourceOperationResult operationResult)
        {
            AfterSyncResource(operationResult, ServiceStateResource.Privileges);
        }
        
        private void PrepareSyncMetaDataForCurrentCo(CustomObject co)
        { 
            // The object's name becomes the Models state message, so listeners can see which
            // object is being synced.
            PrepareForSyncResource(ServiceStateResource.Models, co.Name);
        }
        
        private void AfterSyncModels(ResourceOperationResult operationResult)
        {
            AfterSyncResource(operationResult, ServiceStateResource.Models);
        }

        /// <summary>
        /// It reads co_sync divided by 10, which gives the digits above the units place. 1 allows
        /// archive download, and 2 allows it only when SyncCoMetaArchive is set. Example: "12"
        /// gives 1, which is allowed, and "123" gives 12, which is not.
        /// </summary>
        private bool CanDownloadByArchive()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            if (!string.IsNullOrEmpty(remoteSettings.CoSync))
            {
                try
                {
                    var coSync = Convert.ToInt32(remoteSettings.CoSync);
                    var tensPlace = (coSync / 10);
                    if (tensPlace == 1)
                    {
                        return true;// archive allowed
                    }
                    if (tensPlace == 2)
                    {
                        return _syncCoSettings.SyncCoMetaArchive; // archive not prohibited, but not loading yet
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Wrong co_sync setting '{remoteSettings.CoSync}' " +
                                 $"throw {ex.Message} {ex.StackTrace}", ex);
                }

            }
            // An empty, unparsable or otherwise valued setting disables archive download.
            return false;
        }

        private void PrepareForSyncTranslations()
        {
            // The list is rebuilt and not updated in place, so every pass starts from Translations
            // Run and the other two Idle. All three entries are sent to listeners.
            States.Clear();
            States.Add(new ServiceState(ServiceStateResource.Translations, ServiceStateValue.Run, _serverTimeProvider.CurrentTime));
            States.Add(new ServiceState(ServiceStateResource.Privileges, ServiceStateValue.Idle, _serverTimeProvider.CurrentTime));
            States.Add(new ServiceState(ServiceStateResource.Models, ServiceStateValue.Idle, _serverTimeProvider.CurrentTime));
            RaiseStateChangedEvent(States);
        }

        /// <summary>
        /// Every model with changed translations is synced even after one fails. The major model id
        /// is then refreshed from the object with alias "major_model", or FakeId when there is
        /// none.
        /// </summary>
        private ResourceOperationResult SyncTranslations(ResourceOperationResult operationResult)
        {
            foreach (var modelId in _translationController.GetModelsWithChangedTranslations())
            {
                var tempOperationResult = _translationController.SyncCustomTranslationsSync(modelId);
                // This failure check matches IsOperationComplete.
                if (tempOperationResult.Status != ResourceAccess.Ok && tempOperationResult.Status != ResourceAccess.SyncNotNeeded)
                {
                    operationResult = tempOperationResult;
                }
            }
            
            var customObjectMM = _customObjectController.GetCustomObjectBy("major_model");
            var majorModelId = customObjectMM?.Id ?? FakeId;
            _translationController.SetMajorModel(majorModelId);
            return operationResult;
        }
        
        private void AfterSyncTranslations(ResourceOperationResult operationResult)
        {
            AfterSyncResource(operationResult, ServiceStateResource.Translations);
        }
        
        private void AfterSyncResource(ResourceOperationResult operationResult, 
            ServiceStateResource stateResource)
        {
            // A copy is needed because IList has no FindIndex. The entry is replaced at the same
            // index so the order of States stays the same.
            var index = States.ToList().FindIndex(x => x.Resource.Equals(stateResource));
            if (index >= 0)
            {
                States.RemoveAt(index);
                States.Insert(index, new ServiceState(stateResource, 
                    GetStateValueBy(operationResult), _serverTimeProvider.CurrentTime, GetStateMessage(operationResult)));
            }
            // Listeners receive only the changed entry. If the resource is missing from States,
            // they receive an empty list.
            RaiseStateChangedEvent(States.Where(x => x.Resource.Equals(stateResource)).ToList());
        }
        
        /// <summary>
        /// Ok and SyncNotNeeded map to Success, and every other status maps to Error.
        /// </summary>
        private ServiceStateValue GetStateValueBy(ResourceOperationResult operationResult)
        {
            if (!Equals(operationResult.Status, ResourceAccess.Ok) &&
                !Equals(operationResult.Status, ResourceAccess.SyncNotNeeded))
            {
                return  ServiceStateValue.Error;
            }
            return ServiceStateValue.Success;
        }
        
        private string GetStateMessage(ResourceOperationResult operationResult)
        {
            return operationResult.ErrorMessage;
        }

        /// <summary>
        /// Marks a resource as running. If it is already running, the original start date is kept,
        /// so the Models date reflects the first object of the pass and not the current one.
        /// </summary>
        private void PrepareForSyncResource(ServiceStateResource stateResource, string message = "")
        {
            var index = States.ToList().FindIndex(x => x.Resource.Equals(stateResource));
            if (index >= 0 && index < States.Count)
            {
                var state = States.ElementAt(index);
                States.RemoveAt(index);
                // Only the Run state and its date are kept from the old entry. The message is
                // always replaced, and an empty string is used when none is given.
                States.Insert(index, new ServiceState(stateResource, ServiceStateValue.Run, 
                    state.State.Equals(ServiceStateValue.Run) ? state.Date :_serverTimeProvider.CurrentTime, 
                    message));
            }
            RaiseStateChangedEvent(States.Where(x => x.Resource.Equals(stateResource)).ToList());
        }

        /// <summary>
        /// This logger is static, so all instances share it.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectSynchronisationService>();
        
        /// <summary>
        /// Handlers run on the sync task. The start event is raised on every attempt, including
        /// timer retries.
        /// </summary>
        private void RaiseStartSynchronisationEvent(CustomObjectSynchronisationServiceEventArgs arg)
        {
            Logger.Debug($"Start sync at {_serverTimeProvider.CurrentTime:HH:mm:ss tt zz}");
            StartSynchronisationEvent?.Invoke(this, arg);
        }

        private void RaiseStopSynchronisationEvent(CustomObjectSynchronisationServiceEventArgs arg)
        {
            Logger.Debug($"Stop sync at {_serverTimeProvider.CurrentTime:HH:mm:ss tt zz}");
            StopSynchronisationEvent?.Invoke(this, arg);
        }

        /// <summary>
        /// The list passed in is wrapped as is. For full-list updates that means the live States
        /// instance.
        /// </summary>
        private void RaiseStateChangedEvent(IList<ServiceState> states)
        {
            StateChangedEvent?.Invoke(this, new ServiceStatesArgs(states));
        }
    }
}
