/*
 * Pulls instances of each custom object (model) from the server into local storage, deciding per
 * model whether to sync and through which views. SyncInstances first syncs the
 * geo_json_object_types model, then walks every model that is not on the remote exclude list. For
 * each one it syncs its reference instance views, skips models judged hidden, then syncs instance
 * views and finally the instances that are missing locally or stale. A running
 * ResourceOperationResult is threaded through the calls: it starts at NO_ERROR and is replaced by
 * failures. IsNeedSkip combines the background flag set by SwitchMode with connectivity and login
 * checks, and lets loops stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Resources;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;

namespace Zenralix.Implementations.Components.Workers.PeriodicSync.Standard
{
    /// <summary>
    /// Class PeriodicSyncWorker.
    /// </summary>
    public class PeriodicSyncWorkerOldStandard : IPeriodicSyncWorkerOld
    {
        /// <summary>
        /// Id of the placeholder results that mean "nothing has failed yet"; real results come from
        /// the controllers.
        /// </summary>
        private const int FakeId = -1;
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<PeriodicSyncWorkerOldStandard>();
        private readonly ICustomObjectController _objectController;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomViewController _viewController;
        private readonly ICustomInstanceViewController _instanceViewController;
        private readonly ICustomPermissionController _permissionController;
        private readonly ICustomInstanceReferenceViewResource _instanceRefViewResource;
        private readonly IPresaveInstanceResource _presaveInstanceResource;
        private readonly IRemoteSettingsController _remoteSettings;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IUserProfileController _userProfileController;
        /// <summary>
        /// Set only by SwitchMode; while true, IsNeedSkip is true, so each sync step returns before
        /// doing any work.
        /// </summary>
        private bool _isBackground;
        /// <summary>
        /// Only the ERROR status counts as offline; any other status lets the sync go on.
        /// </summary>
        private bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.ERROR;
        private bool IsUserLoggedOut => !_userProfileController.IsUserLogged();
        /// <summary>
        /// Evaluated on every access, so connectivity and login are queried again each time a loop
        /// checks it after a failure.
        /// </summary>
        private bool IsNeedSkip => _isBackground || IsOffline || IsUserLoggedOut;

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodicSyncWorkerOldStandard" /> class.
        /// </summary>
        public PeriodicSyncWorkerOldStandard(
            ICustomObjectController objectController,
            ICustomInstanceController instanceController,
            ICustomViewController viewController,
            ICustomInstanceViewController instanceViewController,
            ICustomPermissionController permissionController,
            ICustomInstanceReferenceViewResource instanceRefViewResource,
            IPresaveInstanceResource presaveInstanceResource,
            IRemoteSettingsController remoteSettings,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IInternetConnectionChecker internetConnectionChecker,
            IUserProfileController userProfileController)
        {
            _objectController = objectController;
            _instanceController = instanceController;
            _viewController = viewController;
            _instanceViewController = instanceViewController;
            _permissionController = permissionController;
            _instanceRefViewResource = instanceRefViewResource;
            _presaveInstanceResource = presaveInstanceResource;
            _remoteSettings = remoteSettings;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _internetConnectionChecker = internetConnectionChecker;
            _userProfileController = userProfileController;
        }

        /// <summary>
        /// Sync instances for all models.
        /// </summary>
        /// <param name="beforeSyncIteration">Invoked before each iteration of model synchronization with model name as parameter (optional).</param>
        /// <returns></returns>
        public ResourceOperationResult SyncInstances(Action<string> beforeSyncIteration)
        {
            var customObjects = _objectController.GetCustomObjects();
            // The special sync's result seeds the running result, so a failure there is still
            // returned unless a later failure replaces it.
            var operationResult = SyncSpecialInstances(customObjects);
            foreach (var customObject in customObjects)
            {
                // Excluded models get no callback and no sync of any kind, not even reference
                // instance views.
                if (IsModelSyncExclude(customObject.Alias))
                {
                    continue;
                }

                if (beforeSyncIteration != null)
                {
                    beforeSyncIteration(customObject.Name);
                }
                // Runs before the hidden check, so reference instance views are synced even for
                // models that are then skipped; its result is not merged into operationResult.
                SyncInstancesFromReferencesInstanceViews(customObject.Id);
                if (IsCoHidden(customObject))
                {
                    Logger.Debug($"Co is hidden, do not sync instances for {customObject.Name}");
                    continue;
                }

                // SyncInstancesFor returns the incoming result unless a new failure occurs, so an
                // earlier failure survives later successful models.
                operationResult = SyncInstancesFor(customObject.Id, operationResult);
                // A failure ends the whole run only when skipping is also needed; otherwise the
                // loop moves on to the next model with the failure kept.
                if (!IsOperationComplete(operationResult) && IsNeedSkip)
                {
                    return operationResult;
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Switches the mode.
        /// </summary>
        /// <param name="isBackground">if set to <c>true</c> [is background].</param>
        public void SwitchMode(bool isBackground)
        {
            // Takes effect at the next IsNeedSkip check, including checks made during a run
            // already in progress.
            _isBackground = isBackground;
        }

        private ResourceOperationResult SyncSpecialInstances(IList<CustomObject> customObjects)
        {
            var operationResult = new ResourceOperationResult(FakeId,
                ResourceAccess.NO_ERROR, string.Empty);
            // Exact, case-sensitive match on the alias; if no model has it, the NO_ERROR
            // placeholder is returned.
            var geoJsonObjectsCustomObject = customObjects.FirstOrDefault(x =>
                x.Alias.Equals("geo_json_object_types"));
            if (geoJsonObjectsCustomObject != null)
            {
                // Sync all instances of geo_json_object_type for build result map view for another instance
                // add to this part more model aliases which necessary to sync for some purposes
                return SyncInstancesFor(geoJsonObjectsCustomObject.Id, operationResult);
            }

            return operationResult;
        }

        private bool IsModelSyncExclude(string alias)
        {
            // Exact membership test against the remote exclude list; the settings are fetched
            // again for every model.
            return _remoteSettings.GetRemoteSettings().ModelSyncExclude.Contains(alias);
        }

        private void SyncInstancesFromReferencesInstanceViews(int coId)
        {
            if (IsNeedSkip)
            {
                return;
            }
            // The ids returned here are used both as view ids for the offset page sync and as
            // instance view ids for the instance sync.
            var instanceRefViewIds = _instanceRefViewResource.GetList(coId);
            if (instanceRefViewIds.Count == 0)
            {
                return;
            }

            // Fetches the next offset page of each instance view before its instances are compared
            // against local copies.
            SyncInstanceViewsWithOffset(instanceRefViewIds, coId);
            var opResult = new ResourceOperationResult(FakeId, ResourceAccess.NO_ERROR, string.Empty);
            SyncInstancesFromInstanceViews(opResult, coId, instanceRefViewIds);
        }

        private void SyncInstanceViewsWithOffset(IList<int> viewIds, int coId)
        {
            // A failed view is logged and the loop goes on to the next one, unless skipping is
            // needed at that point.
            foreach (var viewId in viewIds)
            {
                var opResult = _instanceViewController.SyncNextInstancesOfViewFromServerByOffsetSync(coId, viewId);
                if (!IsOperationComplete(opResult))
                {
                    Logger.Error("Sync next instanceView with coId '" + coId + "', viewId '" + viewId + "' " +
                                  "returns error: " + opResult.ErrorMessage);
                    if (IsNeedSkip)
                    {
                        return;
                    }
                }
            }
        }

        private ResourceOperationResult SyncInstancesFromInstanceViews(ResourceOperationResult operationResult,
            int coId, IList<int> viewIds)
        {
            // Each call receives the result produced by the previous one, so the last failure
            // among the views is what is returned.
            viewIds.ToList().ForEach(syncViewId => operationResult = SyncInstancesFromInstanceView(syncViewId, operationResult, coId));

            return operationResult;
        }

        private bool IsOperationComplete(ResourceOperationResult opResult)
        {
            // Both NO_ERROR and SUCCESS count as complete; any other status is treated as a
            // failure.
            return opResult.Status == ResourceAccess.NO_ERROR || opResult.Status == ResourceAccess.SUCCESS;
        }

        private ResourceOperationResult SyncInstancesFromInstanceView(int viewId, ResourceOperationResult operationResult, int coId)
        {
            // Exceptions are logged and swallowed, and the incoming result is returned unchanged;
            // a null instance view also leaves it unchanged.
            try
            {
                var instanceView = _instanceViewController.GetInstanceView(coId, viewId);
                if (instanceView != null)
                {
                    var opResult = SyncInstancesFromIfNeed(coId, instanceView);
                    if (!IsOperationComplete(opResult))
                    {
                        // The incoming result is replaced only on failure, so a success never
                        // clears an earlier error.
                        operationResult = opResult;
                        Logger.Error("Sync instances for instanceView with coId '" + coId + "', " +
                                      "viewId '" + viewId + "' " + "returns error: " +
                                      opResult.ErrorMessage);
                        if (IsNeedSkip)
                        {
                            return operationResult;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Sync instances from instanceView with coId ='" + coId + "', " +
                              "viewId ='" + viewId + "'" + "throws exception: " +
                              e.Message + " " + e.StackTrace, e);
            }

            return operationResult;
        }

        private ResourceOperationResult SyncInstancesFromIfNeed(int coId, CustomInstanceView instView)
        {
            // Stays NO_ERROR when nothing is stale or the batch sync succeeds.
            var opResult = new ResourceOperationResult(FakeId, ResourceAccess.NO_ERROR, string.Empty);
            var instancesIds = new List<int>();
            var idsForSync = new List<int>();
            // Builds idsForSync across all groups. An id is added when no local instance exists or
            // the local Time is older than the view's LastUpdateTime, e.g. local 10:00 vs view
            // 10:05 is synced, while equal times are not.
            instView.ListGroups.ToList().ForEach(ciGroup =>
            {
                // The buffer is reused, so clearing it keeps each group's local lookup limited to
                // that group's ids.
                instancesIds.Clear();
                instancesIds.AddRange(ciGroup.ListCustomInstance.Select(x => x.Id).ToList());
                var fullInstances = _instanceController.GetModel().GetSpecifiedLocalInstances(instancesIds, coId);
                ciGroup.ListCustomInstance.ToList().ForEach(instance =>
                {
                    var fullInstance = fullInstances.FirstOrDefault(x => x.CiId == instance.Id);
                    if (fullInstance == null || fullInstance.Time < instance.LastUpdateTime)
                    {
                        // An id present in several groups can be added more than once.
                        idsForSync.Add(instance.Id);
                    }
                });
            });

            if (idsForSync.Count > 0)
            {
                // All stale ids go to one call, with the remote records limit passed as the packet
                // size.
                var operationResult = _instanceController
                    .SyncInstancesForSync(idsForSync, coId, GetRecordsLimit());
                if (!IsOperationComplete(operationResult))
                {
                    opResult = operationResult;
                }
                else
                {
                    // Presave entries for the synced ids are deleted only after a successful sync;
                    // on failure they are kept and the failure is returned.
                    foreach (var id in idsForSync)
                    {
                        _presaveInstanceResource.DeleteAll(coId, id);
                    }
                }
            }

            return opResult;
        }

        private int GetRecordsLimit()
        {
            // Falls back to 15 when the settings object or its limit is null.
            return _remoteSettings.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
        }

        /// <summary>
        /// warning! must be used ONLY for instances sync purposes, do not use it for data rendering
        /// </summary>
        /// <param name="co">Instance of the model.</param>
        /// <returns></returns>
        private bool IsCoHidden(CustomObject co)
        {
            // System models are always treated as hidden and never synced here.
            if (co.System)
            {
                return true;
            }
            // The environment is scoped to the model id and is disposed on each of the three
            // return paths below.
            var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(co.Id));

            // A null rule is evaluated as an empty script. Only a result equal to boolean false
            // hides the model; any other value goes on to the permission check.
            if (js.CalculateFunction(co.JsVisibilityRule ?? string.Empty).Equals(false))
            {
                js.Dispose();
                return true;
            }

            if (!HasPermissionForAccess(co.Id, js))
            {
                js.Dispose();
                return true;
            }

            var hasVisibleClientView = HasVisibleClientView(co.Id, js);
            js.Dispose();
            return !hasVisibleClientView;
        }

        private bool HasPermissionForAccess(int coId, IJsEnvironment js)
        {
            // Takes the first permission whose action matches the ACCESS description.
            var permission = GetPermissionsBy(coId)
                .FirstOrDefault(x => x.Action == PermissionNames.ACCESS.GetDescription());

            // Access is granted when no access permission exists; otherwise its rule must evaluate
            // to true.
            return permission == null || js.CalculateFunction(permission.Rule).Equals(true);
        }

        private IList<CustomPermission> GetPermissionsBy(int coId)
        {
            // Local entries are used when present; if there are none, they are synced from the
            // server and read again, and may still be empty, which counts as access allowed.
            var permissions = _permissionController.GetEntriesBy(coId);
            if (permissions.Count > 0)
            {
                return permissions;
            }

            _permissionController.SyncForCoBySync(coId);

            return _permissionController.GetEntriesBy(coId);
        }

        private bool HasVisibleClientView(int coId, IJsEnvironment js)
        {
            foreach (var view in GetClientsViews(coId))
            {
                // The condition script is evaluated first; the visibility rule runs only if it
                // returns true.
                if (js.CalculateFunction(view.ConditionScript).Equals(true) &&
                    js.CalculateFunction(view.ScriptVisibilityRule).Equals(true))
                {
                    return true;
                }
            }

            return false;
        }

        private IEnumerable<CustomView> GetClientsViews(int coId)
        {
            var views = _viewController.GetEntriesBy(coId);
            // Remains NO_ERROR unless a server sync was needed, so errors are logged only after an
            // attempted sync.
            var opResult = new ResourceOperationResult(FakeId,
                ResourceAccess.NO_ERROR, string.Empty);
            if (views.Count == 0)
            {
                opResult = _viewController.SyncForCoBySync(coId);
                views = _viewController.GetEntriesBy(coId);
            }

            // Unlike IsOperationComplete, any status other than NO_ERROR is logged here, SUCCESS
            // included.
            if (opResult.Status != ResourceAccess.NO_ERROR)
            {
                Logger.Error($"Error during sync views for coId={coId}: {opResult.ErrorMessage}");
            }
            // Views of the model are returned, filtered to CLIENT views, even when the sync
            // failed.
            return views.Where(v => v.ViewType == CustomViewType.CLIENT);
        }

        private ResourceOperationResult SyncInstancesFor(int coId, ResourceOperationResult operationResult)
        {
            if (IsNeedSkip)
            {
                return operationResult;
            }
            // Only locally stored views are read here; the incoming result is returned unchanged
            // when skipping or when there are none.
            var views = _viewController.GetEntriesBy(coId);
            if (views == null || views.Count == 0)
            {
                return operationResult;
            }

            // Filter out all acceptable views due to conditional scripts evaluation with
            // JS environment
            var listViewIds = FilterVisibleClientViews(views, coId);

            // Instance views are synced in one batch first, because the per-view step below reads
            // them through GetInstanceView.
            operationResult = SyncInstanceViews(listViewIds, coId, operationResult);

            // Every visible view is processed even if the batch sync failed; each step may replace
            // the result with a new failure.
            listViewIds.ToList().ForEach(view =>
                operationResult = SyncInstancesFromInstanceView(view.Id, operationResult, coId));
            return operationResult;
        }

        /// <summary>
        /// Applies the same two-script test as HasVisibleClientView, but collects every passing
        /// CLIENT view, using one environment that is disposed after the loop.
        /// </summary>
        private IList<CustomView> FilterVisibleClientViews(IList<CustomView> views, int coId)
        {
            var listViewIds = new List<CustomView>();
            var builderConf = _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(coId);

            var js = _jsEnvironmentBuilder.Build(builderConf);

            foreach (var view in views ?? Array.Empty<CustomView>())
            {
                if (view.ViewType != CustomViewType.CLIENT)
                {
                    continue;
                }

                if (js.CalculateFunction(view.ConditionScript).Equals(true)
                    && js.CalculateFunction(view.ScriptVisibilityRule).Equals(true))
                {
                    listViewIds.Add(view);
                }
            }

            js.Dispose();
            return listViewIds;
        }

        /// <summary>
        /// Converts the views to their ids and delegates; an empty or null list returns the
        /// incoming result.
        /// </summary>
        private ResourceOperationResult SyncInstanceViews(
            IList<CustomView> views,
            int coId,
            ResourceOperationResult operationResult)
        {
            if (views != null && views.Count > 0)
            {
                operationResult = SyncInstanceViews(views.Select(x => x.Id).ToList(),
                    coId, operationResult);
            }

            return operationResult;
        }

        private ResourceOperationResult SyncInstanceViews(
            IList<int> viewIds,
            int coId,
            ResourceOperationResult operationResult)
        {
            if (viewIds == null || viewIds.Count == 0)
            {
                return operationResult;
            }

            // Page size comes from GetRecordsLimit; the third argument is passed as null.
            var opResult = _instanceViewController.SyncInstanceViewsFromServerByOffsetSync(
                coId, viewIds, null, GetRecordsLimit());

            // On success the incoming result is returned, so an earlier failure is preserved.
            if (IsOperationComplete(opResult))
            {
                return operationResult;
            }

            // Ids are joined for the log, e.g. views 3 and 7 give "3,7".
            var viewIdsRaw = string.Join(",", viewIds.ToArray());
            Logger.Error("Sync instanceViews with coId '" + coId + "', viewIds '" +
                          viewIdsRaw + "' " + "returns error: " + opResult.ErrorMessage);

            // The new failure replaces the incoming result.
            return opResult;
        }
    }
}
