/*
 * Builds the list of action buttons for a custom object's view and runs an action when one is
 * clicked. PrepareCustomViewActionsDataSync builds a JS environment for the view and loads
 * permissions and actions, syncing them from their controllers when the local store is empty. It
 * then filters the actions by type, grid flag, view mode, permission and JS condition, and returns
 * a copy of a shared list that is rebuilt under a lock; the async variant raises
 * CompleteCustomViewActionsDataEvent with that copy. A click goes to one of three handlers: create
 * opens a form on an existing or new local instance, edit calls SwitchToEditMode, and any other
 * action runs its client script in the JS environment, executes it through the action execution
 * logic, then shows the result message and redirects through the host callbacks. The _js and
 * _permissions fields hold whatever the latest prepare or HotButtonClick built, and click handlers
 * read that state.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.Common.JsWrappers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;
using Newtonsoft.Json;
using ParametersForNetRequests = Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

namespace Zenralix.Implementations.Presenters.CustomViewActions.Standard
{
    public class CustomViewActionsPresenterStandard : ICustomViewActionsPresenter
    {
        private readonly ICustomActionController _customActionController;
        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomObjectController _customObjectController;
        private readonly ICustomViewController _customViewController;
        private readonly ICustomPermissionController _customPermissionController;
        private readonly ICustomFieldController _customFieldController;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IL10NProvider _l10NProvider;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        private readonly IJsUiActionsPresenter _jsUiActionsPresenter;
        private readonly IJsBgActionsPresenter _jsBgActionsPresenter;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IPrepareJsHelper _prepareJsHelper;
        private readonly IActionExecutionLogicFactory _actionExecutionLogicFactory;

        /// <summary>
        /// JS environment replaced by BuildJsEnvironment on every prepare and hot-bar click. Action
        /// conditions, permission rules, client scripts and ui_params are all evaluated in
        /// whichever environment was built last, so a click after a prepare for another view runs
        /// against that view's environment.
        /// </summary>
        private IJsEnvironment _js;

        /// <summary>
        /// Permission entries for the object of the latest prepare. HasPermissionForCreate reads
        /// them even when it is called from a later click handler.
        /// </summary>
        private IList<CustomPermission> _permissions;

        /// <summary>
        /// Guards the whole rebuild of _customActionPresenterItems together with the reassignment
        /// of _js and _permissions during a prepare.
        /// </summary>
        private readonly object _prepareLock = new object();

        /// <summary>
        /// Shared between calls and rebuilt under _prepareLock; callers are given a copy.
        /// </summary>
        private readonly IList<CustomActionPresenterItem> _customActionPresenterItems;


        /// <summary>
        /// Id of the create button that the presenter adds itself. HotButtonClick checks for this
        /// id so that it routes to the create handler instead of looking up a stored action.
        /// </summary>
        private const int IdForCustomCreateAction = -1234;
        /// <summary>
        /// Alias of the built-in create button. A stored action with this alias replaces the
        /// built-in button (see RemoveCustomActionOverride) and is gated by create permission (see
        /// HasPermissionByAlias).
        /// </summary>
        const string AliasForCustomCreateAction = "sysdef_new";
        /// <summary>
        /// On views whose mode has Rtl set, these two aliases are the only ones allowed for actions
        /// that carry no ViewMode list of their own. They are also bound to the create and edit
        /// handlers.
        /// </summary>
        const string AliasForRtlCreateAction = "rtl_new";
        const string AliasForRtlEditAction = "rtl_edit";
        /// <summary>
        /// Condition given to the built-in create button. ExecuteClientPartForCustomAction also
        /// treats a script equal to this text, ignoring case, as having no client part.
        /// </summary>
        private const string ConditionForCustomCreateAction = "true";

        /// <summary>
        /// Localized once in the constructor, so later language changes do not affect the caption
        /// of the built-in button.
        /// </summary>
        private readonly string _nameForCustomCreateAction;

        /// <summary>
        /// Host callbacks are assigned by the view layer and start as stubs, so they can be invoked
        /// before a view attaches.
        /// </summary>
        public Action ShowLoadSpinner { get; set; } = ActionStub.NullAction;

        public Action HideSpinner { get; set; } = ActionStub.NullAction;

        public Action<string> ShowLockMessage { get; set; } = ActionStub.NullAction;

        public Action<string, string> ShowMessage { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Arguments are coId, ciId, viewId and the instance, as passed by RedirectBy and the
        /// create handler.
        /// </summary>
        public Action<int, int, int, CustomInstance> OpenForm { get; set; } = NullAction;

        /// <summary>
        /// The trailing flag is passed as false by RedirectBy; the stub names it readOnly.
        /// </summary>
        public Action<int, int, int, CustomInstance, bool> OpenFormPopup { get; set; } = NullAction;

        public Action<int, int, string> OpenView { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Arguments are coId, viewId, conditions, map layers, map mode, map record and form mode,
        /// in the order used by OnActionResultViewReceived.
        /// </summary>
        public Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; } =
            NullAction;

        public Action ReloadView { get; set; } = ActionStub.NullAction;

        public Action SwitchToEditMode { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Invoked only for dashboard results, with coId, viewId, the id of the embedded model's
        /// object, the record id and -1.
        /// </summary>
        public Action<int, int, int, int, int> OpenMapCo2View { get; set; }

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomViewActionsPresenterStandard>();


        /// <summary>
        /// Only stores dependencies and localizes the create caption, so the L10N provider must
        /// already be usable when the presenter is constructed.
        /// </summary>
        public CustomViewActionsPresenterStandard(ICustomActionController customActionController,
            ICustomInstanceController customInstanceController, ICustomObjectController customObjectController,
            ICustomViewController customViewController, ICustomPermissionController customPermissionController,
            ICustomFieldController customFieldController, IJsEnvironmentBuilder jsEnvironmentBuilder,
            IJsUiActionsPresenter jsUiActionsPresenter, IJsBgActionsPresenter jsBgActionsPresenter,
            IInternetConnectionChecker internetConnectionChecker, IL10NProvider l10NProvider,
            IRemoteSettingsController remoteSettingsController, IPrepareJsHelper prepareJsHelper,
            IActionExecutionLogicFactory actionExecutionLogicFactory)
        {
            _customActionController = customActionController;
            _customInstanceController = customInstanceController;
            _customObjectController = customObjectController;
            _customViewController = customViewController;
            _customPermissionController = customPermissionController;
            _customFieldController = customFieldController;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _jsUiActionsPresenter = jsUiActionsPresenter;
            _internetConnectionChecker = internetConnectionChecker;
            _l10NProvider = l10NProvider;
            _remoteSettingsController = remoteSettingsController;
            _prepareJsHelper = prepareJsHelper;
            _actionExecutionLogicFactory = actionExecutionLogicFactory;

            _jsBgActionsPresenter = jsBgActionsPresenter;
            // Created once and never replaced. Only its contents change, which is what the lock
            // protects.
            _customActionPresenterItems = new List<CustomActionPresenterItem>();

            // Key "create" with "Create" as the fallback text.
            _nameForCustomCreateAction = _l10NProvider.GetStringFor("create", "Create");
        }

        public event EventHandler<CustomActionPresenterItemArgs> CompleteCustomViewActionsDataEvent;
        /// <summary>
        /// For views whose mode has Rtl or ReferenceView set, a ParentCoId above zero becomes the
        /// custom object id of the JS environment. These properties should be set before a prepare.
        /// </summary>
        public int ParentCoId { get; set; }
        public int ParentCiId { get; set; }
        public IJsFieldData RelatedField { get; set; }

        /// <summary>
        /// Returns the buttons for one view and action type. The list can be empty when every
        /// action is filtered out and the built-in create button is not added.
        /// </summary>
        public IList<CustomActionPresenterItem> PrepareCustomViewActionsDataSync(
            int coId,
            int viewId,
            CustomActionViewMode viewMode,
            CustomActionType customActionType)
        {
            // Clear, Add and RemoveCustomActionOverride all mutate the shared list. Without the
            // lock, two overlapping async prepares could interleave their items or remove each
            // other's create button.
            lock (_prepareLock)
            {
                // The environment must exist before the permission checks, because
                // HasPermissionByName evaluates permission rules inside _js.
                BuildJsEnvironment(coId, viewId, viewMode, customActionType);
                _permissions = GetPermissionsBy(coId);

                _customActionPresenterItems.Clear();

                // The built-in create button is added only when the engine setting is below 2,
                // create is permitted and the action type is not MapView. Missing or failing
                // settings read as engine 1, so the button then appears. Its order is
                // int.MinValue, and its colour and flag are the same as for stored actions.
                if (GetCoEngine() < 2 && HasPermissionForCreate() && customActionType != CustomActionType.MapView)
                {
                    _customActionPresenterItems.Add(
                        new CustomActionPresenterItem(
                            IdForCustomCreateAction, AliasForCustomCreateAction, _nameForCustomCreateAction,
                            viewId, CustomViewActionCreateClick, ConditionForCustomCreateAction, int.MinValue,
                            CustomActionPresenterItemTypes.Phone, "#778899", false));
                }

                // The engine setting is read again here. Below 2, actions are sorted by ascending
                // Order, otherwise by descending Order. Example: orders 3, 1, 2 give 1, 2, 3 on
                // engine 1 and 3, 2, 1 on engine 2.
                var actions = (GetCoEngine() < 2
                    ? GetActions(coId).OrderBy(x => x.Order)
                    : GetActions(coId).OrderByDescending(x => x.Order)).ToList();

                // RTL create and edit actions move to the front and keep their sorted order; the
                // rest follow. Example: [a(1), rtl_edit(2), b(3), rtl_new(4)] becomes [rtl_edit,
                // rtl_new, a, b].
                var rtlAliases = new HashSet<string> { AliasForRtlCreateAction, AliasForRtlEditAction };
                var rtlActions = actions.Where(x => rtlAliases.Contains(x.Alias)).ToList();
                if (rtlActions.Count > 0)
                {
                    actions = rtlActions.Concat(actions.Where(x => !rtlAliases.Contains(x.Alias))).ToList();
                }

                foreach (var actionBean in actions)
                {
                    // Only actions of the requested type (for example HotBar or MapView) become
                    // buttons here.
                    if (actionBean.ActionType != customActionType)
                    {
                        continue;
                    }

                    // A Grid flag that is explicitly false skips the action, while a null ViewType
                    // or null Grid lets it pass. Because of short-circuiting, the JS condition is
                    // evaluated only for actions that pass the cheaper checks.
                    if (actionBean.ViewType?.Grid == false ||
                        IsNotAllowedByViewMode(actionBean, viewMode) ||
                        !HasPermissionByAlias(actionBean.Alias) ||
                        !_js.CalculateFunction(actionBean.Condition, false, false))
                    {
                        continue;
                    }

                    // When a stored action uses the built-in create alias, the built-in button is
                    // removed and the stored action is added in its place below. The built-in
                    // button was added before the loop, so this works wherever the stored action
                    // sorts.
                    RemoveCustomActionOverride(actionBean.Alias, AliasForCustomCreateAction);

                    // Example: action id 7 is looked up under "actions.7.name" for this object,
                    // with the stored Name as the fallback.
                    var customName = _l10NProvider.GetStringFor(coId, $"actions.{actionBean.Id}.name", actionBean.Name);
                    switch (actionBean.Alias)
                    {
                        // The RTL aliases get create and edit handlers only when the view mode has
                        // Rtl set. On other views they fall through to the general handler, and
                        // their icon then comes from the action's Icon instead of its alias.
                        case AliasForRtlCreateAction when viewMode?.Rtl == true:
                            _customActionPresenterItems.Add(
                                new CustomActionPresenterItem(
                                    actionBean.Id, actionBean.Alias, customName, viewId, CustomViewActionCreateClick,
                                    actionBean.Condition, actionBean.Order, GetActionType(actionBean.Alias),
                                    "#778899", false));
                            continue;
                        case AliasForRtlEditAction when viewMode?.Rtl == true:
                            _customActionPresenterItems.Add(
                                new CustomActionPresenterItem(
                                    actionBean.Id, actionBean.Alias, customName, viewId, CustomViewActionEditClick,
                                    actionBean.Condition, actionBean.Order, GetActionType(actionBean.Alias),
                                    "#778899", false));
                            continue;
                    }

                    // General actions run through CustomViewActionClick, and their icon type is
                    // cast from the action's Icon value.
                    _customActionPresenterItems.Add(
                        new CustomActionPresenterItem(
                            actionBean.Id, actionBean.Alias, customName, viewId, CustomViewActionClick,
                            actionBean.Condition, actionBean.Order, GetActionType(actionBean.Icon),
                            "#778899", false));
                }

                // A copy is returned so that callers can enumerate it while a later prepare clears
                // and refills the shared list.
                return _customActionPresenterItems.ToList();
            }
        }

        public void PrepareCustomViewActionsData(int coId, int viewId, CustomActionViewMode viewMode,
            CustomActionType customActionType)
        {
            // Runs on a pool thread, and the completion event is raised there too, so handlers
            // that touch UI must marshal to the UI thread themselves. Overlapping calls share _js.
            Task.Factory.StartNew(() =>
            {
                // If the build throws, the exception stays inside the task and the completion
                // event is not raised for that call.
                var items = PrepareCustomViewActionsDataSync(coId, viewId, viewMode, customActionType);
                RaiseCompleteCustomViewActionsDataEvent(new CustomActionPresenterItemArgs(items));
            });
        }

        /// <summary>
        /// A stored action that uses the built-in create alias also counts as the create action.
        /// The comparison is ordinal and case-sensitive.
        /// </summary>
        public bool IsCustomViewActionCreate(CustomActionPresenterItem item)
        {
            return AliasForCustomCreateAction.Equals(item.Alias);
        }

        /// <summary>
        /// Runs a hot-bar action for one record. The built-in create id skips the JS rebuild, so
        /// its permission check uses the _js and _permissions of the latest prepare. Every other id
        /// rebuilds the environment for this record before execution.
        /// </summary>
        public void HotButtonClick(
            int ciId,
            int coId,
            int actionId,
            int viewId,
            int parentCiId,
            int parentCoId,
            int parentFieldId,
            IJsFieldData[] jsFieldsData)
        {
            if (actionId == IdForCustomCreateAction)
            {
                CustomViewActionCreateClick(new CustomActionPresenterItemParams
                {
                    ActionId = actionId,
                    CoId = coId,
                    CiId = ciId,
                    ViewId = viewId,
                    ParentCoId = parentCoId,
                    ParentCiId = parentCiId,
                    ParentFieldId = parentFieldId,
                    ExecByType = ParametersForNetRequests.ExecByType.Hotbar.GetDescription()
                });
                return;
            }

            // Builds the environment as a main view of type HotBar. SetInstanceToJs then marks the
            // action as edit when ciId is above 0 and as create otherwise, and it overrides the
            // parent set from the ParentCoId and ParentCiId properties with the arguments.
            BuildJsEnvironment(coId, viewId, new CustomActionViewMode { MainView = true }, CustomActionType.HotBar);
            SetInstanceToJs(coId, ciId, parentCoId, parentCiId, jsFieldsData);
            // The given field data is sent again as the dynamic params of the request. List-button
            // clicks pass null instead, which becomes an empty list.
            CustomViewActionClick(new CustomActionPresenterItemParams
            {
                ActionId = actionId,
                CoId = coId,
                CiId = ciId,
                ViewId = viewId,
                ParentCoId = parentCoId,
                ParentCiId = parentCiId,
                ParentFieldId = parentFieldId,
                ExecByType = ParametersForNetRequests.ExecByType.Hotbar.GetDescription()
            }, jsFieldsData);
        }

        /// <summary>
        /// Each call creates a new environment and replaces _js; nothing is carried over from the
        /// previous one.
        /// </summary>
        private void BuildJsEnvironment(
            int coId,
            int viewId,
            CustomActionViewMode viewMode,
            CustomActionType customActionType = CustomActionType.HotBar)
        {
            // Wires UI and background callbacks so that scripts can open dialogs, forms and map
            // functions in the host. Example of the object id: an Rtl view with ParentCoId 5 and
            // coId 9 uses 5, and with ParentCoId 0 it uses 9. The UI type is "map" only for
            // MapView actions.
            var jsEnvironmentBuilderConfiguration = _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetAlert(_jsUiActionsPresenter.AlertAction)
                .SetConfirm(_jsUiActionsPresenter.ConfirmFunc)
                .SetPrompt(_jsUiActionsPresenter.PromptFunc)
                .SetGetAccurateCoordinates(_jsUiActionsPresenter.GetAccurateCoordinatesFunc)
                .SetAskActualCoordinates(_jsUiActionsPresenter.AskActualCoordinatesFunc)
                .SetQrBarcodeScannerFunc(_jsUiActionsPresenter.QrBarcodeScannerFunc)
                .SetSignatureFunc(_jsUiActionsPresenter.SignatureFunc)
                .SetOpenListDialogFunc(_jsUiActionsPresenter.OpenListDialogFunc)
                .SetOpenPickRecordDialogFunc(_jsUiActionsPresenter.OpenPickRecordDialogFunc)
                .SetOpenFormAndWaitResultFunc(_jsUiActionsPresenter.OpenFormAndWaitResultFunc)
                .SetGetMapViewCoordinates(_jsBgActionsPresenter.GetMapViewCoordinates)
                .SetGetMapMode(_jsBgActionsPresenter.GetMapMode)
                .SetSetMapMode(_jsBgActionsPresenter.SetMapMode)
                .SetCreateOnView(_jsBgActionsPresenter.CreateOnView)
                .SetOpenRecord(_jsBgActionsPresenter.OpenRecord)
                .SetCloseFormOnMap(_jsBgActionsPresenter.CloseFormOnMap)
                .SetOnClientBack(_jsBgActionsPresenter.GoBack)
                .SetCustomObjectId((viewMode?.Rtl == true || viewMode?.ReferenceView == true)
                    && ParentCoId > 0 ? ParentCoId : coId)
                .SetCreatedViewId(viewId)
                .SetUiType(customActionType == CustomActionType.MapView ? "map" : "view")
                .SetViewUiObject(coId, ParentCoId, ParentCiId, viewId, viewMode, RelatedField);

            // The parent is set from the properties right after the build, then the view aliases
            // are attached. A later SetInstanceToJs call may reset the parent.
            _js = _jsEnvironmentBuilder.Build(jsEnvironmentBuilderConfiguration);
            _js.SetParent(ParentCoId, ParentCiId);
            SetViewToJs(coId, viewId);
        }

        /// <summary>
        /// Any status other than NotReachable counts as connected, which decides the permission
        /// rule used for create.
        /// </summary>
        private bool IsInternetConnectionAvailable =>
            _internetConnectionChecker.RemoteHostStatus() != NetworkConnectionStatuses.NotReachable;

        /// <summary>
        /// The model alias and view alias are filled only when the object and view are found
        /// locally. Otherwise those fields keep the wrapper's defaults.
        /// </summary>
        private void SetViewToJs(int coId, int viewId)
        {
            var view = new JsViewWrapper();
            var coObjectBean = _customObjectController.GetCustomObjectBy(coId);
            if (coObjectBean != null)
            {
                view.modelAlias = coObjectBean.Alias;
            }

            CustomView entryBy = _customViewController.GetEntryBy(coId, viewId);
            if (entryBy != null)
            {
                view.alias = entryBy.Alias;
            }

            _js.SetView(view);
        }

        /// <summary>
        /// When the action lists view modes, the current mode must be one of them by the mode
        /// type's equality, and a null current mode rejects the action. Without a list, only the
        /// RTL rule applies.
        /// </summary>
        private bool IsNotAllowedByViewMode(CustomAction item, CustomActionViewMode viewMode)
        {
            if (item.ViewMode != null)
            {
                return viewMode == null
                       || !item.ViewMode.Contains(viewMode);
            }

            return IsNotAllowedForRtlPage(item.Alias, viewMode);
        }

        /// <summary>
        /// On Rtl views only the two RTL aliases pass, while a null mode or a mode without Rtl
        /// allows every alias. Example: Rtl true with alias "x" is not allowed; Rtl false with
        /// alias "x" is allowed.
        /// </summary>
        private bool IsNotAllowedForRtlPage(string alias, CustomActionViewMode viewMode)
        {
            return viewMode?.Rtl == true && !Equals(alias, AliasForRtlCreateAction)
                                         && !Equals(alias, AliasForRtlEditAction);
        }

        /// <summary>
        /// Local entries are used when present. Otherwise a single sync runs and the store is read
        /// again, and the result may still be empty, in which case every HasPermissionByName check
        /// passes.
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

        /// <summary>
        /// When the remote host is not reachable, both View and Create must pass; when it is
        /// reachable, only Create is checked.
        /// </summary>
        private bool HasPermissionForCreate()
        {
            if (!IsInternetConnectionAvailable)
            {
                return HasPermissionByName(PermissionNames.View.GetDescription())
                       && HasPermissionByName(PermissionNames.Create.GetDescription());
            }

            return HasPermissionByName(PermissionNames.Create.GetDescription());
        }

        /// <summary>
        /// An object with no entry for the action name is allowed. Otherwise only the first
        /// matching entry counts, and its Rule is evaluated in the current _js.
        /// </summary>
        private bool HasPermissionByName(string name)
        {
            var permission = _permissions.FirstOrDefault(x => x.Action == name);

            return permission == null || _js.CalculateFunction(permission.Rule, false, false);
        }

        /// <summary>
        /// Only the built-in create alias is gated here; every other alias passes.
        /// </summary>
        private bool HasPermissionByAlias(string alias)
        {
            return alias != AliasForCustomCreateAction || HasPermissionForCreate();
        }

        /// <summary>
        /// Same pattern as the permissions: read locally, and sync once only when nothing is
        /// stored.
        /// </summary>
        private IList<CustomAction> GetActions(int coId)
        {
            var entriesBy = _customActionController.GetEntriesBy(coId);
            if (entriesBy.Count > 0)
            {
                return entriesBy;
            }

            _customActionController.SyncForCoBySync(coId);
            return _customActionController.GetEntriesBy(coId);
        }

        /// <summary>
        /// Direct cast, so each icon value maps to the presenter type with the same underlying
        /// number.
        /// </summary>
        private CustomActionPresenterItemTypes GetActionType(CustomActionIcon icon)
        {
            return (CustomActionPresenterItemTypes)icon;
        }

        /// <summary>
        /// Alias-based icons are used only for RTL items. Any other alias maps to Phone.
        /// </summary>
        private CustomActionPresenterItemTypes GetActionType(string alias)
        {
            return alias switch
            {
                AliasForRtlCreateAction => CustomActionPresenterItemTypes.HsIconsNew,
                AliasForRtlEditAction => CustomActionPresenterItemTypes.HsIconsSave,
                _ => CustomActionPresenterItemTypes.Phone
            };
        }

        /// <summary>
        /// Does nothing unless the portal alias equals the custom alias. Otherwise it removes the
        /// first item with that alias, which is the built-in create button when it was added.
        /// </summary>
        private void RemoveCustomActionOverride(string portalActionAlias, string customActionAlias)
        {
            if (portalActionAlias != customActionAlias)
            {
                return;
            }

            var customCreateAction =
                _customActionPresenterItems.FirstOrDefault(x => x.Alias == customActionAlias);
            if (customCreateAction != null)
            {
                _customActionPresenterItems.Remove(customCreateAction);
            }
        }

        /// <summary>
        /// Field data passed in is used as is. Otherwise it is computed from the stored instance,
        /// and a missing instance yields an empty array.
        /// </summary>
        private void SetInstanceToJs(int coId, int ciId, int parentCoId, int parentCiId,
            IJsFieldData[] jsFieldsData = null)
        {
            _js.SetAction(ciId > 0 ? "edit" : "create");
            _js.SetInstance(coId, ciId, parentCoId, parentCiId, jsFieldsData ?? GetJsFieldData(coId, ciId));
            _js.SetParent(parentCoId, parentCiId);
        }

        /// <summary>
        /// Returns an empty array when the instance or the object's field list is missing.
        /// Otherwise the helper converts the instance values into JS field data.
        /// </summary>
        private IJsFieldData[] GetJsFieldData(int coId, int ciId)
        {
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);
            if (instance == null)
            {
                return new IJsFieldData[] { };
            }

            var fieldBeans = _customFieldController.GetCustomFields(coId);
            if (fieldBeans == null)
            {
                return new IJsFieldData[] { };
            }

            return _prepareJsHelper.CalculateJsData(instance, fieldBeans)
                .ToArray();
        }

        /// <summary>
        /// Overload bound to list buttons; it passes no field data, so the request carries an empty
        /// dynamic params list.
        /// </summary>
        private void CustomViewActionClick(CustomActionPresenterItemParams actionParams)
        {
            CustomViewActionClick(actionParams, null);
        }

        /// <summary>
        /// The spinner is shown on the calling thread and the work moves to a pool thread.
        /// CustomViewActionClickSync hides the spinner in its finally block on every path.
        /// </summary>
        private void CustomViewActionClick(CustomActionPresenterItemParams actionParams,
            IJsFieldData[] jsFieldsData)
        {
            ShowLoadSpinner();
            Task.Factory.StartNew(() => CustomViewActionClickSync(actionParams, jsFieldsData));
        }

        /// <summary>
        /// Order matters: the client script runs first and can stop the action, then the server
        /// execution runs, then the message is shown, then the redirect happens.
        /// </summary>
        private void CustomViewActionClickSync(CustomActionPresenterItemParams actionParams,
            IJsFieldData[] jsFieldsData)
        {
            try
            {
                var action = _customActionController.GetEntryBy(actionParams.CoId, actionParams.ActionId);

                if (!ExecuteClientPartForCustomAction(
                        actionParams.CoId,
                        actionParams.ViewId,
                        actionParams.ViewMode,
                        action))
                {
                    // The list was already rebuilt inside ExecuteClientPartForCustomAction; no
                    // request is sent.
                    Logger.Debug("ExecuteClientPartForCustomAction return false");
                    return;
                }

                // A new execution logic is created for each click and is given the current _js
                // along with the request parameters.
                var actionExecutionLogic = _actionExecutionLogicFactory.Create();
                // A ParentFieldId of 0 or below is sent as null. Example: 0 becomes null and 12
                // stays 12. ui_params are read from the script context after the client part has
                // run.
                var actionResult = actionExecutionLogic.Execute(
                    _js,
                    action,
                    new ParametersForNetRequests.InstanceActionExecution
                    {
                        CoId = actionParams.CoId,
                        CiId = actionParams.CiId,
                        ActionId = actionParams.ActionId,
                        ViewId = actionParams.ViewId,
                        ParentCoId = actionParams.ParentCoId,
                        ParentCiId = actionParams.ParentCiId,
                        ParentFieldId = actionParams.ParentFieldId <= 0 ? null : actionParams.ParentFieldId,
                        DynamicParams = GetRequestDynamicParam(jsFieldsData),
                        UiParams = GetUiParams(),
                        ExecBy = GetExecBy(actionParams)
                    });

                ShowMessageFrom(actionResult);

                RedirectBy(actionResult);
            }
            catch (Exception ex)
            {
                // Any failure, including a JSON error while redirecting, is logged and the view
                // reloads.
                Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                ReloadView?.Invoke();
            }
            finally
            {
                HideSpinner();
            }
        }

        /// <summary>
        /// Nothing is shown when there is no message or no value. A missing type defaults to
        /// "info".
        /// </summary>
        private void ShowMessageFrom(CustomActionResult actionResult)
        {
            if (actionResult.Message?.Value == null)
            {
                return;
            }

            var messageType = actionResult.Message.Type ?? "info";
            ShowMessage?.Invoke(actionResult.Message.Value, messageType);
        }

        /// <summary>
        /// Target values are compared case-sensitively: "form" opens a form, "view" opens a view,
        /// "none" or null reload the view, and anything else shows a localized lock message.
        /// Example: "tab" gives "Unknown target 'tab'".
        /// </summary>
        private void RedirectBy(CustomActionResult actionResult)
        {
            if (actionResult.Target == "form")
            {
                if (!String.IsNullOrEmpty(actionResult.Options))
                {
                    // Options must be a JSON object of string values. If it cannot be read that
                    // way, the exception reaches the catch in CustomViewActionClickSync, and the
                    // view is reloaded.
                    var options = JsonConvert.DeserializeObject<Dictionary<string, string>>(actionResult.Options);
                    if (options.ContainsKey("popup") && options.TryGetValue("popup", out var popupValue)
                        && popupValue.Equals("preview"))
                    {
                        // Only a popup value of exactly "preview" opens the popup; every other
                        // case falls through to OpenForm.
                        OpenFormPopup?.Invoke(actionResult.CoId, actionResult.Instance.CiId, actionResult.ViewId,
                            actionResult.Instance, false);
                        return;
                    }
                }

                OpenForm?.Invoke(actionResult.CoId, actionResult.Instance.CiId, actionResult.ViewId,
                    actionResult.Instance);
                return;
            }

            if (actionResult.Target == "view")
            {
                OnActionResultViewReceived(
                    actionResult.CoId,
                    actionResult.ViewId,
                    actionResult.Conditions,
                    actionResult.Options,
                    actionResult.MapLayers,
                    actionResult.MapMode,
                    actionResult.MapRecord,
                    actionResult.FormMode
                );
                return;
            }

            if (actionResult.Target == "none" || actionResult.Target == null)
            {
                ReloadView?.Invoke();
                return;
            }

            ShowLockMessage?.Invoke(
                string.Format(
                    _l10NProvider.GetStringFor("unknown_target", "Unknown target '{0}'"),
                    actionResult.Target ?? "null"
                )
            );
        }

        /// <summary>
        /// Missing settings, a null CoEngine or any exception all give 1. This keeps the built-in
        /// create button and ascending order.
        /// </summary>
        private float GetCoEngine()
        {
            try
            {
                return _remoteSettingsController.GetRemoteSettings()?.CoEngine ?? 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns true to go on to server execution. A null action, an empty script or a script
        /// equal to "true" needs no JS. Otherwise the script runs, and a false result or a
        /// ClientOnly action rebuilds the action list and stops.
        /// </summary>
        private bool ExecuteClientPartForCustomAction(
            int coId,
            int viewId,
            CustomActionViewMode viewMode,
            CustomAction action)
        {
            if (action == null || string.IsNullOrEmpty(action.Script)
                               || string.Equals(action.Script.ToLower(), ConditionForCustomCreateAction))
            {
                return true;
            }

            // The script is wrapped in a function that returns true after its last statement, so
            // only an explicit early "return false" makes it fail. Example: "if (x) return false"
            // with x true stops the action.
            var customActionFunction = "customAction = function() {\n" + action.Script +
                                       "; \nreturn true;}; customAction();";
            if (!_js.CalculateFunction(customActionFunction, false, true) || action.ClientOnly)
            {
                InvalidateActions(coId, viewId, viewMode, action.ActionType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the buttons asynchronously and raises the completion event, so condition
        /// changes made by the script take effect. This rebuild replaces _js.
        /// </summary>
        private void InvalidateActions(int coId, int viewId, CustomActionViewMode viewMode,
            CustomActionType customActionType)
        {
            Logger.Debug("Start invalidate view actions");
            PrepareCustomViewActionsData(coId, viewId, viewMode, customActionType);
        }

        /// <summary>
        /// A null field array yields an empty list rather than null, so the request always carries
        /// a list.
        /// </summary>
        private IList<RequestDynamicParam> GetRequestDynamicParam(IJsFieldData[] jsFieldsData)
        {
            var dynamicParams = jsFieldsData?.Select(item => new RequestDynamicParam
            {
                Id = item.id,
                Alias = item.alias,
                Value = GetTypedValue(item),
                VisibleValue = $"{item.visibleValue}",
                Type = item.type
            }).ToList();

            dynamicParams ??= new List<RequestDynamicParam>();

            return dynamicParams;
        }

        /// <summary>
        /// Преобразует значения в JsFieldData в типизированные для сериализации в requestBody
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private object GetTypedValue(IJsFieldData item)
        {
            // Empty Date and Select values fall out of the switch and are sent unchanged. Colors
            // are always converted, even when empty.
            switch (item.type)
            {
                case CustomFieldType.Date:
                    if (string.IsNullOrEmpty($"{item.value}"))
                        break;
                    try
                    {
                        // A DateTime is formatted directly, and any other value is parsed from its
                        // text first. A parse failure is logged, and the raw value is sent.
                        return (item.value switch
                                {
                                    // JInt преобразует в double, потом в дату. Надо сначала в формат нашего сервера вернуть 
                                    DateTime dateTime => dateTime,
                                    _ => $"{item.value}".ToDateTime()
                                }).ToZenralixFormatString();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message + " " + e.StackTrace, e);
                        return item.value;
                    }
                case CustomFieldType.Select:
                    if (string.IsNullOrEmpty($"{item.value}"))
                        break;
                    // Only a field that is an array field with Multiselect set sends a string
                    // array. A single select, or a field that is not found, sends the raw value.
                    if (_customFieldController.GetModel().GetCustomFieldBy(item.coId, item.id) is not
                            ICustomFieldArray { Multiselect: true })
                        return item.value;
                    return $"{item.value}".ToStringArray();
                case CustomFieldType.Colors:
                    return $"{item.value}".ToNumericArray();
            }

            return item.value;
        }

        /// <summary>
        /// Runs "return p.ui_params;" in the current environment. An object result is serialized as
        /// compact JSON using the double format converter, and any other result gives null.
        /// </summary>
        private string GetUiParams()
        {
            _js.Execute("return p.ui_params;", true, true);
            ExpandoObject completionValue = _js.GetCompletionValue() as ExpandoObject;
            if (completionValue != null)
            {
                var dictionary = new Dictionary<string, object>(completionValue);
                JsonConverter[] converters = {
                    new Interfaces.Components.Globals.Converters.DoubleFormatConverter()
                };
                return JsonConvert.SerializeObject(dictionary, Formatting.None, converters);
            }

            return null;
        }

        /// <summary>
        /// A FormId of 0 or below gives no parent. Example: FormId 3 gives a parent with Id 3 and
        /// Type "form".
        /// </summary>
        private static ParametersForNetRequests.ExecBy GetExecBy(CustomActionPresenterItemParams actionParams)
        {
            return new ParametersForNetRequests.ExecBy
            {
                Type = actionParams.ExecByType,
                Parent = actionParams.FormId <= 0
                    ? null
                    : new ParametersForNetRequests.ExecByParent
                    {
                        Id = actionParams.FormId,
                        Type = "form"
                    }
            };
        }

        /// <summary>
        /// Parameters are ignored; the host switches the current form into edit mode.
        /// </summary>
        private void CustomViewActionEditClick(CustomActionPresenterItemParams actionParams)
        {
            SwitchToEditMode?.Invoke();
        }

        /// <summary>
        /// The permission check runs on the calling thread against the latest prepare's state. A
        /// null CiId is looked up as int.MinValue, and when the lookup returns null, a local
        /// instance is created for the view and parent. The spinner is hidden before OpenForm,
        /// which is invoked on the pool thread.
        /// </summary>
        private void CustomViewActionCreateClick(CustomActionPresenterItemParams actionParams)
        {
            ShowLoadSpinner();
            Logger.Debug($"CustomViewActionCreateClick: coId=[{actionParams.CoId}], ciId=[{actionParams.CiId}], " +
                         $"viewId=[{actionParams.ViewId}]");
            if (HasPermissionForCreate())
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var customInstance = _customInstanceController.GetInstanceBy(actionParams.CoId,
                                                 actionParams.CiId ?? int.MinValue)
                                             ?? _customInstanceController.CreateLocalInstance(actionParams.CoId,
                                                 actionParams.ViewId, actionParams.ParentCoId,
                                                 actionParams.ParentCiId);
                        Logger.Debug("CustomViewActionCreateClick: Get OR Create local instance: " +
                                     $"ciId=[{customInstance.Id}], coId=[{actionParams.CoId}], viewId=[{actionParams.ViewId}]");
                        HideSpinner();
                        OpenForm(actionParams.CoId, customInstance.CiId, actionParams.ViewId, customInstance);
                    }
                    catch (Exception ex)
                    {
                        HideSpinner();
                        Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    }
                });
                return;
            }

            HideSpinner();
            // Without permission, nothing is loaded or created; the user sees a localized message.
            ShowLockMessage(_l10NProvider.GetStringFor("no_permission_for_action",
                "You have no permission to execute the action"));
        }

        /// <summary>
        /// Picks the host callback by the type of the stored target view. A view that is not found
        /// locally shows a localized message instead.
        /// </summary>
        private void OnActionResultViewReceived(
            int coId,
            int viewId,
            string conditions,
            string options,
            string mapLayers,
            string mapMode,
            int mapRecord,
            FormModes formMode)
        {
            var entryBy = _customViewController.GetEntryBy(coId, viewId);
            if (entryBy == null)
            {
                Logger.Debug($"Action result view not found, id: {viewId}");
                ShowLockMessage(_l10NProvider.GetStringFor("view_not_found", "View not found"));
                return;
            }

            if (entryBy.ViewType == CustomViewType.Map)
            {
                OpenMapView(coId, viewId, conditions, mapLayers, mapMode, mapRecord, formMode);
            }
            else if (entryBy.ViewType == CustomViewType.Dashboard)
            {
                // Example: embedded_to {"model":"m","record_id":"4"} gives the id of object "m" (0
                // if it is unknown) and record 4. A missing record_id gives 0, and -1 is passed as
                // the last argument.
                var embeddedTo = GetEmbeddedTo(options);
                string model = embeddedTo.TryGetValue("model", out var modelValue) ? $"{modelValue}" : string.Empty;
                int coIdDw = _customObjectController.GetCustomObjectBy(model)?.Id ?? 0;
                int recordId = embeddedTo.TryGetValue("record_id", out var recordIdValue)
                    ? $"{recordIdValue}".ToNumeric() : 0;
                int conId = -1;
                OpenMapCo2View(coId, viewId, coIdDw, recordId, conId);
            }
            else
            {
                OpenView(coId, viewId, conditions);
            }
        }

        /// <summary>
        /// Reads the nested embedded_to object from the options JSON. Any parse error or a missing
        /// embedded_to key is logged and yields an empty dictionary, so callers never get null.
        /// </summary>
        private IDictionary<string, object> GetEmbeddedTo(string optionsJson)
        {
            try
            {
                var options = JsonConvert.DeserializeObject<Dictionary<string, object>>(optionsJson)
                              ?? new Dictionary<string, object>();
                // The nested value is turned back into JSON text and parsed again into a flat
                // dictionary; a null value parses as an empty string.
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(options["embedded_to"]?.ToString() ??
                                                                                 string.Empty) ??
                       new Dictionary<string, object>();
            }
            catch (Exception ex)
            {
                Logger.Error($"GetEmbeddedTo({optionsJson}]) throws {ex.Message} {ex.StackTrace}", ex);
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Handlers run on the thread that finished the prepare, which is a pool thread for the
        /// async variant.
        /// </summary>
        private void RaiseCompleteCustomViewActionsDataEvent(CustomActionPresenterItemArgs args)
        {
            CompleteCustomViewActionsDataEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Default OpenForm callback; it only logs the arguments.
        /// </summary>
        private static void NullAction(int coId, int ciId, int viewId, CustomInstance instance)
        {
            Logger.Debug($"NullAction for coId={coId}, ciId={ciId}, viewId={viewId}");
        }

        /// <summary>
        /// Default OpenFormPopup callback; it only logs the arguments.
        /// </summary>
        private static void NullAction(int coId, int ciId, int viewId, CustomInstance instance, bool readOnly)
        {
            Logger.Debug($"NullAction for coId={coId}, ciId={ciId}, viewId={viewId}, readOnly={readOnly}");
        }

        /// <summary>
        /// Default OpenMapView callback; it only logs that it was called.
        /// </summary>
        private static void NullAction(int arg1, int arg2, string arg3, string arg4, string arg5, int arg6,
            FormModes arg7)
        {
            Logger.Debug("NullAction for OpenMapView");
        }
    }
}
