/*
 * Builds the action buttons shown on a record form and runs them when tapped.
 * SetCustomObjectFormData, which PreFetchData can feed ahead of time, loads, orders and
 * permission-filters the actions for a coId. PrepareCustomObjectFormActionsData then merges the
 * built-in sysdef_ buttons with visible System actions and publishes them by event, while
 * ConstructFieldActions returns FieldAction items for one field. A tap on a custom item runs on a
 * new task through permission check, client script and server execution, then shows messages,
 * raises new-instance events and redirects through delegates the view supplies. Visibility and
 * permission rules are computed in _js.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Globals.Converters;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Exceptions;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;

namespace Zenralix.Implementations.Presenters.CustomObjectFormActions.Standard
{
    /// <summary>
    /// Holds state between calls. _customActions and _permissions are set by
    /// SetCustomObjectFormData and read by every later build, permission check and click.
    /// _customActionPresenterItems is rebuilt in place on each prepare.
    /// </summary>
    public class CustomObjectFormActionsPresenter :
        ICustomObjectFormActionsPresenterExtended
    {
        #region Constants
        /// <summary>
        /// Condition string stored on the four built-in items. Their visibility is not computed
        /// from it here; they are added on permission checks alone.
        /// </summary>
        private const string ConditionForCustomAction = "true";
        /// <summary>
        /// Fixed negative ids for the four built-in items. MoveActionToTheEndOfList finds items by
        /// these ids, so each must stay distinct from the others.
        /// </summary>
        private const int IdForCustomCreateAction = -1256;
        private const int IdForCustomUpdateAction = -2356;
        private const int IdForCustomDeleteAction = -3567;
        private const int IdForCustomAttachmentsAction = -5678;
        #endregion

        #region Dependencies
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly ICustomActionController _customActionController;
        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomViewController _customViewController;
        private readonly ICustomPermissionController _customPermissionController;
        private readonly ICustomUiRuleController _customUiRuleController;
        private readonly IL10NProvider _l10NProvider;
        private readonly IJsBgActionsPresenter _jsBgActionsPresenter;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IAccessScriptChecker _accessScriptChecker;
        private readonly IActionExecutionLogicFactory _actionExecutionLogicFactory;
        #endregion

        /// <summary>
        /// Built in the constructor with the UI and background presenter callbacks, and replaceable
        /// through SetJsEnvironment. Every condition, permission rule and client script in this
        /// class is computed through it.
        /// </summary>
        private IJsEnvironment _js;
        /// <summary>
        /// Set by SetCustomObjectFormData. It can still be null when a click runs, so every read of
        /// it uses null-conditional access.
        /// </summary>
        private ICustomObjectFormPresenterData _formData;
        /// <summary>
        /// Cleared and refilled by PrepareCustomObjectFormActionsData. Subscribers receive a new
        /// list built from it, not this instance.
        /// </summary>
        private readonly IList<CustomActionPresenterItem> _customActionPresenterItems;
        /// <summary>
        /// Permission rules for the current coId. HasPermissionByName enumerates it, so
        /// SetCustomObjectFormData must run before any permission check.
        /// </summary>
        private IList<CustomPermission> _permissions;
        /// <summary>
        /// System and FieldAction entries that passed the alias permission filter, already sorted
        /// by Order in the direction CoEngine selects.
        /// </summary>
        private IList<CustomAction> _customActions;
        /// <summary>
        /// One-shot caches filled by PreFetchData and cleared by the next SetCustomObjectFormData,
        /// so a later form load queries the controllers again.
        /// </summary>
        private IList<CustomAction> _prefetchedCustomActions;
        private IList<CustomPermission> _prefetchedPermissions;

        /// <summary>
        /// Labels for the built-in items, resolved once in the constructor. As readonly fields they
        /// keep these values for the life of the presenter.
        /// </summary>
        private readonly string _nameForCustomCreateAction;
        private readonly string _nameForCustomUpdateAction;
        private readonly string _nameForCustomDeleteAction;
        private readonly string _nameForCustomAttachmentsAction;

        /// <summary>
        /// Any status other than NotReachable counts as online.
        /// </summary>
        private bool IsInternetConnectionAvailable => _internetConnectionChecker.RemoteHostStatus() != NetworkConnectionStatuses.NotReachable;

        #region ICustomObjectFormActionsPresenter  implementation

        #region Interface properties

        /// <summary>
        /// Delegates start as stubs rather than null. Calls made without ?., such as
        /// HideSpinner.Invoke and ReOpenForm.Invoke, therefore do not fail while the view has not
        /// assigned them.
        /// </summary>
        public Action<string> ShowSpinner { get; set; } = ActionStub.NullAction;

        public Action HideSpinner { get; set; } = ActionStub.NullAction;

        public Action<string> ShowLockMessage { get; set; } = ActionStub.NullAction;

        public Action<string, string> ShowMessage { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Arguments passed by RedirectBy, in order: target coId, target ciId, viewId, source coId,
        /// source ciId, instance, tab, field.
        /// </summary>
        public Action<int, int, int, int, int, CustomInstance, string, string> OpenForm { get; set; } = NullAction;

        /// <summary>
        /// Like OpenForm, but carries the parent coId, ciId and field id instead of the source
        /// record. It is used when a result points back at the record that ran the action.
        /// </summary>
        public Action<int, int, int, int, int, int, CustomInstance, string, string> ReOpenForm { get; set; } = NullAction;

        public Action<int, int, string> OpenView { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Receives coId, viewId, conditions, map layers, map mode, map record and form mode from
        /// OnActionResultViewReceived.
        /// </summary>
        public Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; } = NullAction;

        public Action GoBack { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Hooks through which the view saves, creates or deletes the record itself. The built-in
        /// buttons invoke them, and so does OnInterrupted when a submit action cannot complete its
        /// server step.
        /// </summary>
        public Action CustomActionUpdate { get; set; } = ActionStub.NullAction;

        public Action CustomActionCreate { get; set; } = ActionStub.NullAction;

        public Action<int, int> CustomActionDelete { get; set; } = ActionStub.NullAction;

        public Action<int, int> OpenAttachments { get; set; } = ActionStub.NullAction;

        public Action CloseForm { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Invoked in the finally block after every custom action click, unless
        /// ActionResultInterceptor is set.
        /// </summary>
        public Action RefreshForm { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// A false result is reported by ExecuteClientPartForCustomAction as unfilled mandatory
        /// fields, and the submit action stops there.
        /// </summary>
        public Func<bool> SysDefBeforeFunc { get; set; } = ActionStub.NullFunc;

        #endregion

        /// <summary>
        /// Wires the script environment to the UI and background presenter callbacks and resolves
        /// the built-in labels. No action or permission data is loaded until PreFetchData or
        /// SetCustomObjectFormData runs.
        /// </summary>
        public CustomObjectFormActionsPresenter(
            ICustomActionController customActionController,
            ICustomInstanceController customInstanceController,
            ICustomViewController customViewController,
            ICustomPermissionController customPermissionController,
            ICustomUiRuleController customUiRuleController,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IJsUiActionsPresenter jsUiActionsPresenter,
            IJsBgActionsPresenter jsBgActionsPresenter,
            IInternetConnectionChecker internetConnectionChecker,
            IL10NProvider l10NProvider,
            IRemoteSettingsController remoteSettingsController,
            IAccessScriptChecker accessScriptChecker,
            IActionExecutionLogicFactory actionExecutionLogicFactory)
        {
            _customActionController = customActionController;
            _customInstanceController = customInstanceController;
            _customViewController = customViewController;
            _customPermissionController = customPermissionController;
            _customUiRuleController = customUiRuleController;
            _l10NProvider = l10NProvider;
            _jsBgActionsPresenter = jsBgActionsPresenter;
            _remoteSettingsController = remoteSettingsController;
            _accessScriptChecker = accessScriptChecker;
            _actionExecutionLogicFactory = actionExecutionLogicFactory;
            _customActionPresenterItems = new List<CustomActionPresenterItem>();

            // The casts and explicit delegate constructions give these method groups a fixed
            // delegate type for their setters. SetUiType marks the environment as a form
            // environment.
            var configuration = jsEnvironmentBuilder.GetEmptyConfiguration()
                .SetAlert(jsUiActionsPresenter.AlertAction)
                .SetConfirm(jsUiActionsPresenter.ConfirmFunc)
                .SetPrompt((Func<string, object, object>)jsUiActionsPresenter.PromptFunc)
                .SetGetAccurateCoordinates(jsUiActionsPresenter.GetAccurateCoordinatesFunc)
                .SetAskActualCoordinates(jsUiActionsPresenter.AskActualCoordinatesFunc)
                .SetQrBarcodeScannerFunc(jsUiActionsPresenter.QrBarcodeScannerFunc)
                .SetSignatureFunc(jsUiActionsPresenter.SignatureFunc)
                .SetOpenListDialogFunc((Func<string, string, IList<KeyValuePair<string, object>>, object>)jsUiActionsPresenter.OpenListDialogFunc)
                .SetOpenPickRecordDialogFunc(jsUiActionsPresenter.OpenPickRecordDialogFunc)
                .SetOpenFormAndWaitResultFunc(jsUiActionsPresenter.OpenFormAndWaitResultFunc)
                .SetGetMapViewCoordinates(jsBgActionsPresenter.GetMapViewCoordinates)
                .SetGetMapMode(jsBgActionsPresenter.GetMapMode)
                .SetSetMapMode(jsBgActionsPresenter.SetMapMode)
                .SetCreateOnView(new Action<int, int, IList<KeyValuePair<string, object>>, string>(jsBgActionsPresenter.CreateOnView))
                .SetOpenRecord(new Action<int, int, int, IList<KeyValuePair<string, object>>>(jsBgActionsPresenter.OpenRecord))
                .SetCloseFormOnMap(jsBgActionsPresenter.CloseFormOnMap)
                .SetOnClientBack(jsBgActionsPresenter.GoBack)
                .SetUiType("form");
            _js = jsEnvironmentBuilder.Build(configuration);

            _internetConnectionChecker = internetConnectionChecker;
            _nameForCustomCreateAction = _l10NProvider.GetStringFor("create", "Create");
            _nameForCustomUpdateAction = _l10NProvider.GetStringFor("update", "Update");
            _nameForCustomDeleteAction = _l10NProvider.GetStringFor("delete", "Delete");
            _nameForCustomAttachmentsAction = _l10NProvider.GetStringFor("attachments", "Attachments");
        }

        /// <summary>
        /// Raised once at the end of each PrepareCustomObjectFormActionsData call, with a new list
        /// of the built items.
        /// </summary>
        public event EventHandler<CustomActionPresenterItemArgs> CompleteCustomObjectFormActionsDataEvent;

        /// <summary>
        /// Raised with true when the client part stops a custom action before its server step.
        /// Raised with false when an offline non-submit action is refused.
        /// </summary>
        public event EventHandler<BoolEventArgs> CustomObjectFormActionCompleteEvent;

        /// <summary>
        /// Raised only when a custom action leaves a new record with a non-null instance.
        /// RaiseOnCreateNewInstanceEvent drops a null instance.
        /// </summary>
        public event EventHandler<CustomItemsIdsArgs> CustomObjectFormActionInstanceCreatedEvent;

        /// <summary>
        /// Для перехвата результата действия на карточке вместо действий при его выполнении в векторах.
        /// </summary>
        public Action<CustomActionResult> ActionResultInterceptor { get; set; }

        /// <summary>
        /// Loads actions and permissions ahead of the form so SetCustomObjectFormData can skip
        /// those queries. ??= keeps an earlier prefetch, and a null result becomes an empty list,
        /// so a second call does not query again.
        /// </summary>
        public void PreFetchData(int objectId)
        {
            _prefetchedCustomActions ??= _customActionController.GetEntriesBy(objectId)
                                      ?? new List<CustomAction>();
            _prefetchedPermissions ??= _customPermissionController.GetEntriesBy(objectId)
                                    ?? new List<CustomPermission>();
        }

        /// <summary>
        /// Replaces the environment for every later condition, permission rule and action. Items
        /// that were already prepared are not rebuilt.
        /// </summary>
        public void SetJsEnvironment(IJsEnvironment js)
        {
            _js = js;
        }

        /// <summary>
        /// Must run before PrepareCustomObjectFormActionsData and ConstructFieldActions, which both
        /// read the _customActions and _permissions set here.
        /// </summary>
        public void SetCustomObjectFormData(ICustomObjectFormPresenterData formData)
        {
            _formData = formData;
            // Prefers prefetched actions, then the local store, then an empty list.
            var actions = _prefetchedCustomActions
                          ?? _customActionController.GetEntriesBy(formData.ObjectId)
                          ?? new List<CustomAction>();
            
            // Cleared right after use, so one prefetch serves only one form load.
            _prefetchedCustomActions = null;
            
            // An empty list, even a prefetched one, triggers one sync for the coId and one
            // re-read. If the list is still empty, the form simply has no custom actions.
            if (actions.Count == 0)
            {
                _customActionController.SyncForCoBySync(formData.ObjectId);
                actions = _customActionController.GetEntriesBy(formData.ObjectId)
                          ?? new List<CustomAction>();
            }

            // An empty prefetched permission list is not reused. It falls back to
            // GetPermissionsBy, which reads the store and syncs when needed.
            _permissions = _prefetchedPermissions != null && _prefetchedPermissions.Count > 0
                ? _prefetchedPermissions
                : GetPermissionsBy(formData.ObjectId);
            _prefetchedPermissions = null;

            // CoEngine below 2.0, including the 1.0 fallback when settings fail, sorts by Order
            // ascending; 2.0 and above sorts descending. For example, Orders 1, 5, 3 become 1, 3,
            // 5 on the older engine and 5, 3, 1 otherwise. Items are later appended in this order.
            actions = GetCoEngine() < 2.0f
                ? actions.OrderBy(x => x.Order).ToList()
                : actions.OrderByDescending(x => x.Order).ToList();
            
            // Only System and FieldAction types are kept. The four sysdef_ aliases must also pass
            // their matching permission check, computed in _js at this moment; any other alias
            // passes.
            _customActions = actions.Where(x =>
                   (x.ActionType == CustomActionType.System || x.ActionType == CustomActionType.FieldAction)
                   && HasPermissionByAlias(x.Alias)).ToList();
        }

        /// <summary>
        /// Rebuilds the item list from scratch and raises CompleteCustomObjectFormActionsDataEvent.
        /// It can run many times, and InvalidateActions calls it after a client script declines.
        /// </summary>
        public void PrepareCustomObjectFormActionsData(int coId, int viewId, int ciId)
        {
            Logger.Debug("PrepareCustomObjectFormActionsData");
            _customActionPresenterItems.Clear();
            // Built-in create, update and delete are offered only when CoEngine is below 2.0. The
            // attachments button does not depend on the engine.
            var canShowSysdefActions = GetCoEngine() < 2.0f;

            // When the background presenter's FormMode matches OnlyPortalActions, none of the four
            // built-in buttons are added.
            if (canShowSysdefActions && !IsOnlyPortalActions() && HasPermissionForCreate())
            {
                // Each built-in item binds its own click handler, and that handler checks
                // permission again at tap time. Create and delete rules depend on the connection
                // state at that moment.
                _customActionPresenterItems.Add(
                    new CustomActionPresenterItem(
                        IdForCustomCreateAction,
                        "sysdef_create",
                        _nameForCustomCreateAction,
                        viewId,
                        CustomObjectFormActionCreateClick,
                        ConditionForCustomAction,
                        int.MinValue,
                        CustomActionPresenterItemTypes.CustomCreate));
            }

            if (canShowSysdefActions && !IsOnlyPortalActions() && HasPermissionForUpdate())
            {
                _customActionPresenterItems.Add(
                    new CustomActionPresenterItem(
                        IdForCustomUpdateAction,
                        "sysdef_update",
                        _nameForCustomUpdateAction,
                        viewId,
                        CustomObjectFormActionUpdateClick,
                        ConditionForCustomAction,
                        int.MinValue,
                        CustomActionPresenterItemTypes.CustomUpdate));
            }

            if (canShowSysdefActions && !IsOnlyPortalActions() && HasPermissionForDelete())
            {
                _customActionPresenterItems.Add(
                    new CustomActionPresenterItem(
                        IdForCustomDeleteAction,
                        "sysdef_delete",
                        _nameForCustomDeleteAction,
                        viewId,
                        CustomObjectFormActionDeleteClick,
                        ConditionForCustomAction,
                        int.MinValue,
                        CustomActionPresenterItemTypes.CustomDelete));
            }

            if (!IsOnlyPortalActions() && HasPermissionForViewAttachments())
            {
                _customActionPresenterItems.Add(
                    new CustomActionPresenterItem(
                        IdForCustomAttachmentsAction,
                        "sysdef_attachments",
                        _nameForCustomAttachmentsAction,
                        viewId,
                        CustomObjectFormActionAttachmentsClick,
                        ConditionForCustomAction,
                        int.MinValue,
                        CustomActionPresenterItemTypes.CustomAttachments));
            }

            // Only System actions become bar items here. FieldAction entries are built per field
            // by ConstructFieldActions.
            foreach (var customAction in _customActions)
            {
                if (customAction.ActionType == CustomActionType.System)
                {
                    // Visibility is computed again on every prepare from the action's Condition.
                    var isVisible = _js.CalculateFunction(customAction.Condition);
                    Logger.Trace($"CustomAction id = {customAction.Id}, " +
                               $"script = {customAction.Condition}, Alias = {customAction.Alias}, " +
                               $"name = {customAction.Name}, isVisible = {isVisible}");

                    // A System action with a sysdef_ alias replaces the built-in item of the same
                    // alias. The built-in is removed even when the custom action is hidden, so a
                    // hidden System action aliased sysdef_delete leaves the bar with no delete
                    // button at all.
                    RemoveCustomActionDuplicate(customAction.Alias, "sysdef_create");
                    RemoveCustomActionDuplicate(customAction.Alias, "sysdef_update");
                    RemoveCustomActionDuplicate(customAction.Alias, "sysdef_delete");
                    RemoveCustomActionDuplicate(customAction.Alias, "sysdef_attachments");

                    if (isVisible)
                    {
                        // The name is looked up under the coId with key actions.{Id}.name, and the
                        // stored Name is passed as the default.
                        var customActionName = _l10NProvider.GetStringFor(coId, $"actions.{customAction.Id}.name", customAction.Name);

                        // With the Default icon, the item type follows the alias, so a
                        // sysdef_update action gets CustomUpdate. Any other icon is cast directly
                        // to the item type.
                        _customActionPresenterItems.Add(
                            new CustomActionPresenterItem(
                                customAction.Id,
                                customAction.Alias,
                                customActionName,
                                viewId,
                                CustomObjectFormActionClick,
                                customAction.Condition,
                                customAction.Order,
                                customAction.Icon.Equals(CustomActionIcon.Default)
                                    ? GetActionType(customAction.Alias)
                                    : GetActionType(customAction.Icon)));
                    }
                }
            }

            // При создании новой записи (ciId < 0) удаляем кнопку обновления
            // При редактировании существующей (ciId >= 0) удаляем кнопку создания
            RemoveCustomActionBy(ciId < 0 ? "sysdef_update" : "sysdef_create");
            // нужно, чтобы была последней и кнопка присоединениях
            MoveActionToTheEndOfList(IdForCustomAttachmentsAction);
            // Delete is moved after attachments, so it ends up last with attachments just before
            // it. Both moves do nothing when the item is absent. The alias removal above takes the
            // first match, which may be a System action that replaced the built-in.
            MoveActionToTheEndOfList(IdForCustomDeleteAction);
            Logger.Debug("After building: " +
                       $"_customActionPresenterItems.Count = {_customActionPresenterItems?.Count}");

            // Subscribers get a new list, so later rebuilds do not change the list they hold.
            RaiseCompleteCustomObjectFormActionsDataEvent(
                new CustomActionPresenterItemArgs(_customActionPresenterItems?.ToList()));
        }

        /// <summary>
        /// The view uses these to tell built-in items apart. Each compares exact, case-sensitive
        /// strings, and a null alias gives false.
        /// </summary>
        public bool IsCustomObjectFormActionAttachments(string actionItemAlias)
            => "sysdef_attachments".Equals(actionItemAlias);

        public bool IsCustomObjectFormActionUpdate(string actionItemAlias)
            => "sysdef_update".Equals(actionItemAlias);

        public bool IsCustomObjectFormActionDelete(string actionItemAlias)
            => "sysdef_delete".Equals(actionItemAlias);

        public bool IsCustomObjectFormActionCreate(string actionItemAlias)
            => "sysdef_create".Equals(actionItemAlias);

        /// <summary>
        /// Builds items for one field from the FieldAction entries in _customActions. It returns
        /// them and does not touch the bar list or raise an event.
        /// </summary>
        public IList<CustomActionPresenterItem> ConstructFieldActions(
            int fieldId, string fieldAlias, IList<int> actionIds, int coId, int viewId)
        {
            var result = new List<CustomActionPresenterItem>();
            
            foreach (var customAction in _customActions.Where(x =>
            {
                // An action matches when its id is in actionIds, its FieldIds contains fieldId, or
                // Options.FieldRelated equals fieldAlias. A null FieldIds or Options simply fails
                // that test. For example, an action with FieldIds 4 and 7 matches fieldId 7 even
                // when actionIds is empty.
                if (x.ActionType != CustomActionType.FieldAction) 
                    return false;
                
                return actionIds.Contains(x.Id) || x.FieldIds?.Contains(fieldId) == true
                  || Equals(x.Options?.FieldRelated, fieldAlias);
            }))
            {
                var isVisible = _js.CalculateFunction(customAction.Condition);
                Logger.Debug($"--------ConstructFieldActions->customAction id = {customAction.Id}, " +
                             $"script = {customAction.Condition}, Alias = {customAction.Alias}, " +
                             $"name = {customAction.Name}, isVisible = {isVisible}");

                if (isVisible)
                {
                    var customActionName = _l10NProvider.GetStringFor(coId, $"actions.{customAction.Id}.name", customAction.Name);
                    // Field items are built without an item type, unlike bar items.
                    result.Add(new CustomActionPresenterItem(
                        customAction.Id,
                        customAction.Alias,
                        customActionName,
                        viewId,
                        CustomObjectFormActionClick,
                        customAction.Condition,
                        customAction.Order));
                }
            }

            return result;
        }
        #endregion ICustomObjectFormActionsPresenter  implementation

        /// <summary>
        /// Reads the local permissions. When there are none, it syncs the coId once and returns the
        /// second read as it is, which may still be empty.
        /// </summary>
        private IList<CustomPermission> GetPermissionsBy(int coId)
        {
            var permissions = _customPermissionController.GetEntriesBy(coId);

            if (permissions.Count > 0)
            {
                return permissions;
            }

            _customPermissionController.SyncForCoBySync(coId);
            return _customPermissionController.GetEntriesBy(coId);
        }

        #region HasPermission...

        /// <summary>
        /// Compares FormMode with the description text of ContextFormModes.OnlyPortalActions.
        /// </summary>
        private bool IsOnlyPortalActions()
            => _jsBgActionsPresenter.FormMode.Equals(
                ContextFormModes.OnlyPortalActions.GetDescription());

        /// <summary>
        /// Online, create needs only the Create rule; offline, it also needs AddLocally. A name
        /// with no matching permission entry counts as granted, so with neither entry present,
        /// offline create is allowed.
        /// </summary>
        private bool HasPermissionForCreate()
        {
            if (IsInternetConnectionAvailable)
            {
                return HasPermissionByName(PermissionNames.Create.GetDescription());
            }
            else
            {
                return HasPermissionByName(PermissionNames.AddLocally.GetDescription())
                       && HasPermissionByName(PermissionNames.Create.GetDescription());
            }
        }

        /// <summary>
        /// Update has no offline-specific rule, unlike create and delete.
        /// </summary>
        private bool HasPermissionForUpdate()
            => HasPermissionByName(PermissionNames.Update.GetDescription());

        /// <summary>
        /// Same online and offline split as create, with DeleteLocally as the extra offline rule.
        /// </summary>
        private bool HasPermissionForDelete()
        {
            if (IsInternetConnectionAvailable)
            {
                return HasPermissionByName(PermissionNames.Delete.GetDescription());
            }
            else
            {
                return HasPermissionByName(PermissionNames.DeleteLocally.GetDescription())
                       && HasPermissionByName(PermissionNames.Delete.GetDescription());
            }
        }

        private bool HasPermissionForViewAttachments()
            => HasPermissionByName(PermissionNames.ViewAttachments.GetDescription());

        /// <summary>
        /// Takes the first permission whose Action equals the name. Without one, access is granted;
        /// otherwise the entry's Rule is computed in _js. An empty _permissions list therefore
        /// grants every built-in button.
        /// </summary>
        private bool HasPermissionByName(string name)
        {
            var permission = _permissions
                .FirstOrDefault(x => x.Action == name);
            return permission == null || _js.CalculateFunction(permission.Rule);
        }

        /// <summary>
        /// Only the four sysdef_ aliases are restricted. Any other alias is allowed, including null
        /// from a missing action, which falls to the discard arm.
        /// </summary>
        private bool HasPermissionByAlias(string alias)
        {
            return alias switch
            {
                "sysdef_create" => HasPermissionForCreate(),
                "sysdef_update" => HasPermissionForUpdate(),
                "sysdef_delete" => HasPermissionForDelete(),
                "sysdef_attachments" => HasPermissionForViewAttachments(),
                _ => true
            };
        }
        #endregion HasPermission...

        #region RemoveCustomAction...

        /// <summary>
        /// Removes the built-in item only when the two aliases are equal.
        /// </summary>
        private void RemoveCustomActionDuplicate(string itemAlias, string customActionAlias)
        {
            if (itemAlias == customActionAlias)
            {
                RemoveCustomActionBy(customActionAlias);
            }
        }

        /// <summary>
        /// Removes only the first item with the alias; any later item with the same alias stays.
        /// </summary>
        private void RemoveCustomActionBy(string customActionAlias)
        {
            var customActionPresenterItem = _customActionPresenterItems
                .FirstOrDefault(x => x.Alias == customActionAlias);

            if (customActionPresenterItem != null)
            {
                _customActionPresenterItems.Remove(customActionPresenterItem);
            }
        }

        /// <summary>
        /// Moves the first item with the given id to the end and keeps the rest in their order. It
        /// does nothing when no item has that id.
        /// </summary>
        private void MoveActionToTheEndOfList(int actionId)
        {
            var customActionPresenterItem = _customActionPresenterItems.FirstOrDefault(x => x.Id == actionId);

            if (customActionPresenterItem == null)
            {
                return;
            }

            _customActionPresenterItems.Remove(customActionPresenterItem);
            _customActionPresenterItems.Add(customActionPresenterItem);
        }
        #endregion RemoveCustomAction...

        #region CustomAction

        /// <summary>
        /// Starts the work on a new task and returns at once. The UI delegates are therefore
        /// invoked from that task, not from the caller.
        /// </summary>
        private void CustomObjectFormActionClick(CustomActionPresenterItemParams actionParams)
        {
            Task.Factory.StartNew(() => CustomObjectFormActionClickSync(actionParams));
        }

        /// <summary>
        /// Shows the spinner, reloads the action by coId and ActionId, checks permission, builds
        /// the request, runs the client part and then the server step. It then shows the message,
        /// raises the new-instance event and redirects. The finally block hides the spinner and
        /// refreshes the form on every path inside the try, unless an interceptor is set.
        /// </summary>
        private void CustomObjectFormActionClickSync(CustomActionPresenterItemParams actionParams)
        {
            Logger.Debug($"CustomObjectFormActionClick(ciId = {actionParams.CiId}, " +
                       $"coId = {actionParams.CoId}, actionId = {actionParams.ActionId}, viewId = {actionParams.ViewId}, " +
                       $"parentCiId = {actionParams.ParentCiId}, parentCoId = {actionParams.ParentCoId}, " +
                       $"parentFieldId = {actionParams.ParentFieldId})");

            ShowSpinner?.Invoke(
                _l10NProvider.GetStringFor("executing_of_action", "Executing of action..."));

            // A null result is carried on, because a null alias passes HasPermissionByAlias.
            var customAction = _customActionController.GetEntryBy(actionParams.CoId, actionParams.ActionId);

            try
            {
                if (HasPermissionByAlias(customAction?.Alias))
                {
                    Logger.Debug("Has Permission for " + customAction?.Alias);

                    // ParentFieldId and RelatedFieldId of zero or less become null, and the
                    // related field is looked up among the form items by id. DynamicParams is a
                    // snapshot of the current form values, while ReadDynamicParams is a delegate
                    // that rebuilds the same list on demand.
                    var requestParams = new InstanceActionExecution
                                        {
                                            CoId = actionParams.CoId,
                                            CiId = actionParams.CiId,
                                            ActionId = actionParams.ActionId,
                                            ViewId = actionParams.ViewId,
                                            FormId = _formData?.FormId,
                                            ParentCoId = actionParams.ParentCoId,
                                            ParentCiId = actionParams.ParentCiId,
                                            ParentFieldId = actionParams.ParentFieldId <= 0 ? null : actionParams.ParentFieldId,
                                            RelatedField = actionParams.RelatedFieldId <= 0
                                                ? null
                                                : _formData?.FormItems?.Cast<IJsFieldData>().FirstOrDefault(x => x.id == actionParams.RelatedFieldId),
                                            Inserted = _formData?.Inserted ?? false,
                                            DynamicParams = GetRequestDynamicParam(),
                                            ReadDynamicParams = GetRequestDynamicParam,
                                            UiParams = GetUiParams(),
                                            ExecBy = new ExecBy { Type = ExecByType.Online.GetDescription() }
                                        };

                    // The same request object goes to _js here and to Execute below.
                    _js.SetActionRequestParams(requestParams);

                    // A null CiId is passed as int.MinValue. When the client part declines, the
                    // server step is skipped and the completion event reports true.
                    if (!ExecuteClientPartForCustomAction(actionParams.CoId, actionParams.ViewId, actionParams.CiId ?? int.MinValue, customAction))
                    {
                        Logger.Debug("Client part for CustomAction  with alias " + customAction?.Alias + " return false");
                        RaiseCustomObjectFormActionCompleteEvent(true);
                    }
                    else
                    {
                        // A new execution logic is created for each click.
                        var actionResult = _actionExecutionLogicFactory.Create()
                            .Execute(_js, customAction, requestParams);

                        // With an interceptor, the result goes only to it. No message,
                        // new-instance event or redirect follows, and the finally block skips the
                        // form refresh.
                        if (ActionResultInterceptor != null)
                        {
                            ActionResultInterceptor?.Invoke(actionResult);
                        }
                        else
                        {
                            // The message is shown before the new-instance check and the redirect.
                            ShowMessageFrom(actionResult);

                            // Multi-level new record add:
                            // when custom action errors, this block doesn't
                            // get performed and RaiseOnCreateNewInstanceEvent
                            // isn't called, but when an error does allow
                            // "savedInstance" below to be non-null, we should
                            // still raise the event to fetch reference when
                            // new objfrm loaded.
                            if (actionResult.SavedInstance != null ||
                                    IsPassedInstanceLocallyCreated(actionParams))
                            {
                                // The record counts as new when it is not yet Inserted on CoEngine
                                // above 1.0, or when ciId is negative on older engines. Without a
                                // SavedInstance, the instance is reloaded from local storage by
                                // coId and ciId.
                                if (IsPassedInstanceNew(
                                    actionParams.CiId ?? int.MinValue,
                                    _formData?.Inserted ?? false))
                                {
                                    var instance = actionResult.SavedInstance;

                                    if (instance == null) {
                                        instance = _customInstanceController.GetInstanceBy(
                                            actionParams.CoId,
                                            actionParams.CiId ?? int.MinValue);
                                    }

                                    RaiseOnCreateNewInstanceEvent(instance);
                                }
                            }

                            // The redirect runs after the new-instance event, so listeners learn
                            // of the created record before the form navigates.
                            RedirectBy(actionParams, actionResult);
                        }
                    }
                }
                else
                {
                    Logger.Debug("You have no permission to execute the action");
                    // The permission result here comes from HasPermissionByAlias, so only the four
                    // sysdef_ aliases can reach this branch.
                    ShowLockMessage?.Invoke(_l10NProvider.GetStringFor("no_permission_for_action", "You have no permission to execute the action"));
                }
            }
            catch (ResourceOperationResultException oEx)
            {
                // Resource errors go to OnInterrupted, which can fall back to the view's local
                // create, update or delete.
                OnInterrupted(actionParams, oEx, customAction);
            }
            catch (Exception e)
            {
                // Any other exception is shown as a lock message. The finally block still hides
                // the spinner and refreshes the form.
                ShowLockMessage?.Invoke(e.Message);
                Logger.Error("CustomAction throw " + e.Message + " " + e.StackTrace, e);
            }
            finally
            {
                HideSpinner?.Invoke();
                if (ActionResultInterceptor == null)
                {
                    RefreshForm?.Invoke();
                }
                Logger.Debug("Finally for CustomObjectFormActionClick");
            }
        }

        /// <summary>
        /// On CoEngine above 1.0, the stored instance must be Inserted; on older engines, any
        /// stored instance counts. A null CiId loads nothing and gives false. &amp;&amp; binds
        /// tighter than ||, so the two engine cases are separate alternatives.
        /// </summary>
        private bool IsPassedInstanceLocallyCreated(CustomActionPresenterItemParams actionParams)
        {
            var coEngine = GetCoEngine() > 1.0;
            var instance = actionParams.CiId != null
                ? _customInstanceController.GetInstanceBy(actionParams.CoId, (int)actionParams.CiId)
                : null;
            return coEngine && instance?.Inserted == true || !coEngine && instance != null;
        }

        /// <summary>
        /// For example, on engine 1.0 a ciId of -5 is new whatever inserted says, while on engine
        /// 2.0 only inserted decides.
        /// </summary>
        private bool IsPassedInstanceNew(int ciId, bool inserted)
        {
            var coEngine = GetCoEngine() > 1.0;
            return coEngine && !inserted || !coEngine && ciId < 0;
        }

        /// <summary>
        /// Any exception while reading remote settings yields 1.0. This selects the older-engine
        /// paths: ascending order, built-in create, update and delete, and the ciId-based checks
        /// above.
        /// </summary>
        private float GetCoEngine()
        {
            try
            {
                return _remoteSettingsController.GetRemoteSettings().CoEngine;
            }
            catch (Exception)
            {
                return 1.0f;
            }
        }

        /// <summary>
        /// Rebuilds the bar, so conditions are computed again against the current state of _js
        /// after a client script stops.
        /// </summary>
        private void InvalidateActions(int coId, int viewId, int ciId)
        {
            Logger.Debug("Start invalidate actions");
            PrepareCustomObjectFormActionsData(coId, viewId, ciId);
        }

        /// <summary>
        /// Returns true only when the server part should run.
        /// </summary>
        private bool ExecuteClientPartForCustomAction(
            int coId, int viewId, int ciId, CustomAction action)
        {
            // A submit action first needs SysDefBeforeFunc to return true. A null action skips
            // this check.
            if (action?.IsSubmit() == true && !SysDefBeforeFunc.Invoke())
            {
                ShowLockMessage?.Invoke(_l10NProvider.GetStringFor("not_all_mandatory_fields_filled", "Not all mandatory fields are filled"));
                return false;
            }

            // The on_submit UI rules apply only to the sysdef_create and sysdef_update aliases.
            if (!ExecuteOnSubmitScript(coId, action?.Alias))
            {
                return false;
            }

            // The action's Script, or an empty string when null, goes through GetShieldScript
            // before being computed. A false result stops the action.
            var script = (action?.Script ?? string.Empty).GetShieldScript();
            var conditionValue = _js.CalculateFunction(script, false, true);

            // A ClientOnly action with a true script closes the form. A false script, ClientOnly
            // or not, rebuilds the bar. Both cases return false, so only a non-ClientOnly action
            // with a true script reaches the server.
            if (action?.ClientOnly == true || !conditionValue)
            {
                if (action?.ClientOnly == true && conditionValue)
                {
                    CloseForm?.Invoke();
                }
                else
                {
                    InvalidateActions(coId, viewId, ciId);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when there is no form data or no FormItems. Otherwise it returns one entry
        /// per item, with the value converted by GetTypedValue.
        /// </summary>
        private IList<RequestDynamicParam> GetRequestDynamicParam()
        {
            return _formData?.FormItems?
                .Select(item => new RequestDynamicParam
                                {
                                    Id = item.FieldId,
                                    Alias = item.FieldAlias,
                                    Value = GetTypedValue(item),
                                    VisibleValue = item.FieldVisibleValue,
                                    Type = item.FieldType
                                })
                .ToList();
        }

        /// <summary>
        /// Executes a script that returns p.ui_params and reads the completion value. Only an
        /// ExpandoObject result is serialized to compact JSON with DoubleFormatConverter; any other
        /// result gives null.
        /// </summary>
        private string GetUiParams()
        {
            _js.Execute("return p.ui_params;", true, true);
            var uiParams = _js.GetCompletionValue() as ExpandoObject;
            if (uiParams != null)
            {
                // The dictionary copy hands the serializer a plain key-value map of the expando's
                // members.
                var uiParamsDictionary = new Dictionary<string, object>(uiParams);
                var converters = new JsonConverter[]
                {
                    new DoubleFormatConverter()
                };
                return JsonConvert.SerializeObject(uiParamsDictionary, Formatting.None, converters);
            }
            
            return null;
        }

        /// <summary>
        /// Returns early when Message is null or IsEmpty returns true; the != false test covers
        /// both cases. A missing Type falls back to info.
        /// </summary>
        private void ShowMessageFrom(CustomActionResult actionResult)
        {
            if (actionResult.Message?.IsEmpty() != false)
            {
                return;
            }

            var messageType = actionResult.Message.Type ?? "info";

            ShowMessage?.Invoke(actionResult.Message.GetContent(), messageType);
        }

        /// <summary>
        /// Only the two form cases fall through to the parent sync below. The view, back, none,
        /// null and unknown targets return first.
        /// </summary>
        private void RedirectBy(
            CustomActionPresenterItemParams actionParams,
            CustomActionResult actionResult)
        {
            var goalType = actionResult.Target;

            switch (goalType)
            {
                // A form target naming the same coId and CiId reopens the current record with its
                // parent context. A null Instance also matches when actionParams.CiId is null.
                case "form" when actionResult.CoId == actionParams.CoId &&
                    actionResult.Instance?.CiId == actionParams.CiId:

                    ReOpenForm.Invoke(
                        actionResult.CoId,
                        actionResult.Instance?.CiId ?? int.MinValue,
                        actionResult.ViewId,
                        actionParams.ParentCoId,
                        actionParams.ParentCiId,
                        actionParams.ParentFieldId,
                        actionResult.Instance,
                        actionResult.Tab,
                        actionResult.Field);
                    break;
                case "form":
                    // A different record opens with the current record as its source. A missing
                    // instance is passed as ciId 0 here, not int.MinValue.
                    OpenForm.Invoke(
                        actionResult.CoId,
                        actionResult.Instance?.CiId ?? 0,
                        actionResult.ViewId,
                        actionParams.CoId,
                        actionParams.CiId ?? int.MinValue,
                        actionResult.Instance,
                        actionResult.Tab,
                        actionResult.Field);
                    break;
                // Redirect to sibling View.
                case "view":
                    OnActionResultViewReceived(
                        actionResult.CoId,
                        actionResult.ViewId,
                        actionResult.Conditions,
                        actionResult.MapLayers,
                        actionResult.MapMode,
                        actionResult.MapRecord,
                        actionResult.FormMode);
                    return;
                case "back":
                    GoBack?.Invoke();
                    return;
                // For none or a missing target, the form reopens only when the result names this
                // same record; otherwise nothing happens.
                case "none":
                case null:
                    if (actionResult.CoId == actionParams.CoId && // do not refresh  if an actionResult.Instance is from other module
                        actionResult.Instance?.CiId == actionParams.CiId)
                    {
                        ReOpenForm.Invoke(
                            actionResult.CoId,
                            actionResult.Instance?.CiId ?? int.MinValue,
                            actionResult.ViewId,
                            actionParams.ParentCoId,
                            actionParams.ParentCiId,
                            actionParams.ParentFieldId,
                            actionResult.Instance,
                            actionResult.Tab,
                            actionResult.Field);
                    }
                    return;
                default:
                    // Any other target shows the unknown target message with the target text, or
                    // null.
                    ShowLockMessage?.Invoke(
                        string.Format(_l10NProvider
                            .GetStringFor("unknown_target", "Unknown target '{0}'"), actionResult.Target ?? "null"));
                    return;
            }

            // The parent record is synced only when both parent ids are non-zero and differ from
            // the current ciId and coId. For example, ParentCoId 12 and ParentCiId 40 under CoId
            // 15 and CiId 3 sync record 40 of 12, limited by GetRecordsLimit.
            if (actionParams.ParentCiId != 0 &&
                    actionParams.ParentCoId != 0 &&
                    actionParams.ParentCiId != actionParams.CiId &&
                    actionParams.ParentCoId != actionParams.CoId)
            {
                var status = _customInstanceController.SyncInstancesForSync(
                    new List<int> {actionParams.ParentCiId}, actionParams.ParentCoId, GetRecordsLimit());

                // Success and Empty are accepted. Any other status asks the user to update the
                // form manually.
                switch (status.Status)
                {
                    case ResourceAccess.Success:
                    case ResourceAccess.Empty:
                        break;
                    default:
                        ShowLockMessage((status.ErrorMessage ?? " " + _l10NProvider.GetStringFor("internet_connection_error", "Internet connection error")) +
                                        ", " + _l10NProvider.GetStringFor("update_form_manually", "Please update form manually"));
                        break;
                }
            }
        }

        /// <summary>
        /// InterruptedForPacket means the server step could not run. Submit actions then fall back
        /// to the view's local hooks, and other actions are refused with a request to go online.
        /// </summary>
        private void OnInterrupted(CustomActionPresenterItemParams actionParams, ResourceOperationResultException oEx, CustomAction action)
        {
            if (oEx.Value.Status == ResourceAccess.InterruptedForPacket)
            {
                if (action?.IsSubmit() == true)
                {
                    // An update on a record with a negative CiId goes to the create hook, like a
                    // create action. A submit action that is none of create, update or delete does
                    // nothing here.
                    if (action.IsCreate() || (action.IsUpdate() && actionParams.CiId < 0))
                    {
                        Logger.Debug("Internet Connection isn't Available. Execute custom action create");
                        CustomActionCreate?.Invoke();
                    }
                    else if (action.IsUpdate())
                    {
                        Logger.Debug("Internet Connection isn't Available. Execute custom action update");
                        CustomActionUpdate?.Invoke();
                    }
                    else if (action.IsDelete())
                    {
                        Logger.Debug("Internet Connection isn't Available. Execute custom action delete");
                        CustomActionDelete?.Invoke(actionParams.CoId, actionParams.CiId ?? int.MinValue);
                    }
                }
                else
                {
                    Logger.Debug("Offline mode. Can't execute portal part of action");
                    ShowLockMessage?.Invoke(_l10NProvider.GetStringFor("switch_online_to_execute_action", "Please switch to online mode to execute the action"));
                    RaiseCustomObjectFormActionCompleteEvent(false);
                }
            }
            else
            {
                // Other statuses show the exception message and log it.
                ShowLockMessage?.Invoke(oEx.Message);
                Logger.Error("ResourceOperationResultException: " + oEx.Message + " " + oEx.StackTrace, oEx);
            }
        }

        /// <summary>
        /// DateAndTime values are reformatted by ToZenralixFormatString and kept as raw text if
        /// that throws. Multiselect enums become a string array. Empty values and all other types
        /// pass through unchanged.
        /// </summary>
        private object GetTypedValue(CustomObjectFormItem item)
        {
            switch (item.FieldType)
            {
                case CustomFieldType.DateAndTime:
                    if (!string.IsNullOrEmpty(item.FieldValue))
                    {
                        try
                        {
                            return item.FieldValue.ToDateTime().ToZenralixFormatString();
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message + " " + e.StackTrace, e);
                            return item.FieldValue;
                        }
                    }

                    break;

                case CustomFieldType.Enum:
                    if (!string.IsNullOrEmpty(item.FieldValue))
                    {
                        return item.Multiselect ? GetMultiselectEnumValue(item) : item.FieldValue;
                    }

                    break;
            }

            return item.FieldValue;
        }

        /// <summary>
        /// Returns 15 when the settings or the limit are null.
        /// </summary>
        private int GetRecordsLimit()
        {
            var remote = _remoteSettingsController.GetRemoteSettings();

            return remote?.CoLimitRecordsForSinglePacket ?? 15;
        }

        private static object GetMultiselectEnumValue(CustomObjectFormItem item)
        {
            return item.FieldValue.ToStringArray();
        }

        /// <summary>
        /// A missing view shows a not-found message, and a view the access script refuses shows its
        /// error as an error message. Otherwise Map views open with all map arguments, and any
        /// other view opens with conditions only.
        /// </summary>
        private void OnActionResultViewReceived(
            int coId,
            int viewId,
            string conditions,
            string mapLayers,
            string mapMode,
            int mapRecord,
            FormModes formMode)
        {
            var view = _customViewController.GetEntryBy(coId, viewId);

            if (view == null)
            {
                Logger.Trace("Action result view not found, id: " + viewId);
                ShowLockMessage?.Invoke(
                    _l10NProvider.GetStringFor("action_result_view_not_found", "Action result view not found, viewId:") + $" {viewId}");
            }
            else 
            {
                string showError;

                if (!_accessScriptChecker.CanOpenView(coId, viewId, out showError))
                {
                    ShowMessage?.Invoke(showError, "error");
                }
                else if (view.ViewType == CustomViewType.Map)
                {
                    OpenMapView.Invoke(coId, viewId, conditions, mapLayers, mapMode, mapRecord, formMode);
                }
                else
                {
                    OpenView.Invoke(coId, viewId, conditions);
                }
            }
        }

        /// <summary>
        /// Only the sysdef_create and sysdef_update aliases run on_submit rules; every other alias
        /// passes, so a call with sysdef_delete always returns true. Rules are synced once when
        /// none are stored, and the first rule computing false stops submission.
        /// </summary>
        private bool ExecuteOnSubmitScript(int coId, string alias)
        {
            if (!Equals(alias, "sysdef_create") && !Equals(alias, "sysdef_update"))
            {
                return true;
            }

            var uiRules = _customUiRuleController.GetEntriesBy(coId);

            if (uiRules.Count == 0)
            {
                _customUiRuleController.SyncForCoBySync(coId);
                uiRules = _customUiRuleController.GetEntriesBy(coId);
            }

            foreach (var uiRule in uiRules)
            {
                if (uiRule.Event == "on_submit")
                {
                    var conditionValue = _js.CalculateFunction(uiRule.Script.GetShieldScript());

                    if (!conditionValue)
                    {
                        Logger.Debug("Script for '" + alias + "' returns 'false': " + uiRule.Script);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Any alias other than the four sysdef_ ones maps to CustomUnspecified.
        /// </summary>
        private CustomActionPresenterItemTypes GetActionType(string alias)
        {
            return alias switch
            {
                "sysdef_create" => CustomActionPresenterItemTypes.CustomCreate,
                "sysdef_update" => CustomActionPresenterItemTypes.CustomUpdate,
                "sysdef_delete" => CustomActionPresenterItemTypes.CustomDelete,
                "sysdef_attachments" => CustomActionPresenterItemTypes.CustomAttachments,
                _ => CustomActionPresenterItemTypes.CustomUnspecified
            };
        }

        private CustomActionPresenterItemTypes GetActionType(CustomActionIcon icon)
        {
            // The cast keeps the numeric value, so each CustomActionIcon value must line up with
            // the CustomActionPresenterItemTypes value it is meant to produce.
            return (CustomActionPresenterItemTypes)icon;
        }

        // actions (BottomAppBar)
        private void CustomObjectFormActionCreateClick(CustomActionPresenterItemParams actionParams)
        {
            // Runs synchronously on the caller. The spinner is left showing when
            // CustomActionCreate is invoked and is hidden here only on refusal.
            Logger.Debug("CustomObjectFormActionCreateClick: start");
            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("executing_of_action", "Executing of action..."));

            if (HasPermissionForCreate())
            {
                if (ExecuteOnSubmitScript(actionParams.CoId, "sysdef_create"))
                {
                    CustomActionCreate.Invoke();
                }
                else
                {
                    Logger.Debug("On submit script returns 'false'");
                    HideSpinner.Invoke();
                }
            }
            else
            {
                HideSpinner.Invoke();
                ShowLockMessage?.Invoke(_l10NProvider.GetStringFor("no_permission_for_action", "You have no permission to execute the action"));
            }

            Logger.Debug("CustomObjectFormActionCreateClick: stop");
        }

        private void CustomObjectFormActionUpdateClick(CustomActionPresenterItemParams actionParams)
        {
            // Same flow as create, using the update permission and the sysdef_update on_submit
            // rules.
            Logger.Debug("CustomObjectFormActionUpdateClick: start");
            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("executing_of_action", "Executing of action..."));

            if (HasPermissionForUpdate())
            {
                if (ExecuteOnSubmitScript(actionParams.CoId, "sysdef_update"))
                {
                    CustomActionUpdate.Invoke();
                }
                else
                {
                    Logger.Debug("On submit script returns 'false'");
                    HideSpinner.Invoke();
                }
            }
            else
            {
                HideSpinner.Invoke();
                ShowLockMessage?.Invoke(_l10NProvider.GetStringFor("no_permission_for_action", "You have no permission to execute the action"));
            }

            Logger.Debug("CustomObjectFormActionUpdateClick: stop");
        }

        private void CustomObjectFormActionDeleteClick(CustomActionPresenterItemParams actionParams)
        {
            // Same flow as create for delete. The on_submit step always passes for sysdef_delete.
            Logger.Debug("CustomObjectFormActionDeleteClick: start");
            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("executing_of_action", "Executing of action..."));

            if (HasPermissionForDelete())
            {
                if (ExecuteOnSubmitScript(actionParams.CoId, "sysdef_delete"))
                {
                    CustomActionDelete.Invoke(actionParams.CoId, actionParams.CiId ?? int.MinValue);
                }
                else
                {
                    Logger.Debug("On submit script returns 'false'");
                    HideSpinner.Invoke();
                }
            }
            else
            {
                HideSpinner.Invoke();
                ShowLockMessage?.Invoke(_l10NProvider.GetStringFor("no_permission_for_action", "You have no permission to execute the action"));
            }

            Logger.Debug("CustomObjectFormActionDeleteClick: stop");
        }

        private void CustomObjectFormActionAttachmentsClick(CustomActionPresenterItemParams actionParams)
        {
            // Opens attachments directly, with no permission check, spinner or script at tap time.
            // A null CiId is passed as int.MinValue.
            OpenAttachments?.Invoke(actionParams.CoId, actionParams.CiId ?? int.MinValue);
        }
        #endregion CustomAction

        private void RaiseCompleteCustomObjectFormActionsDataEvent(CustomActionPresenterItemArgs args)
        {
            CompleteCustomObjectFormActionsDataEvent?.Invoke(this, args);
        }

        private void RaiseCustomObjectFormActionCompleteEvent(bool isSuccess)
        {
            CustomObjectFormActionCompleteEvent?.Invoke(this, new BoolEventArgs(isSuccess));
        }

        private void RaiseOnCreateNewInstanceEvent(CustomInstance instance)
        {
            // A null instance is dropped without raising the event.
            if (instance == null)
            {
                return;
            }

            CustomObjectFormActionInstanceCreatedEvent?.Invoke(this, new CustomItemsIdsArgs(instance.CoId, instance.CiId));
        }

        /// <summary>
        /// Static logger shared by all instances and also used by the static NullAction overloads.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectFormActionsPresenter>();

        /// <summary>
        /// Default for OpenForm. It only logs its arguments, so a redirect that happens before a
        /// view attaches is traced and goes nowhere.
        /// </summary>
        private static void NullAction(
                int coId,
                int ciId,
                int viewId,
                int parentCoId,
                int parentCiId,
                CustomInstance instance,
                string tab,
                string field)
        {
            Logger.Debug("NullAction for " +
                    $"coId={coId}, " +
                    $"ciId={ciId}, " +
                    $"viewId={viewId} " +
                    $"parentCoId={parentCoId}, " +
                    $"parentCiId={parentCiId}, " +
                    $"instanceId={instance?.Id ?? -1}, " +
                    $"tab={tab}, " +
                    $"field={field}");
        }

        /// <summary>
        /// Default for ReOpenForm. Like the OpenForm stub, it also logs parentFieldId.
        /// </summary>
        private static void NullAction(
                int coId,
                int ciId,
                int viewId,
                int parentCoId,
                int parentCiId,
                int parentFieldId,
                CustomInstance instance,
                string tab,
                string field)
        {
            Logger.Debug("NullAction for " +
                    $"coId={coId}, " +
                    $"ciId={ciId}, " +
                    $"viewId={viewId} " +
                    $"parentCoId={parentCoId}, " +
                    $"parentCiId={parentCiId}, " +
                    $"parentFieldId={parentFieldId}, " +
                    $"instanceId={instance?.Id ?? -1}, " +
                    $"tab={tab}, " +
                    $"field={field}");
        }

        /// <summary>
        /// Default for OpenMapView. It logs a fixed text and ignores its arguments.
        /// </summary>
        private static void NullAction(
                int arg1,
                int arg2,
                string arg3,
                string arg4,
                string arg5,
                int arg6,
                FormModes arg7)
        {
            Logger.Debug("NullAction for OpenMap");
        }
    }
}
