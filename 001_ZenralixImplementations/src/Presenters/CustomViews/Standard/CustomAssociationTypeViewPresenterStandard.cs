/*
 * Lists records for choosing an association type, keeps only rows whose type matches a point/link
 * flag, and on selection either opens an existing association or creates a new association form.
 * The four-argument RequestToBuildViewData stores the flag that IsSuitAdditionalFilter compares
 * against each instance's type field, so that overload must be called before rows are filtered.
 * OnSelected reads a model id and a field id from the selected instance, checks the create or
 * update permission for the model id, and reports through the three callback properties.
 * Permission checks read stored entries, sync once if there are none, and evaluate the matching
 * entry's rule as a script.
 */
using System;
using System.Linq;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard;

/// <summary>
/// Custom association type view presenter implementation
/// </summary>
public class CustomAssociationTypeViewPresenterStandard(
    ICustomViewActionsPresenter viewActionsPresenter,
    ICustomViewController viewController,
    ICustomObjectController objectController,
    ICustomLayoutController layoutController,
    ICustomInstanceViewController instanceViewController,
    ICustomInstanceController instanceController,
    IPresaveInstanceResource snapshotInstanceResource,
    IL10NProvider l10NProvider,
    ICustomPermissionController permissionController,
    ICustomAppearanceController appearanceController,
    ICustomInstanceNotificationController notificationController,
    ICustomActionController actionController,
    ICustomFilterController filterController,
    IPeriodicSyncWorker periodicSyncWorker,
    IFilterCalculationService filterCalculationService,
    IServerTimeProviderReadOnly serverTimeProvider,
    IInternetConnectionChecker internetConnectionChecker,
    IRemoteSettingsController remoteSettingsController,
    ISearchBehaviourSettings searchBehaviourSettings,
    ICustomViewEnterValueOperation enterValueOperation,
    ICustomViewSendOperation sendOperation,
    IJsEnvironmentBuilder jsEnvironmentBuilder,
    IGeoJsonBusinessLogic businessLogic,
    IJsUiActionsPresenter jsUiActionsPresenter,
    IJsBgActionsPresenter jsBgActionsPresenter,
    ISubmittedCustomInstancesManager submittedManager,
    ICustomInstanceConditionFactory instanceConditionFactory,
    IPrepareJsHelper prepareJsHelper,
    ICacheLogic cacheLogic)
    : CustomViewPresenterStandard(
        viewActionsPresenter: viewActionsPresenter,
        viewController: viewController,
        objectController: objectController,
        layoutController: layoutController,
        instanceViewController: instanceViewController,
        instanceController: instanceController,
        snapshotInstanceResource: snapshotInstanceResource,
        l10NProvider: l10NProvider,
        permissionController: permissionController,
        appearanceController: appearanceController,
        actionController: actionController,
        filterController: filterController,
        periodicSyncWorker: periodicSyncWorker,
        filterCalculationService: filterCalculationService,
        serverTimeProvider: serverTimeProvider,
        internetConnectionChecker: internetConnectionChecker,
        remoteSettingsController: remoteSettingsController,
        searchBehaviourSettings: searchBehaviourSettings,
        enterValueOperation: enterValueOperation,
        sendOperation: sendOperation,
        jsEnvironmentBuilder: jsEnvironmentBuilder,
        jsUiActionsPresenter: jsUiActionsPresenter,
        jsBgActionsPresenter: jsBgActionsPresenter,
        submittedManager: submittedManager,
        instanceConditionFactory: instanceConditionFactory,
        prepareJsHelper: prepareJsHelper,
        fieldsCache: cacheLogic,
        notificationController: notificationController), ICustomAssociationTypeViewPresenter
{
    // Alias of the array field whose value, "point" or "link", decides whether a row passes
    // IsSuitAdditionalFilter.
    private const string GeoJsonTypeAlias = "geo_json_type";

    // Alias of the reference field that holds the model id; that id becomes the object id for
    // permission checks and is passed to the callbacks.
    private const string ModelIdAlias = "model_id";

    // Alias of the reference field that holds the field id passed to CreateAssociationForm and to
    // the callbacks.
    private const string FieldIdAlias = "field_id";

    // Shared by all instances of this presenter; used only on the error paths of OnSelected.
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomAssociationTypeViewPresenterStandard>();

    // Kept here because the base constructor does not receive the GeoJSON business logic;
    // OnSelected uses it to create association forms.
    private readonly IGeoJsonBusinessLogic _businessLogic = businessLogic;

    // Set by the four-argument RequestToBuildViewData and read on every IsSuitAdditionalFilter
    // call; it starts as false, so without that call only "link" rows pass.
    private bool _isPoint;

    #region Common

    /// <inheritdoc />
    public Action<int, int> OpenAssociation { get; set; }

    /// <inheritdoc />
    public Action<int, int, int> OpenAssociationForm { get; set; }

    /// <inheritdoc />
    public Action<string> ExitWithError { get; set; }

    /// <inheritdoc />
    public void RequestToBuildViewData(int coId, int viewId, string conditions, bool isPoint)
    {
        // Stored before delegating so that any filtering the base overload triggers sees the new
        // value.
        _isPoint = isPoint;
        RequestToBuildViewData(coId, viewId, conditions, null);
    }

    /// <inheritdoc />
    public void OnSelected(int coId, int ciId, bool addNew)
    {
        // The instance is looked up with the coId argument, but the field definitions below are
        // resolved against the presenter's _coId. Each failed step logs, shows the same text to
        // the user and returns without invoking any callback.
        var instance = _instanceController.GetInstanceBy(coId, ciId);
        if (instance is null)
        {
            Logger.Error($"Instance with id = {ciId} and coId = {coId} is not found");
            ShowErrorMessage($"Instance with id = {ciId} and coId = {coId} is not found");

            return;
        }

        // The as cast turns both a missing alias and a field that is not a reference into null.
        var modelIdField = GetFieldSafe(_coId, ModelIdAlias) as ICustomFieldReference;
        if (modelIdField is null)
        {
            Logger.Error("Field 'model_id' is not found");
            ShowErrorMessage("Field 'model_id' is not found");

            return;
        }

        // If DynamicParams is null, the null-conditional makes modelIdParam null and the error
        // branch below runs.
        var modelIdParam = instance
            .DynamicParams
            ?.FirstOrDefault(x => x.Id == modelIdField.Id);
        if (modelIdParam is null)
        {
            Logger.Error($"Instance with id = {ciId} and coId = {coId} doesn't have " +
                        $"field with id = {modelIdField.Id}");
            ShowErrorMessage($"Instance with id = {ciId} and coId = {coId} doesn't have " +
                             $"field with id = {modelIdField.Id}");

            return;
        }

        // An empty Value falls back to the default value's Id, or -1 if there is no default. For
        // example, Value "" with no default gives -1 and fails the check below, while Value "42"
        // is parsed by ToNumeric.
        var modelId = string.IsNullOrEmpty(modelIdParam.Value)
            ? modelIdParam.DefaultValue?.Id ?? -1
            : modelIdParam.Value.ToNumeric();
        // Zero and negative ids are rejected, which includes the -1 fallback.
        if (modelId <= 0)
        {
            Logger.Error($"Instance with id = {ciId} and coId = {coId} has empty " +
                        $"field with id = {modelIdField.Id}");
            ShowErrorMessage($"Instance with id = {ciId} and coId = {coId} has empty " +
                             $"field with id = {modelIdField.Id}");

            return;
        }

        // Resolved the same way as model_id: a missing field or a non-reference field gives null.
        var fieldIdField = GetFieldSafe(_coId, FieldIdAlias) as ICustomFieldReference;
        if (fieldIdField is null)
        {
            Logger.Error("Field 'field_id' is not found");
            ShowErrorMessage("Field 'field_id' is not found");

            return;
        }

        var fieldIdParam = instance
            .DynamicParams
            ?.FirstOrDefault(x => x.Id == fieldIdField.Id);
        if (fieldIdParam is null)
        {
            Logger.Error($"Instance with id = {ciId} and coId = {coId} doesn't have " +
                        $"field with id = {fieldIdField.Id}");
            ShowErrorMessage($"Instance with id = {ciId} and coId = {coId} doesn't have " +
                             $"field with id = {fieldIdField.Id}");

            return;
        }

        // Follows the same fallback rule as modelId: an empty Value uses DefaultValue.Id,
        // otherwise -1.
        var fieldIdValue = string.IsNullOrEmpty(fieldIdParam.Value)
            ? fieldIdParam.DefaultValue?.Id ?? -1
            : fieldIdParam.Value.ToNumeric();
        if (fieldIdValue <= 0)
        {
            Logger.Error($"Instance with id = {ciId} and coId = {coId} has empty " +
                        $"field with id = {fieldIdField.Id}");
            ShowErrorMessage($"Instance with id = {ciId} and coId = {coId} has empty " +
                             $"field with id = {fieldIdField.Id}");

            return;
        }

        // Because && binds tighter than ||, this reads as (addNew and no create right) or (not
        // addNew and no update right). The model id, not the view's object id, is the object whose
        // permission is checked.
        if (addNew && !HasPermissionOnCreate(modelId) || !addNew && !HasPermissionOnUpdate(modelId))
        {
            var message = "";
            if (addNew)
            {
                message = _l10NProvider.GetStringFor("no_permission_on_create_err_msg",
                    "You don’t have permission to create record for this object type. Please contact system administrator to extend your permissions");
            }
            else
            {
                message = _l10NProvider.GetStringFor("no_permission_on_update_err_msg",
                    "You don’t have permission to update record for this object type. Please contact system administrator to extend your permissions");
            }

            // A denied permission goes through ExitWithError, whereas the data errors above use
            // ShowErrorMessage.
            ExitWithError?.Invoke(message);

            return;
        }

        if (addNew)
        {
            // The returned form id is used only when operationError reports no error; otherwise
            // its Message is passed to ExitWithError.
            var associationFormId = _businessLogic.CreateAssociationForm(modelId, fieldIdValue, out var operationError);
            if (!operationError.IsError)
            {
                OpenAssociationForm?.Invoke(modelId, associationFormId, fieldIdValue);
            }
            else
            {
                ExitWithError?.Invoke(operationError.Message);
            }
        }
        else
        {
            // Opening an existing association creates no form, so only the model id and field id
            // are sent.
            OpenAssociation?.Invoke(modelId, fieldIdValue);
        }
    }

    #endregion

    // Extra row filter applied on top of the base filtering. An instance passes only when its type
    // value matches the stored flag: "point" with _isPoint true, or "link" with _isPoint false.
    // Missing params, a missing or non-array type field, and any other value all reject the row.
    protected override bool IsSuitAdditionalFilter(CustomInstance instance)
    {
        if (instance?.DynamicParams is null || instance.DynamicParams.Count == 0)
        {
            return false;
        }

        var typeField = GetFieldSafe(_coId, GeoJsonTypeAlias) as ICustomFieldArray;
        if (typeField is null)
        {
            return false;
        }

        var typeParam = instance
            .DynamicParams
            .FirstOrDefault(x => x.Id == typeField.Id);
        if (typeParam is null)
        {
            return false;
        }

        // Calling Equals on the literal makes the test case-sensitive and lets a null Value simply
        // fail both tests.
        return "point".Equals(typeParam.Value) && _isPoint ||
               "link".Equals(typeParam.Value) && !_isPoint;
    }

    private bool HasPermissionOnCreate(int coId)
    {
        return HasPermission(permissionName: PermissionNames.Create, coId);
    }

    private bool HasPermissionOnUpdate(int coId)
    {
        return HasPermission(permissionName: PermissionNames.Update, coId);
    }

    // An empty local list triggers one sync from time zero and a re-read. The method returns true
    // when no entry's Action equals the permission's description; otherwise it returns the result
    // of that entry's rule.
    private bool HasPermission(PermissionNames permissionName, int coId)
    {
        var permission = _permissionController.GetEntriesBy(coId: coId);
        if (permission.Count == 0)
        {
            _permissionController.SyncForCoBySync(coId: coId, timeOfLastSync: 0);
            permission = _permissionController.GetEntriesBy(coId: coId);
        }

        // The pattern "is not { } element" matches when FirstOrDefault returns null, so a missing
        // entry short-circuits to true. Only the first matching entry's Rule is evaluated.
        return permission?.FirstOrDefault(predicate: x => x.Action.Equals(permissionName.GetDescription()))
                   is not { } element
               || CalculateScript(coId, element.Rule);
    }

    // Literal rules skip the JS engine: "true" and "" give true and "false" gives false, in any
    // letter case because of ToLower. Any other text runs as a function in a fresh environment
    // scoped to coId with UI type "view". The "is var" pattern always matches; it only names the
    // configured builder so that it can be passed to Build.
    private bool CalculateScript(int coId, string script)
        => script.ToLower() switch
        {
            "true" or "" => true,
            "false" => false,
            _ => _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(coId)
                .SetUiType("view") is var builder
                && _jsEnvironmentBuilder
                    .Build(builder)
                    .CalculateFunction(script, false, false),
        };
}
