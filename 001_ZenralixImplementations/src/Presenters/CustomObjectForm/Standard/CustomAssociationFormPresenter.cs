/*
 * Extends the standard custom-object form presenter with a single association operation backed by
 * a geo JSON business logic. The constructor forwards every form dependency unchanged to the base
 * presenter and keeps only the geo JSON logic for itself. Associate copies its three integer
 * identifiers into an AssociatableRecord and passes it to that logic's AssociateSelectedWith on a
 * background task, so the caller never waits for the association to finish.
 */
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard;

/// <summary>
/// Inherits all form loading, editing, saving and action handling from CustomObjectFormPresenter
/// and adds only Associate, which is exposed through ICustomAssociationFormPresenter.
/// </summary>
public class CustomAssociationFormPresenter : CustomObjectFormPresenter, ICustomAssociationFormPresenter
{
    /// <summary>
    /// Set once in the constructor and only read by Associate.
    /// </summary>
    private readonly IGeoJsonBusinessLogic _businessLogic;

    /// <summary>
    /// The parameter list mirrors the base constructor's, plus businessLogic between
    /// serverTimeProvider and remoteSettingsController; that one is not forwarded, so the base call
    /// must list the remaining arguments in the base's own order, skipping it.
    /// </summary>
    public CustomAssociationFormPresenter(
        ICustomObjectController customObjectController,
        ICustomFormController customFormController,
        ICustomInstanceController customInstanceController,
        ICacheLogic fieldsCache,
        ICustomUiRuleController customUiRuleController,
        ICustomInstanceNotificationController notificationController,
        ICustomViewController customViewController,
        ICustomPermissionController customPermissionController,
        IUserProfileController userProfileController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IJsUiActionsPresenter jsUiActionsPresenter,
        IJsBgActionsPresenter jsBgActionsPresenter,
        ICustomObjectFormPresenterData formData,
        ICustomObjectFormSendOperation coFormSendOperation,
        ICustomObjectFormEnterValueOperation coFormEnterValueOperation,
        ICustomObjectCreateAttachmentOperation coCreateAttachmentOperation,
        ICustomObjectDeleteAttachmentOperation coDeleteAttachmentOperation,
        ICustomObjectCreateCommentOperation coCreateCommentOperation,
        ICustomObjectFormDeleteOperation coFormDeleteOperation,
        ICustomObjectFormSaveOperation coFormSaveOperation,
        ICustomObjectFormRelatedOperation coFormRelatedOperation,
        ICustomObjectFormActionsPresenterExtended coFormActionsPresenter,
        IMakeCustomAttachmentsItemsOperation makeCustomAttachmentsItemsOperation,
        IL10NProvider l10NProvider,
        IPresaveInstanceResource presaveInstanceResource,
        ICustomInstanceViewController instanceViewController,
        IInternetConnectionChecker internetConnectionChecker,
        IServerTimeProviderReadOnly serverTimeProvider,
        IGeoJsonBusinessLogic businessLogic,
        IRemoteSettingsController remoteSettingsController,
        IAccessScriptChecker accessScriptChecker,
        IJsConverter jsConverter,
        ICustomInstanceConditionFactory instanceConditionFactory,
        IFilterCalculationService filterCalculationService,
        ICustomFilterController filterController,
        IStorageManager storageManager,
        IFormItemsFactoryCreator formItemsFactoryCreator) :
        base(customObjectController, customFormController, customInstanceController, fieldsCache, customUiRuleController,
            notificationController, customViewController, customPermissionController, userProfileController,
            jsEnvironmentBuilder, jsUiActionsPresenter, jsBgActionsPresenter, formData, coFormSendOperation,
            coFormEnterValueOperation, coCreateAttachmentOperation, coDeleteAttachmentOperation,
            coCreateCommentOperation, coFormDeleteOperation, coFormSaveOperation, coFormRelatedOperation,
            coFormActionsPresenter, makeCustomAttachmentsItemsOperation, l10NProvider, presaveInstanceResource,
            instanceViewController, internetConnectionChecker, serverTimeProvider, remoteSettingsController, accessScriptChecker, jsConverter, instanceConditionFactory, filterCalculationService,
            filterController, storageManager, formItemsFactoryCreator)
    {
        // The field is assigned only after the base constructor has returned, so code running
        // during base construction sees it as null.
        _businessLogic = businessLogic;
    }

    /// <summary>
    /// Returns as soon as the task is queued, before AssociateSelectedWith runs; the caller gets no
    /// completion signal and no result from the association.
    /// </summary>
    public void Associate(int coId, int ciId, int fieldId)
    {
        // StartNew schedules the lambda on the default task scheduler and the returned Task is not
        // kept, so any exception thrown by the business logic surfaces only on that task and never
        // reaches the caller of Associate.
        Task.Factory.StartNew(() =>
        {
            // The lambda captures the three arguments by value. For example, Associate(12, 345, 7)
            // sends a record with AssociatedCoId 12, AssociatedCiId 345 and FieldId 7; no range or
            // existence check is made on any of them before the call.
            _businessLogic.AssociateSelectedWith(new AssociatableRecord
            {
                AssociatedCoId = coId,
                AssociatedCiId = ciId,
                FieldId = fieldId
            });
        });
    }
}
