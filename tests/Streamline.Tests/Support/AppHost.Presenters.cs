using Zenralix.Implementations.Presenters.CustomAttachmentsItemsOperations.Standard;
using Zenralix.Implementations.Presenters.CustomObjectForm.Standard;
using Zenralix.Implementations.Presenters.CustomObjectFormActions.Standard;
using Zenralix.Implementations.Presenters.CustomViewActions.Standard;
using Zenralix.Implementations.Presenters.CustomViews.Standard;
using Zenralix.Implementations.Presenters.JsBgActions.Standard;
using Zenralix.Implementations.Presenters.JsUiActions.Standard;
using Zenralix.Implementations.Presenters.Settings.Standard;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers;
using Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.Settings;

namespace Streamline.Tests.Support;

internal sealed partial class AppHost
{
    /// <summary>
    /// The view-list and record-form part of StreamlineBuilder's presenters, in its order: the
    /// settings presenter (the attachments operation reads it), the view presenters with their
    /// enter-value, send and action presenters, the form presenter with its data, operations and
    /// actions, the attachments items, the JS UI and background presenters and the enter-value
    /// validator.
    /// </summary>
    private static void BindViewPresenters(IDependencyInjection instance)
    {
        instance.AddBinding(typeof(ISettingsPresenter), typeof(SettingsPresenterStandard));
        instance.AddBinding(typeof(ICustomViewPresenter), typeof(CustomViewPresenterStandard));
        instance.AddBinding(typeof(ICustomRelatedViewPresenter), typeof(CustomRelatedViewPresenterStandard));
        instance.AddBinding(typeof(ICustomReferenceViewPresenter), typeof(CustomReferenceViewPresenterStandard));
        instance.AddBinding(typeof(ICustomGlobalReferenceViewPresenter), typeof(CustomGlobalReferenceViewPresenterStandard));
        instance.AddBinding(typeof(ICustomJsGlobalReferenceViewPresenter), typeof(CustomJsGlobalReferenceViewPresenterStandard));
        instance.AddBinding(typeof(ICustomRtlViewPresenter), typeof(CustomRtlViewPresenterStandard));
        instance.AddBinding(typeof(ICustomViewEnterValueOperation), typeof(CustomViewEnterValueOperationStandard));
        instance.AddBinding(typeof(ICustomViewSendOperation), typeof(CustomViewSendOperationStandard));
        instance.AddBinding(typeof(ICustomViewActionsPresenter), typeof(CustomViewActionsPresenterStandard));
        instance.AddBinding(typeof(ICustomObjectFormActionsPresenterExtended), typeof(CustomObjectFormActionsPresenter));
        instance.AddBinding(typeof(ICustomObjectFormPresenterData), typeof(CustomObjectFormPresenterData));
        instance.AddBinding(typeof(ICustomObjectFormPresenter), typeof(CustomObjectFormPresenter));
        instance.AddBinding(typeof(ICustomObjectFormEnterValueOperation), typeof(CustomObjectFormEnterValueOperation));
        instance.AddBinding(typeof(ICustomObjectFormSendOperation), typeof(CustomObjectFormSendOperation));
        instance.AddBinding(typeof(ICustomObjectFormSaveOperation), typeof(CustomObjectFormSaveOperation));
        instance.AddBinding(typeof(ICustomObjectFormDeleteOperation), typeof(CustomObjectFormDeleteOperation));
        instance.AddBinding(typeof(ICustomObjectCreateAttachmentOperation), typeof(CustomObjectCreateAttachmentOperation));
        instance.AddBinding(typeof(ICustomObjectDeleteAttachmentOperation), typeof(CustomObjectDeleteAttachmentOperation));
        instance.AddBinding(typeof(ICustomObjectCreateCommentOperation), typeof(CustomObjectCreateCommentOperation));
        instance.AddBinding(typeof(ICustomObjectFormRelatedOperation), typeof(CustomObjectFormRelatedOperation));
        instance.AddBinding(typeof(IFormItemsFactoryCreator), typeof(FormItemsFactoryCreator));
        instance.AddBinding(typeof(IMakeCustomAttachmentsItemsOperation), typeof(MakeCustomAttachmentsItemsOperationStandard));
        instance.AddBinding(typeof(IJsUiActionsPresenter), typeof(JsUiActionsPresenterStandard));
        instance.AddBinding(typeof(IJsBgActionsPresenter), typeof(JsBgActionsPresenterStandard));
        instance.AddBinding(typeof(IEnterValueValidator), typeof(EnterValueValidator));
    }
}
