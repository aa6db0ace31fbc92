/*
 * Lists candidate records for a reference field: it tries server autocomplete first and falls back
 * to filtering locally stored instances when offline or when the server returns nothing.
 * RequestReferenceItems stores the request in _requestParamsHolder and either builds the view at
 * once or debounces typed queries through the quick-search timer. The base class then calls
 * GetInstancesIds for the first page and SyncNextCustomViewInstancesSync for later pages, and both
 * share the cached id list _referenceInstances. Server ids are filtered against rows already
 * shown, and any that are missing locally are queued for sync. The local path applies
 * dependent-field equality conditions, the field's simplified qualifier and the text query against
 * visible layout fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Zenralix.Implementations.Presenters.CustomViews.Standard.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard
{
    public class CustomReferenceViewPresenterStandard : CustomViewPresenterStandard, ICustomReferenceViewPresenter
    {
        /// <summary>
        /// Shared by every instance; the catch blocks below log failures here instead of rethrowing
        /// them.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomReferenceViewPresenterStandard>();

        /// <summary>
        /// Ids from the most recent server autocomplete page. Its count is the step by which the
        /// paging offset grows, and a non-empty list makes GetInstancesIds reuse it instead of
        /// asking the server again.
        /// </summary>
        private IList<int> _referenceInstances;

        public CustomReferenceViewPresenterStandard(ICustomViewActionsPresenter customViewActionsPresenter,
            ICustomViewController customViewController, ICustomObjectController customObjectController,
            ICustomLayoutController customLayoutController, ICustomInstanceViewController customInstanceViewController,
            ICustomInstanceController customInstanceController, IPresaveInstanceResource presaveInstanceResource,
            IL10NProvider l10NProvider, ICustomInstanceNotificationController notificationController,
            ICustomActionController actionController, ICustomPermissionController customPermissionController,
            ICustomAppearanceController appearanceController, ICustomFilterController filterController,
            IPeriodicSyncWorker periodicSyncWorker, IFilterCalculationService filterCalculationService,
            IServerTimeProviderReadOnly serverTimeProvider, IInternetConnectionChecker internetConnectionChecker,
            IRemoteSettingsController remoteSettingsController, ISearchBehaviourSettings searchBehaviourSettings,
            ICustomViewEnterValueOperation enterValueOperation, ICustomViewSendOperation sendOperation,
            IJsEnvironmentBuilder jsEnvironmentBuilder, IJsUiActionsPresenter jsUiActionsPresenter, 
            IJsBgActionsPresenter jsBgActionsPresenter, ISubmittedCustomInstancesManager submittedManager, 
            ICustomInstanceConditionFactory instanceConditionFactory, IPrepareJsHelper prepareJsHelper,
            ICacheLogic cacheLogic
        ) : base(customViewActionsPresenter, customViewController, customObjectController, customLayoutController,
            customInstanceViewController, customInstanceController, presaveInstanceResource, l10NProvider,
            customPermissionController, appearanceController, notificationController, actionController,
            filterController, periodicSyncWorker, filterCalculationService, serverTimeProvider, internetConnectionChecker,
            remoteSettingsController, searchBehaviourSettings, enterValueOperation, sendOperation,
            jsEnvironmentBuilder, jsUiActionsPresenter, jsBgActionsPresenter, submittedManager, instanceConditionFactory, 
            prepareJsHelper, cacheLogic
        )
        {
            // Starts empty, so the first GetInstancesIds call goes to the server or local path
            // rather than the cache.
            _referenceInstances = new List<int>();
        }

        /// <summary>
        /// Starts a new reference lookup. Cached ids are dropped first so GetInstancesIds cannot
        /// return results from a previous query. A null formItems becomes an empty list, which
        /// keeps the later casts over FormItems from failing on null.
        /// </summary>
        public void RequestReferenceItems(int coId, int ciId, int fieldId, int parentCoId, int parentCiId, string query, int offset, 
            IList<CustomObjectFormItem> formItems)
        {
            _referenceInstances.Clear();

            var currentField = GetFieldSafe(coId, fieldId);
            var refCoId = currentField is ICustomFieldReference reference ? reference.ReferenceCoId : -1;
            var refViewId = currentField is ICustomFieldReference reference2 ? reference2.ReferenceViewId : -1;

            _requestParamsHolder = new RequestParamsHolder(coId, ciId, parentCoId, parentCiId, fieldId, -1, refCoId, refViewId,
                false, query, offset, null, false, formItems ?? new List<CustomObjectFormItem>(), null);

            // Only a fresh typed query (offset 0) is debounced; an empty query or a paging request
            // builds immediately.
            if (query.Length > 0 && offset == 0)
            {
                // Stopping and then restarting the timer means each keystroke pushes the search
                // back, so only the last query in a burst reaches OnQuickSearchTimerElapsed.
                _quickSearchTimer.Stop();

                // Queries shorter than the minimum length cancel any pending search and leave the
                // view as it is. For example, with _charsCount at 3, typing "ab" stops the spinner
                // and sends no request.
                if (query.Length < _charsCount)
                {
                    _query = null;
                    StopSearchSpinner.Invoke();

                    return;
                }

                _query = query;
                _quickSearchTimer.Start();
                StartSearchSpinner.Invoke();

                return;
            }

            StartSearchSpinner.Invoke();

            // The quick-search state is reset before building so a timer started by an earlier
            // typed query does not fire on top of this request.
            ResetQuickSearchSettings();
            RequestToBuildViewData();
        }

        /// <summary>
        /// Paging step. The offset advances by the size of the previous page: after a first page of
        /// 20 ids at offset 0, the next request uses offset 20. When offline the offset still
        /// moves, but the cached ids are not replaced.
        /// </summary>
        protected override void SyncNextCustomViewInstancesSync()
        {
            if (_requestParamsHolder == null)
            {
                return;
            }

            _requestParamsHolder.IncreaseOffsetBy(_referenceInstances.Count);

            if (IsOffline)
            {
                return;
            }

            _referenceInstances = RequestAutocomplete();
        }

        /// <summary>
        /// The flag in the returned tuple is true when the ids came from the server and false when
        /// they came from the local fallback.
        /// </summary>
        protected override Tuple<IList<int>, bool> GetInstancesIds(SortCondition sortCondition)
        {
            if (_referenceInstances.Count > 0)
            {
                return Tuple.Create(TakeCurrentRecords(), true);
            }

            if (IsOffline)
            {
                return GetInstancesIdsLocally(sortCondition);
            }

            _referenceInstances = RequestAutocomplete();

            // An empty server answer, including one caused by a swallowed request exception, falls
            // through to the local search, so the user still sees stored records.
            if (_referenceInstances.Count == 0)
            {
                return GetInstancesIdsLocally(sortCondition);
            }

            return Tuple.Create(TakeCurrentRecords(), true);
        }

        /// <summary>
        /// Left empty because RequestToBuildViewData sets the title from the reference field's
        /// localized name.
        /// </summary>
        protected override void BuildAndUpdateTitle()
        {
        }

        protected override void OnQuickSearchTimerElapsed(object sender, ElapsedEventArgs args)
        {
            RequestToBuildViewData();
        }

        /// <summary>
        /// Always false, so the presenter reports no update permission for reference rows.
        /// </summary>
        protected override bool HasPermissionForUpdate()
        {
            return false;
        }

        /// <summary>
        /// Offline search. It builds order conditions, adds equality conditions for dependent
        /// fields, simplifies the field's qualifier against the current form values, and then scans
        /// local instances.
        /// </summary>
        private Tuple<IList<int>, bool> GetInstancesIdsLocally(SortCondition sortCondition)
        {
            var customField = GetFieldSafe(_requestParamsHolder.CoId, _requestParamsHolder.FieldId);
            var reference = customField as ICustomFieldReference;
            var refCoId = reference?.ReferenceCoId ?? -1;
            var refViewId = reference?.ReferenceViewId ?? -1;
            var qualifier = reference?.Qualifier; 

            // Sorting applies only when a sort condition exists and its direction is not NONE;
            // otherwise the list starts empty.
            var sortField = sortCondition != null && sortCondition.Direction != LayoutSortOrder.NONE
                ? GetFieldSafe(_coId, sortCondition.Field.Id) : null;
            var orderConditions = sortField == null ? [] : new List<ICondition> {CreateOrderCondition(sortCondition, sortField)};
            
            if (IsFieldDepended(customField))
            {
                // For each field this reference depends on, the matching form item is looked up by
                // id. Items that are absent or have an empty Value are skipped, and each remaining
                // one adds an equality condition on its alias with the value converted to its
                // field type.
                orderConditions.AddRange([.. (reference?.DependentFrom ?? Array.Empty<int>())
                    .Select(id => _requestParamsHolder.FormItems?.FirstOrDefault(x => x.Id == id))
                    .Where(dependentFromField => !string.IsNullOrEmpty(dependentFromField?.Value))
                    .Select(dependentFromField => _instanceConditionFactory.CreateEqualCondition(
                        dependentFromField!.FieldAlias, 
                        CoTypeConverter.ConvertBy(dependentFromField.FieldValue, dependentFromField.FieldType,
                            dependentFromField.FieldSubType, dependentFromField.Multiselect)))]);
            }
            
            var simpleQualifier = SimplifyQualifier(qualifier);

            return Tuple.Create(GetAllSavedRecords(refCoId, refViewId, simpleQualifier, _requestParamsHolder.Query, orderConditions), false);
        }

        private ICondition CreateOrderCondition(SortCondition sortCondition, ICustomField sortField)
        {
            // Passes whether the direction is ascending and whether the field is numeric, so the
            // factory can order numbers by value rather than as text.
            return _instanceConditionFactory.CreateOrderCondition(sortField.Alias, sortCondition.Direction.Equals(LayoutSortOrder.Asc), 
                IsNumberType(sortField));
        }
        
        private string SimplifyQualifier(string qualifier)
        {
            // The qualifier is simplified against the current form values plus the object,
            // instance and parent ids, so the local check sees a form with its values already
            // filled in.
            var jsFieldsData = _requestParamsHolder.FormItems.Cast<IJsFieldData>().ToArray();

            return _filterCalculationService.Simplify(qualifier, _requestParamsHolder.CoId, _requestParamsHolder.CiId, 
                _requestParamsHolder.ParentCoId, _requestParamsHolder.ParentCiId, jsFieldsData);
        }

        /// <summary>
        /// Removes ids already present in any view section so a page never repeats a shown row,
        /// then keeps at most RecordsLimit ids.
        /// </summary>
        private IList<int> TakeCurrentRecords()
        {
            var referenceInstances = _referenceInstances
                .Where(x => !ViewSections.Any(y => y.Items.Select(z => z.InstanceId).Contains(x)))
                .Take(RecordsLimit)
                .ToList();

            var customField = GetFieldSafe(_requestParamsHolder.CoId, _requestParamsHolder.FieldId);
            var reference = customField as ICustomFieldReference;
            var refCoId = reference?.ReferenceCoId ?? -1;

            // Without a valid referenced object there is nothing to check locally, so the ids are
            // returned as they are.
            if (refCoId <= 0)
            {
                return referenceInstances;
            }

            var specifiedInstances = _instanceController.GetSpecifiedInstances(referenceInstances, refCoId);

            // If every id is already stored locally, no sync is needed. Otherwise, for example
            // with 20 ids and 15 found locally, the 5 missing ids are passed to
            // SyncInstancesForSync. The full list is returned either way, so missing rows are
            // expected to arrive through that sync.
            if (specifiedInstances.Count >= referenceInstances.Count)
            {
                return referenceInstances;
            }

            var specifiedIds = specifiedInstances.Select(y => y.Id).ToList();
            var missingIds = referenceInstances.Where(x => !specifiedIds.Contains(x)).ToList();
            
            _instanceController.SyncInstancesForSync(missingIds, refCoId, RecordsLimit);

            return referenceInstances;
        }

        private bool IsFieldDepended(ICustomField field)
        {
            return field is ICustomFieldReference reference && reference.DependentFrom.Count > 0;
        }
        
        /// <summary>
        /// Scans local instances and collects those that pass the qualifier and that have at least
        /// one visible field matching the query. Each id is added at most once because of the break
        /// after a match.
        /// </summary>
        private IList<int> GetAllSavedRecords(int coId, int viewId, string qualifier, string query, IList<ICondition> conditions)
        {
            // This call also assigns _coId to the referenced object, so the GetLocalInstancesBy
            // and GetInstanceBy calls below read from the referenced object; it must therefore run
            // first.
            var visibleLayoutFields = GetVisibleLayoutFields(coId, viewId);
            var fields = _fieldsCache.GetFieldsBy(coId);
            var customFields = fields.Where(x => visibleLayoutFields.Contains(x.Id)).ToList();
            
            var instanceIds = _instanceController.GetModel().GetLocalInstancesBy(_coId, conditions);
            // When the qualifier does not depend on fields, it is evaluated only once here and
            // that result is applied to every instance.
            var isDependQualifierOfFields = IsDependQualifierOfFields(qualifier, fields, out var isSuitWithoutFields);
            var resultIds = new List<int>();
            
            foreach (var instanceId in instanceIds)
            {
                var customInstance = _instanceController.GetInstanceBy(_coId, instanceId);
        
                if (customInstance == null)
                {
                    continue;
                }
        
                if ((isDependQualifierOfFields && !IsSuit(qualifier, customInstance, fields)) || 
                    (!isDependQualifierOfFields && !isSuitWithoutFields))
                {
                    continue;
                }
                    
                foreach (var dynParam in customInstance.DynamicParams)
                {
                    // An empty visible-field list disables this filter, so every dynamic param is
                    // searched.
                    if (visibleLayoutFields.Count != 0
                        && visibleLayoutFields.All(x => x != dynParam.Id))
                    {
                        continue;
                    }

                    var field = customFields.FirstOrDefault(x => x.Id == dynParam.Id);

                    if (!IsSuitableRequest(query, dynParam, field))
                    {
                        continue;
                    }
        
                    resultIds.Add(customInstance.Id);

                    break;
                }
            }
            
            // This checks the count before filtering, so the message appears only when no local
            // instance matches the conditions at all, not when the qualifier or query removes
            // every row.
            if (instanceIds.Count == 0)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("no_locally_stored_data",
                    "There is no locally stored data. Please switch to online mode"));
            }

            return resultIds;

        }

        /// <summary>
        /// Reports whether the qualifier has to be evaluated per instance. Only when it does not is
        /// the instance-free result computed, through the out parameter.
        /// </summary>
        private bool IsDependQualifierOfFields(string? qualifier, IList<ICustomField> customFields, out bool isSuitWithoutFields)
        {
            var isDependQualifierOfFields = IsDependQualifierOfFields(qualifier, customFields);
            isSuitWithoutFields = !isDependQualifierOfFields && IsSuit(qualifier);

            return isDependQualifierOfFields;
        }

        /// <summary>
        /// A non-empty qualifier sets the flag before the loop, and the loop stops on its first
        /// pass; the alias checks run only while the flag is still false.
        /// </summary>
        private static bool IsDependQualifierOfFields(string? qualifier, IList<ICustomField> customFields)
        {
            var isDependQualifierOfFields = !string.IsNullOrEmpty(qualifier);

            foreach (var customField in customFields)
            {
                if (isDependQualifierOfFields)
                {
                    break;
                }

                isDependQualifierOfFields |= qualifier?.Contains(customField.Alias) ?? false;
            }

            return isDependQualifierOfFields;
        }

        /// <summary>
        /// An empty qualifier accepts everything. An evaluation exception is logged and counts as
        /// not suitable, which excludes every row.
        /// </summary>
        private bool IsSuit(string qualifier)
        {
            try
            {
                return string.IsNullOrEmpty(qualifier) || _filterCalculationService.IsSuit(qualifier);
            }
            catch (Exception e)
            {
                Logger.Error($"IsSuit for '{qualifier}' throws {e.Message} {e.StackTrace}", e);
            }

            return false;
        }
    
        /// <summary>
        /// Same rule as the overload above, but the qualifier is evaluated against one instance and
        /// its fields, so a failure excludes only that instance.
        /// </summary>
        private bool IsSuit(string qualifier, CustomInstance instance, IList<ICustomField> fields)
        {
            try
            {
                return string.IsNullOrEmpty(qualifier) || _filterCalculationService.IsSuit(qualifier, instance, fields);
            }
            catch (Exception e)
            {
                Logger.Error($"IsSuit for '{qualifier}' throws {e.Message} {e.StackTrace}", e);
            }

            return false;
        }

        /// <summary>
        /// An empty query matches any param. Otherwise the query is tried against the raw value,
        /// then the default value's name, text and id.
        /// </summary>
        private bool IsSuitableRequest(string query, CustomDynamicParam dynParam, ICustomField field)
        {
            if (string.IsNullOrEmpty(query))
            {
                return true;
            }
            
            if (dynParam.Value.ContainsSafe(query))
            {
                return true;
            }

            if (dynParam.DefaultValue != null && (dynParam.DefaultValue.Name.ContainsSafe(query) 
                                                  || dynParam.DefaultValue.Text.ContainsSafe(query)
                                                  || dynParam.DefaultValue.Id.ToString().ContainsSafe(query)))
            {
                return true;
            }

            // Checkbox values are stored as boolean text and matched through their displayed
            // label, so a query of "Ye" matches a value of "True" through "Yes".
            if (!string.IsNullOrEmpty(dynParam.Value) && field != null && field.FieldType == CustomFieldType.CHECKBOX)
            {
                return (Convert.ToBoolean(dynParam.Value) ? "Yes" : "No").ContainsSafe(query);
            }

            return false;
        }

        /// <summary>
        /// Switches _coId and _viewId to the referenced object and view, and then collects the
        /// field ids of the layout's FIELD cells. On an exception it logs the error and returns
        /// whatever ids were collected before the failure.
        /// </summary>
        private IList<int> GetVisibleLayoutFields(int coId, int viewId)
        {
            _coId = coId;
            _viewId = viewId;
            var visibleCellIds = new List<int>();

            try
            {
                var view = GetView();
                // A view without a layout asks for layout id -1.
                var layout = GetLayout(view.Layout?.Id ?? -1);
                
                foreach (var layoutCell in layout.ListCell)
                {
                    if (layoutCell.Type == LayoutCellVisibilityType.FIELD && layoutCell.Field != null)
                    {
                        visibleCellIds.Add(layoutCell.Field.Id);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }

            return visibleCellIds;
        }

        /// <summary>
        /// Requests one page of autocomplete ids using the stored query, the current offset and
        /// RecordsLimit, with the form items as parameters. Any exception is logged and turns into
        /// an empty list, which GetInstancesIds treats as a reason to search locally.
        /// </summary>
        private IList<int> RequestAutocomplete()
        {
            IList<CustomReferenceInstance> instances = new List<CustomReferenceInstance>();
            var autocompleteParams = _requestParamsHolder.FormItems.Cast<IAutocompleteDynamicParam>().ToList();

            try
            {
                instances = _instanceController.GetAutocompleteInstancesSync(_requestParamsHolder.CoId, _requestParamsHolder.CiId, 
                    autocompleteParams, _requestParamsHolder.FieldId, _requestParamsHolder.RefCoId, _requestParamsHolder.RefViewId, 
                    _requestParamsHolder.Query, _requestParamsHolder.Offset, RecordsLimit);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                instances = new List<CustomReferenceInstance>();
            }

            return instances.Select(instance => instance.Id).ToList();
        }

        /// <summary>
        /// Called directly for immediate requests and from the quick-search timer. It does nothing
        /// until RequestReferenceItems has stored a request.
        /// </summary>
        private void RequestToBuildViewData()
        {
            if (_requestParamsHolder == null)
            {
                return;
            }
            
            var currentField = GetFieldSafe(_requestParamsHolder.CoId, _requestParamsHolder.FieldId);

            // The title uses the localized name of the field, falling back to its stored name; if
            // that still yields null, the localized "Unknown" string is used.
            var referenceName = _l10NProvider.GetStringFor(_requestParamsHolder.CoId, $"fields.{currentField?.Id}.name", 
                currentField?.Name) ?? _l10NProvider.GetStringFor("unknown", "Unknown");

            UpdateTitle?.Invoke(referenceName, string.Empty, false);

            var refCoId = currentField is ICustomFieldReference reference ? reference.ReferenceCoId : -1;
            var refViewId = currentField is ICustomFieldReference reference2 ? reference2.ReferenceViewId : -1;

            RequestToBuildViewDataWithModes(refCoId, refViewId, string.Empty, null, false, true);
        }
    }
}
