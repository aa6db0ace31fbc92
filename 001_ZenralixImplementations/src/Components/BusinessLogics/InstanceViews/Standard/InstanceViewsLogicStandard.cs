/*
 * Keeps locally stored instance views in step with newly created instances. For each client view
 * of a custom object whose condition and visibility scripts pass, it tests the view's filter
 * against every new instance and adds the matching ones, tagged with a group name and time, to
 * that view's stored list. A priority view, when one is given, is updated first and skips the
 * script checks. Deleted instances are looked up once per pass and removed from every view that
 * gets updated. When a parent object and instance are given, the matching related instance views
 * are updated the same way, and views lacking a layout or a local instance view are re-synced from
 * the server on a background task.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Services.FilterCalculation;

#endregion

namespace Zenralix.Implementations.Components.BusinessLogics.InstanceViews.Standard
{
    public class InstanceViewsLogicStandard : IInstanceViewsLogic
    {
        /// <summary>
        /// Fallback group label, used when no group can be derived, including when the layout is
        /// not grouped and the instance view has no groups.
        /// </summary>
        private const string NoGroup = "No group";
        /// <summary>
        /// Invariant-culture mask for group names of date-only fields; fields with time use the
        /// minute-precision mask below.
        /// </summary>
        private const string ShortDateMask = "yyyy-MM-dd";
        private const string FullDateMaskForVisualValue = "yyyy-MM-dd HH:mm";

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<InstanceViewsLogicStandard>();
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomFieldController _fieldController;
        private readonly ICustomViewController _viewController;
        private readonly ICustomLayoutController _layoutController;
        private readonly ICustomFilterController _filterController;
        private readonly ICustomInstanceViewController _instanceViewController;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        private readonly IRemoteSettingsController _remoteSettings;
        private readonly IFilterCalculationService _filterCalculationService;

        public InstanceViewsLogicStandard(ICustomInstanceController instanceController,
            ICustomFieldController fieldController,
            ICustomViewController viewController,
            ICustomLayoutController layoutController,
            ICustomFilterController filterController,
            ICustomInstanceViewController instanceViewController,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IRemoteSettingsController remoteSettings,
            IFilterCalculationService filterCalculationService)
        {
            _instanceController = instanceController;
            _fieldController = fieldController;
            _viewController = viewController;
            _layoutController = layoutController;
            _instanceViewController = instanceViewController;
            _filterController = filterController;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _remoteSettings = remoteSettings;
            _filterCalculationService = filterCalculationService;
        }

        /// <summary>
        /// Filter just created instances and put these instances to these instance views,
        /// which contains in instances its ciIds by suit view filters.
        /// Also can do 2 additional things - remove deleted instances from instance views
        /// and put instance ciId to instance view by priorityViewId
        /// priorityViewId - is the id of view, which changes lead to add related instance
        /// to instance views
        /// </summary>
        /// <param name="coId">current custom object id</param>
        /// <param name="instances">just created instances</param>
        /// <param name="priorityViewId">need to add created instances to this view id unconditionally</param>
        /// <param name="parentCoId">custom object id of parent if provided instances must be placed to related views</param>
        /// <param name="parentCiId">custom instance id of parent object if provided instances must be placed to related views</param>
        /// <param name="parentFieldId">custom field id of parent object if provided instances must be placed to related views</param>
        public void FilterInstancesAndUpdateInstanceViews(int coId, IList<CustomInstance> instances, int priorityViewId,
            int parentCoId, int parentCiId, int parentFieldId)
        {
            // The priority view is handled apart from the visible-view scan, so it is updated even
            // when it is not a client view or its scripts would evaluate false; this call also
            // sits outside the logging try block.
            if (priorityViewId > 0)
            {
                var priorityView = GetCustomView(coId, priorityViewId);
                
                if (priorityView != null)
                {
                    FilterInstancesAndUpdateInstanceViews(coId, instances, new[] {priorityView}, parentCoId, parentCiId, parentFieldId);
                }
            }

            var allViews = _viewController.GetEntriesBy(coId);
            
            var visibleClientViews = FilterVisibleClientViews(allViews, coId);
            
            if (priorityViewId > 0)
            {
                // Drops the priority view from the scan so it is not updated twice; when it is not
                // in the list, FirstOrDefault yields null and nothing is removed.
                visibleClientViews.Remove(visibleClientViews.FirstOrDefault(x => x.Id == priorityViewId));
            }

            if (visibleClientViews.Count == 0) return;
            
            Logger.Debug($"Visible client views count > 0 for coId = {coId}");

            try
            {
                // The nested call also queues its own background sync, so with a priority view two
                // sync tasks are started in one call.
                FilterInstancesAndUpdateInstanceViews(coId, instances, visibleClientViews, parentCoId, parentCiId, parentFieldId);
            }
            catch (Exception ex)
            {
                // Failures are logged with message and stack trace and then rethrown, so callers
                // still see them.
                Logger.Error("Bug #71554::" + ex.Message + " " + ex.StackTrace, ex);
                throw;
            }
        }

        /// <summary>
        /// Get view entry by coId and view id
        /// If missing sync views of the custom object and try again
        /// </summary>
        /// <param name="coId">custom object id</param>
        /// <param name="priorityViewId">view id</param>
        /// <returns></returns>
        private CustomView GetCustomView(int coId, int priorityViewId)
        {
            var priorityView = _viewController.GetEntryBy(coId, priorityViewId);
       
            if (priorityView != null) return priorityView;

            // Syncs and retries once; the result can still be null, in which case the caller skips
            // the priority view.
            _viewController.SyncForCoBySync(coId);

            return _viewController.GetEntryBy(coId, priorityViewId);
        }

        /// <summary>
        /// Filter views by ConditionScript, ScriptVisibility and ViewType == Client
        /// </summary>
        /// <param name="views">list of custom views</param>
        /// <param name="coId">custom object id</param>
        /// <returns></returns>
        private IList<CustomView> FilterVisibleClientViews(IList<CustomView> views, int coId)
        {
            // One script environment, scoped to this custom object, is reused for every view's
            // scripts.
            var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId));
            // Keeps only Client views whose ConditionScript and ScriptVisibilityRule both evaluate
            // true; the && order means no script runs for non-client views, and a null list gives
            // an empty result.
            var visibleClientViews = (views ??
                                      new List<CustomView>())
                .Where(view => view.ViewType == CustomViewType.Client &&
                               js.CalculateFunction(view.ConditionScript, false) &&
                               js.CalculateFunction(view.ScriptVisibilityRule, false))
                .ToList();
            // The query is materialised by ToList before Dispose, since the lazy Where would
            // otherwise run its scripts against a disposed environment.
            js.Dispose();
            return visibleClientViews;
        }

        /// <summary>
        /// taking suitable instances and store it inside
        /// appropriated instance view
        /// </summary>
        /// <param name="coId">custom object id</param>
        /// <param name="instances">just created instances</param>
        /// <param name="visibleClientViews">list of visible client views for chek with custom instances</param>
        /// <param name="parentCoId">custom object id of parent if provided instances must be placed to related views</param>
        /// <param name="parentCiId">custom instance id of parent custom object if provided instances must be placed to related views</param>
        /// <param name="parentFieldId">custom field id of related parent custom object if provided instances must be placed to related views</param>
        private void FilterInstancesAndUpdateInstanceViews(int coId, IList<CustomInstance> instances,
            IList<CustomView> visibleClientViews, int parentCoId = 0, int parentCiId = 0, int parentFieldId = 0)
        {
            // Ids currently held in this object's instance views, with non-positive ids dropped;
            // they are used only to ask which of them have been deleted.
            var existingCiIdsFromViews = _instanceViewController.GetInstancesFromViews(coId)
                .Where(x => x > 0).ToList();

            IList<int> deletedInstances = new List<int>();
            
            // Deleted ids are looked up only when the CoEngine setting is below 2; otherwise the
            // list stays empty and no view has instances removed in this pass.
            var coEngine = _remoteSettings.GetRemoteSettings().CoEngine;
            
            if (coEngine < 2)
            {
                Logger.Debug($"coEngine = '{coEngine}'");
                
                deletedInstances = _instanceController
                    .GetDeletedInstances(coId, existingCiIdsFromViews);
            }

            var needSyncInstanceViews = new List<int>();
            
            // The same deleted-id list is applied to every view and every related view in the
            // loop.
            foreach (var view in visibleClientViews)
            {
                // A false result queues the view for a server sync; that happens when the view has
                // no layout or no local instance view.
                if (!FilterInstancesAndUpdateInstanceView(coId, view, instances, deletedInstances))
                {
                    needSyncInstanceViews.Add(view.Id);
                }

                // Related views are touched only when both parent object and parent instance ids
                // are nonzero; parentFieldId then picks one specific related view, or else every
                // related instance view that exists.
                if (parentCoId == 0 || parentCiId == 0) continue;
                
                if (parentFieldId > 0)
                {
                    FilterInstancesAndUpdateRelatedInstanceView(coId, view, parentCoId, parentCiId, parentFieldId,
                        instances, deletedInstances);
                }
                else
                {
                    foreach (var relatedInstance in _instanceViewController
                                 .GetRelatedInstanceViews(view.Id, coId, parentCiId, parentCoId))
                    {
                        // Each existing related instance view supplies its own parent field id
                        // from its metadata, or -1 when Meta is null.
                        FilterInstancesAndUpdateRelatedInstanceView(coId, view, parentCoId, parentCiId,
                            relatedInstance.Meta?.ParentFieldId ?? -1, instances, deletedInstances);
                    }
                }
            }

            // The sync starts on a background task that is not awaited, so this method returns
            // before it finishes; it is started even when no view needs syncing, with the page
            // size taken from GetRecordsLimit.
            Task.Factory.StartNew(() =>
                _instanceViewController.SyncInstanceViewsFromServerByOffset(coId, needSyncInstanceViews, null, GetRecordsLimit()));

        }

        /// <summary>
        /// For each suitable instance add it to instanceView, containing filtered ciIds
        /// </summary>
        /// <param name="coId">custom object id</param>
        /// <param name="view">suitable view</param>
        /// <param name="instances">filtered instances</param>
        /// <param name="deletedInstances">ids of deleted instances</param>
        private bool FilterInstancesAndUpdateInstanceView(int coId, CustomView view, IList<CustomInstance> instances, IList<int> deletedInstances)
        {
            // Without a layout there is no grouping setup; returning false queues the view for a
            // server sync.
            if (view.Layout == null)
            {
                Logger.Debug($"View '{view.Alias}', id: '{view.Id}' without layout, ignore it");
                return false;
            }
            
            Logger.Debug($"Update view '{view.Alias}', id: '{view.Id}'");

            var instanceView = _instanceViewController.GetInstanceView(coId, view.Id);
            
            if (instanceView == null)
            {
                Logger.Debug($"Instance view with id: '{view.Id}' is missed locally, need get from server");
                return false;
            }

            // A view without a filter passes id 0, which yields an empty condition string.
            var filter = GetFilter(coId, view.Filter?.Id ?? 0);

            // Each new instance's ciId is tested against the view filter; a throwing evaluation
            // counts as not suitable.
            var suitableCiIds = instances.Select(x => x.CiId).Where(ciId => IsSuitSafe(coId, filter, ciId)).ToList();

            // Exits early only when there is nothing to add and nothing to remove; returning true
            // keeps the view out of the sync list.
            if (suitableCiIds.Count == 0 && deletedInstances.Count == 0) return true;
            
            var layout = _layoutController.GetEntryBy(coId, view.Layout.Id);

            var groupedInstances = new List<Tuple<string, int, long>>();

            // The group-by field is resolved once per view and only for grouped layouts; a missing
            // layout is treated as ungrouped.
            var field = layout?.IsGrouped ?? false
                ? _fieldController.GetModel().GetCustomFieldBy(coId, layout.GroupBy)
                : null;

            foreach (var ciId in suitableCiIds)
            {
                // Picks the first instance with this ciId, so duplicate ciIds in the input give
                // duplicate tuples built from that first match.
                var instance = instances.FirstOrDefault(x => x.CiId == ciId);
                
                // For ungrouped layouts every instance goes into the instance view's first
                // existing group, or into NoGroup when it has none.
                var mainGroupName = instanceView.ListGroups?.FirstOrDefault()?.Name ?? NoGroup;

                if (layout?.IsGrouped ?? false)
                {
                    var dynamicParam = instance?.DynamicParams?.FirstOrDefault(x => x.Id == layout.GroupBy);
                    mainGroupName = GetGroupName(field, dynamicParam);
                }
                

                // Each tuple holds group name, ciId and instance time, with time 0 when no
                // instance is found.
                groupedInstances.Add(Tuple.Create(mainGroupName, ciId, instance?.Time ?? 0));
            }

            // Additions are applied first, then the deleted ids are removed from the same instance
            // view.
            _instanceViewController.AddInstances(coId, view.Id, groupedInstances);

            _instanceViewController.RemoveInstances(coId, view.Id, deletedInstances);

            return true;
        }

        /// <summary>
        /// Get filter condition script
        /// </summary>
        /// <param name="coId">custom object id</param>
        /// <param name="id">custom filter id</param>
        /// <returns>filter condition or empty string</returns>
        private string GetFilter(int coId, int id)
        {
            // A non-positive id returns an empty condition without a lookup; a missing filter or
            // null condition also gives an empty string.
            if (id <= 0)
            {
                return string.Empty;
            }

            var filter = _filterController.GetEntryBy(coId, id);

            return filter?.Condition ?? string.Empty;
        }

        /// <summary>
        /// Wraps IsSuit so any exception is logged and treated as not suitable, letting one failing
        /// evaluation skip a single instance instead of aborting the update of the remaining views.
        /// </summary>
        private bool IsSuitSafe(int coId, string filter, int ciId)
        {
            try
            {
                return _filterCalculationService.IsSuit(filter, coId, ciId);
            }
            catch (Exception e)
            {
                Logger.Error($"IsSuitSafe for '{filter}' throws {e.Message} {e.StackTrace}", e);
                return false;
            }
        }

        /// <summary>
        /// Turns the group-by field value into a group label: a missing value gives NoGroup and a
        /// missing field is treated as String, so the raw value is used. For Boolean, "True" lowers
        /// to "true" and gives "Yes", while any other non-empty value such as "1" gives "No"; field
        /// types not listed throw ArgumentOutOfRangeException.
        /// </summary>
        private string GetGroupName(ICustomField field, CustomDynamicParam dynParam)
        {
            if (dynParam == null) return NoGroup;

            var fieldType = field?.FieldType ?? CustomFieldType.String;
            switch (fieldType)
            {
                case CustomFieldType.String:
                case CustomFieldType.Number:
                case CustomFieldType.Language:
                case CustomFieldType.Icon:
                case CustomFieldType.Email:
                case CustomFieldType.Password:
                    return dynParam.Value ?? NoGroup;
                case CustomFieldType.Boolean:
                    if (string.IsNullOrEmpty(dynParam.Value)) return NoGroup;
                    return dynParam.Value.ToLower().Equals("true") ? "Yes" : "No";
                case CustomFieldType.Datetime:
                    if (string.IsNullOrEmpty(dynParam.Value)) return NoGroup;
                    try
                    {
                        // A value that cannot be parsed is logged and grouped under NoGroup;
                        // date-only fields use ShortDateMask, others are cut to minute precision.
                        var dt = dynParam.Value.ToDateTime();
                        return (field as ICustomFieldDateTime)?.OnlyDate == true
                            ? dt.ToString(ShortDateMask, CultureInfo.InvariantCulture)
                            : dt.ToString(FullDateMaskForVisualValue, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"DateTime type throw {e.Message} {e.StackTrace} for '{dynParam.Value}'", e);
                        return NoGroup;
                    }
                case CustomFieldType.Array:
                    // The stored value is an option id; the label is the matching option's Name,
                    // or NoGroup when the field is not an array field or no option matches.
                    return (field as ICustomFieldArray)?.Options?.FirstOrDefault(x => x.Id == dynParam.Value)?.Name ??
                           NoGroup;
                case CustomFieldType.CustomObject:
                    return dynParam.DefaultValue?.Text ?? NoGroup;
                case CustomFieldType.CustomInstance:
                    return dynParam.DefaultValue?.Name ?? NoGroup;
                case CustomFieldType.CustomMultitype:
                    // Multitype labels join all names with ", ", so names A and B give the group
                    // "A, B".
                    return dynParam.DefaultValues?.Count > 0
                        ? string.Join(", ", dynParam.DefaultValues.Select(x => x.Name).ToArray())
                        : NoGroup;
                default:
                    throw new ArgumentOutOfRangeException(nameof(field), field, null);
            }
        }

        private int GetRecordsLimit()
        {
            // Falls back to a page size of 15 when no remote settings are returned.
            return _remoteSettings.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
        }

        /// <summary>
        /// Same steps as the plain view update, but for the related instance view keyed by view,
        /// object, parent instance, parent object and parent field. A missing layout or related
        /// view is skipped silently with no sync queued, and there is no early return when nothing
        /// needs adding or removing.
        /// </summary>
        private void FilterInstancesAndUpdateRelatedInstanceView(int coId, CustomView view, int parentCoId, int parentCiId, int parentFieldId,
            IList<CustomInstance> instances, IList<int> deletedInstances)
        {
            if (view.Layout == null) return;

            var instanceView = _instanceViewController.GetRelatedInstanceView(view.Id, coId, parentCiId, parentCoId, parentFieldId);

            if (instanceView == null) return;

            var filter = GetFilter(coId, view.Filter?.Id ?? 0);

            var suitableCiIds = instances.Select(x => x.CiId).Where(ciId => IsSuitSafe(coId, filter, ciId)).ToList();
            
            var layout = _layoutController.GetEntryBy(coId, view.Layout.Id);

            var groupedInstances = new List<Tuple<string, int, long>>();

            var field = layout?.IsGrouped ?? false
                ? _fieldController.GetModel().GetCustomFieldBy(coId, layout.GroupBy)
                : null;

            foreach (var ciId in suitableCiIds)
            {
                var instance = instances.FirstOrDefault(x => x.CiId == ciId);

                var mainGroupName = instanceView.ListGroups?.FirstOrDefault()?.Name ?? NoGroup;

                if (layout?.IsGrouped ?? false)
                {
                    var dynamicParam = instance?.DynamicParams?.FirstOrDefault(x => x.Id == layout.GroupBy);
                    mainGroupName = GetGroupName(field, dynamicParam);
                }

                groupedInstances.Add(Tuple.Create(mainGroupName, ciId, instance?.Time ?? 0));
            }
            
            // Additions go first, then deleted ids are removed, both with the same related-view
            // key.
            _instanceViewController.AddInstancesToRelated(view.Id, coId, parentCiId, parentCoId, parentFieldId, groupedInstances);

            _instanceViewController.RemoveInstancesFromRelated(view.Id, coId, parentCiId, parentCoId, parentFieldId,
                deletedInstances);
        }
    }
}
