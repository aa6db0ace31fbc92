/*
 * Passes a picked record to the GeoJSON business logic as the target of an association. The
 * constructor hands every dependency except the business logic to CustomViewPresenterStandard,
 * which supplies list building, filtering and actions; this class adds only the selection handler.
 * OnSelected packs the object id, instance id and field id it receives into an AssociatableRecord
 * and hands it to AssociateSelectedWith. It does no lookup, validation, permission check or
 * callback of its own.
 */
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard;

/// <summary>
/// Custom association view presenter implementation
/// </summary>
public class CustomAssociationViewPresenterStandard(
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
        notificationController: notificationController), ICustomAssociationViewPresenter
{
    // Held locally because the base constructor does not receive the business logic; OnSelected is
    // its only use here.
    private readonly IGeoJsonBusinessLogic _businessLogic = businessLogic;

    #region Common

    // Unlike the association type presenter, this handler gets the field id from its caller rather
    // than reading it from the instance. It checks no permissions and reports no errors.
    public void OnSelected(int coId, int ciId, int fieldId)
    {
        // A new record is built on each call, with the three arguments mapped one-to-one onto
        // AssociatedCoId, AssociatedCiId and FieldId. Nothing is returned to the caller, so the
        // outcome rests entirely with AssociateSelectedWith.
        _businessLogic.AssociateSelectedWith(new AssociatableRecord
        {
            AssociatedCoId = coId,
            AssociatedCiId = ciId,
            FieldId = fieldId,
        });
    }

    #endregion
}
