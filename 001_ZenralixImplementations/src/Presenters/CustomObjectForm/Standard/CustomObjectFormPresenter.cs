/*
 * Drives an edit form for one record (an instance) of a configurable object type. It builds the
 * form's field items either from a locally stored presave snapshot or from the instance's own
 * data, and evaluates the object's UI rule scripts in a JS environment that is built on a
 * background task. From those scripts it works out each field's required, visible and enabled
 * state. Setup methods (SetUpPresenter, LoadDataFromPresave, SetUpPresenterWithRefresh) resolve
 * the ids into the shared _formData and start ConstructFormItems on a thread-pool task. That task
 * picks the visible form, builds actions, tabs and settings, sets _isFormCompleted and raises
 * FormStatusChangeEvent, which finishes tab and item requests the view made earlier. After that,
 * each field or attachment change runs the OnFieldChange pipeline, which re-runs scripts, rewrites
 * the presave snapshot and raises events back to the view; a failed construction is retried
 * through a one-second timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Wrappers;
using ResourceAccess = Zenralix.Interfaces.Components.Globals.Statuses.ResourceAccess;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using ActionStub = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub;
using Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using CustomObjectFormItem = Zenralix.Interfaces.Presenters.PresenterItems.CustomObjectFormItem;
using Zenralix.Interfaces.Presenters.Extensions;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard;

/// <summary>
/// Work runs on the calling thread, on thread-pool tasks started here and on the retry timer's
/// thread. The two methods marked Synchronized lock on this instance; the other members share the
/// private fields declared at the end of the class.
/// </summary>
public class CustomObjectFormPresenter : ICustomObjectFormPresenter
{
    /// <summary>
    /// Set by the view. BuildAndUpdateTitle calls UpdateTitle with the title text, the last-sync
    /// text and a flag that is true when newer server updates exist.
    /// </summary>
    public Action<string, string, bool> UpdateTitle { get; set; } = ActionStub.NullAction;
    /// <summary>
    /// Receives already-localized text. HideSpinner is called when construction finishes, fails for
    /// the last time, or when a refresh sync is refused.
    /// </summary>
    public Action<string> ShowSpinner { get; set; } = ActionStub.NullAction;
    public Action HideSpinner { get; set; } = ActionStub.NullAction;
    /// <summary>
    /// ShowMessage is used for refresh sync refusals and for the final construction error. The
    /// toasts are used for attachment and comment hints, update notices and the instance's error
    /// message.
    /// </summary>
    public Action<string> ShowMessage { get; set; } = ActionStub.NullAction;
    public Action<string> ShowInfoToast { get; set; } = ActionStub.NullAction;
    public Action<string> ShowErrorToast { get; set; } = ActionStub.NullAction;
    /// <summary>
    /// Runs just before each ChangeCustomObjectFormItemsEvent. An exception it throws is logged and
    /// the event is still raised.
    /// </summary>
    public Action BeforeRaiseChangeCustomObjectFormItemsEventAction { get; set; } = ActionStub.NullAction;
    /// <summary>
    /// Called as Confirm(question, yesAction, noAction). The default NullAction at the bottom of
    /// the class runs noAction at once, so without a view-supplied Confirm, SetUpPresenter after a
    /// create always rebuilds from dynamic params.
    /// </summary>
    public Action<string, Action, Action> Confirm { get; set; } = NullAction;
    /// <summary>
    /// Raised at the end of OnFieldChange and after a successful form action, once the items hold
    /// their new values and states.
    /// </summary>
    public event EventHandler ChangeCustomObjectFormItemsEvent;
    /// <summary>
    /// Raised by ConstructFormItems right after _isFormCompleted becomes true. RequestTabTitles and
    /// RequestCustomObjectFormItems subscribe to it so that requests made before the form was ready
    /// are finished then.
    /// </summary>
    public event EventHandler FormStatusChangeEvent;
    /// <summary>
    /// Raised only by LoadDataFromPresave, once the items have been filled from the presave
    /// snapshot and the title updated.
    /// </summary>
    public event EventHandler LoadDataFromPresaveEvent;

    /// <summary>
    /// Carries the tab titles and the record's display name built in IsTabsCompleted.
    /// </summary>
    public event EventHandler<CustomObjectFormTabsArgs> CompletedCustomObjectFormTabsEvent;

    /// <summary>
    /// Raised only when the list is non-empty and its first entry's ParentCoId and ParentCiId match
    /// the current object and instance.
    /// </summary>
    public event EventHandler<CustomObjectRelatedItemsArgs> CompletedCustomObjectRelatedItemsEvent;

    /// <summary>
    /// Raised only when the list is non-empty and its first entry's ParentCoId and InstanceId match
    /// the current object and instance.
    /// </summary>
    public event EventHandler<CustomObjectRtlItemsArgs> CompletedCustomObjectRTLItemsEvent;

    /// <summary>
    /// Operations the view invokes directly. The constructor subscribes to the attachment
    /// operations' events and hands a callback to the enter-value operation, so their results flow
    /// back into the change pipeline.
    /// </summary>
    public ICustomObjectFormEnterValueOperation CoFormEnterValueOperation { get; }
    public ICustomObjectFormSendOperation CoFormSendOperation { get; }
    public ICustomObjectFormSaveOperation CoFormSaveOperation { get; }
    public ICustomObjectFormDeleteOperation CoFormDeleteOperation { get; }
    public ICustomObjectCreateAttachmentOperation CoCreateAttachmentOperation { get; }
    public ICustomObjectDeleteAttachmentOperation CoDeleteAttachmentOperation { get; }
    public ICustomObjectCreateCommentOperation CoCreateCommentOperation { get; }

    /// <summary>
    /// Both values live in the shared _formData. FormTabs is cleared and rebuilt by
    /// ConstructFormItems and UpdateTabs.
    /// </summary>
    public IList<CustomObjectFormTab> FormTabs => _formData.FormTabs;
    /// <summary>
    /// Holds the chosen form's Id after construction. ConstructFormItems stores -1 when _form is
    /// null, and LoadDataFromPresave stores 0.
    /// </summary>
    public int FormId => _formData.FormId;

    /// <summary>
    /// Asks the checker again on each read. Callers use it to skip server syncs and to pick
    /// related-item statuses.
    /// </summary>
    private bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;

    public CustomObjectFormPresenter(ICustomObjectController customObjectController,
        ICustomFormController customFormController,
        ICustomInstanceController customInstanceController,
        ICacheLogic fieldsCache,
        ICustomUiRuleController customUiRuleController,
        ICustomInstanceNotificationController notificationController,
        ICustomViewController customViewController,
        ICustomPermissionController permissionController,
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
        IRemoteSettingsController remoteSettingsController,
        IAccessScriptChecker accessScriptChecker,
        IJsConverter jsConverter,
        ICustomInstanceConditionFactory instanceConditionFactory,
        IFilterCalculationService filterCalculationService,
        ICustomFilterController filterController,
        Zenralix.Interfaces.Components.CommonComponents.IStorageManager storageManager,
        IFormItemsFactoryCreator formItemsFactoryCreator)
    {
        // Dependencies are kept for the presenter's lifetime. Event subscriptions made here are
        // never removed in this class.
        _customObjectController = customObjectController;
        _customFormController = customFormController;
        _customInstanceController = customInstanceController;
        _fieldsCache = fieldsCache;
        _customViewController = customViewController;
        CoFormEnterValueOperation = coFormEnterValueOperation;
        // The enter-value operation receives ExecuteOnChangeCallbacks. That method runs the script
        // callback registered for the field with the old and new JS values and returns the
        // callback's bool.
        CoFormEnterValueOperation.ExecuteOnChangeCallbacks = ExecuteOnChangeCallbacks;
        // A value change with a positive field id runs the full OnFieldChange pipeline and marks
        // the presave as Changed.
        CoFormEnterValueOperation.FieldValueChangeEvent += OnFieldValueChangeEvent;
        CoFormSendOperation = coFormSendOperation;
        CoFormSaveOperation = coFormSaveOperation;
        CoFormDeleteOperation = coFormDeleteOperation;
        CoCreateAttachmentOperation = coCreateAttachmentOperation;
        // The create and delete attachment operations share one handler. A positive field id
        // updates that field; a zero or negative id flags a common attachment change that
        // OnCommonAttachmentsChanged applies later.
        CoCreateAttachmentOperation.FieldAttachmentsChangeEvent += OnFieldAttachmentsChangeEvent;
        CoDeleteAttachmentOperation = coDeleteAttachmentOperation;
        CoDeleteAttachmentOperation.FieldAttachmentsChangeEvent += OnFieldAttachmentsChangeEvent;
        CoCreateCommentOperation = coCreateCommentOperation;
        _coFormRelatedOperation = coFormRelatedOperation;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _jsUiActionsPresenter = jsUiActionsPresenter;
        _jsBgActionsPresenter = jsBgActionsPresenter;
        _customUiRuleController = customUiRuleController;
        _customPermissionController = permissionController;
        _notificationController = notificationController;
        _userProfileController = userProfileController;
        _formData = formData;
        _coFormActionsPresenter = coFormActionsPresenter;
        // A successful action recalculates states and the presave; a failed one only rebuilds the
        // RTL items.
        _coFormActionsPresenter.CustomObjectFormActionCompleteEvent += OnFormActionCompleteEvent;
        _makeCustomAttachmentsItemsOperation = makeCustomAttachmentsItemsOperation;
        _l10NProvider = l10NProvider;
        _serverTimeProvider = serverTimeProvider;
        _remoteSettingsController = remoteSettingsController;
        _jsConverter = jsConverter;
        _internetConnectionChecker = internetConnectionChecker;
        _formItemsFactoryCreator = formItemsFactoryCreator;
        _presaveInstanceResource = presaveInstanceResource;
        _customInstanceViewController = instanceViewController;
        _accessScriptChecker = accessScriptChecker;
        _instanceConditionFactory = instanceConditionFactory;
        _filterCalculationService = filterCalculationService;
        _filterController = filterController;
        _storageManager = storageManager;
        // A false value makes ConstructFormItems run; RequestTabTitles and
        // RequestCustomObjectFormItems wait for it to turn true.
        _isFormCompleted = false;
        // -1 means no tab has been requested, so GetItemsWithSpecificAlias gathers no aliases
        // until RequestCustomObjectFormItems sets a position.
        _tabPosition = -1;
        // Single-shot timer with a 1000 ms interval. ConstructFormItems enables it after a
        // failure, and Elapsed calls ReloadForm on a thread-pool thread because no
        // SynchronizingObject is set.
        _reloadTryTimer = new Timer
        {
            AutoReset = false,
            Interval = OneSecond
        };
        _reloadTryTimer.Elapsed += ReloadForm;
        // Maps a field id to the callback a script registered through OnAddFieldChangeCallback;
        // ExecuteOnLoadScripts empties it.
        _onFieldChangeCallbacks = new Dictionary<int, Func<object, object, bool>>();
    }

    public void RequestTabTitles()
    {
        // The spinner stays up until IsTabsCompleted runs with a completed form.
        ShowSpinner(_l10NProvider.GetStringFor("loading", "Loading..."));
        // Subscribes before checking, so a form that completes later still reaches
        // IsTabsCompleted. If the form is already complete, IsTabsCompleted removes this
        // subscription at once.
        FormStatusChangeEvent += OnFormStatusChangeEventTabs;
        IsTabsCompleted();
    }

    /// <summary>
    /// Synchronized takes a lock on this instance. GetFormItemCompleted takes the same lock, which
    /// is re-entrant for this thread.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public IList<CustomObjectFormItem> RequestCustomObjectFormItems(int tabPosition)
    {
        // Read later by GetItemsWithSpecificAlias to pick which visualization tab's aliases to
        // return.
        _tabPosition = tabPosition;
        FormStatusChangeEvent += OnFormStatusChangeEventItems;
        // Returns an empty list while the form is incomplete. The subscribed handler later calls
        // GetFormItemCompleted only to remove the subscription, and its list is not passed on.
        return GetFormItemCompleted();
    }

    public void SetUpPresenter(int coId, int ciId, int viewId, int parentCoId, int parentCiId,
        int parentFieldId, CustomInstance instance, SetUpPresenterSource source)
    {
        Logger.Debug($"SetUpPresenter(coId = {coId}, ciId = {ciId}, " +
                       $"viewId = {viewId}, parentCoId = {parentCoId}, parentCiId = {parentCiId})");
        // Reset so that the guard at the top of ConstructFormItems lets this setup run.
        _isFormCompleted = false;
        _setupSource = source;
        // Resolves _instance and fills _formData ids, falling back to the instance's own ids where
        // the arguments are zero.
        SetupIds(coId, ciId, viewId, parentCoId, parentCiId, parentFieldId, instance);

        // Uses the viewId argument together with the resolved object and instance ids.
        _notificationController.SetReadNotifiedInstanceBy(_formData.ObjectId, viewId, _formData.InstanceId);

        // Unlike the other setup paths, this configuration wires the field-change,
        // callback-registration and attachment or comment toggle hooks into the JS environment.
        var config = JsBuilderConfigWithUiActions()
            .SetCustomObjectId(_formData.ObjectId)
            .SetCreatedViewId(_formData.ViewId)
            .SetOnFieldChange(OnFieldValueChange)
            .SetOnAddFieldChangeCallback(OnAddFieldChangeCallback)
            .SetGetFieldChangeCallback(GetFieldChangeCallback)
            .SetOnFieldAttachmentActiveChange(OnFieldAttachmentActiveChange)
            .SetOnFieldCommentActiveChange(OnFieldCommentActiveChange)
            .SetUiType("form")
            .SetFormUiObject(coId, parentCoId, parentCiId, viewId, _formData.FormId);

        // FormMode and the create or edit action are read on the calling thread, so the background
        // build uses the values current at setup time.
        var jsFormMode = _jsBgActionsPresenter.FormMode;
        var jsAction = IsInstanceNew() ? "create" : "edit";
        // The environment is built off the calling thread. ConstructFormItems waits for it with
        // GetAwaiter().GetResult(), which rethrows a build exception without wrapping it.
        _jsBuildTask = Task.Run(() =>
        {
            var js = _jsEnvironmentBuilder.Build(config);
            js.SetFormMode(jsFormMode);
            js.SetAction(jsAction);
            return js;
        });
        // Each setup gets the full five timer retries.
        _reloadTryCount = 0;
        switch (source)
        {
            case SetUpPresenterSource.AfterCreate:
                // IsInstanceChanged also loads _presaveInstance, which the presave build path
                // reads next.
                if (IsInstanceChanged())
                {
                    // The question depends on whether the instance id is positive. Yes builds from
                    // the presave; no rebuilds from dynamic params, which also deletes the presave
                    // because the source is still AfterCreate.
                    Confirm(_formData.InstanceId > 0
                            ? _l10NProvider.GetStringFor("existing_instance_confirm_presave_question",
                                "There are saved changes for this form. Do you want to apply?")
                            : _l10NProvider.GetStringFor("new_instance_confirm_presave_question",
                                "Data was already entered, do you wish to continue working with the previously entered data?"),
                        ConstructFormItemsFromPresave, ConstructFormItemsFromDynamicParams);
                    // Returning here leaves construction to whichever branch the confirm takes.
                    return;
                }

                break;
            case SetUpPresenterSource.AfterRelatedForm:
                // After returning from a related form, an existing presave is used without asking.
                if (IsPresavePresent())
                {
                    ConstructFormItemsFromPresave();
                    return;
                }

                break;
        }

        // FormSync refreshes the instance from the server before building. The _formData ids keep
        // the values SetupIds resolved.
        if (source == SetUpPresenterSource.FormSync)
        {
            _customInstanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());
            _instance = GetInstanceBy(coId, ciId);
        }

        // Reached by every source that did not return above.
        ConstructFormItemsFromDynamicParams();
    }

    /// <summary>
    /// Reads the remote CoEngine setting. A value above 1 selects the isCo2 rules used by
    /// IsInstanceNew and the attachment copy logic.
    /// </summary>
    private float GetCoEngine()
    {
        try
        {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch (Exception e)
        {
            // Any exception while reading the settings counts as engine 1, the non-CO2 branch.
            return 1;
        }
    }
    
    private bool IsInstanceNew()
    {
        // With CoEngine 2, an instance is new while Inserted is false. With CoEngine 1 it is new
        // when InstanceId is negative: -3 gives "create" and 15 gives "edit".
        var isCo2 = GetCoEngine() > 1;
        return isCo2 && !_formData.Inserted ||
               !isCo2 && _formData.InstanceId < 0;
    }

    public void LoadDataFromPresave(int coId, int ciId, int viewId, int parentCoId, int parentCiId, int parentFieldId)
    {
        // Spinner stays up until the background work below ends, whether it succeeds or fails.
        ShowSpinner(_l10NProvider.GetStringFor("loading", "Loading..."));
        Logger.Trace($"LoadDataFromPresave(coId = {coId}, ciId = {ciId}, " +
                       $"viewId = {viewId}, parentCoId = {parentCoId}, parentCiId = {parentCiId})");
        // Makes ReloadForm and later presave checks follow the presave path.
        _setupSource = SetUpPresenterSource.AfterRelatedForm;
        _instance = GetInstanceBy(coId, ciId);
        // The ids are stored as given. Unlike SetupIds, no value falls back to the instance's own
        // ids.
        _formData.ObjectId = coId;
        _formData.InstanceId = ciId;
        _formData.ViewId = viewId;
        _formData.ParentCoId = parentCoId;
        _formData.ParentCiId = parentCiId;
        _formData.ParentFieldId = parentFieldId;
        _formData.FormItems.Clear();
        _formData.FormTabs.Clear();
        // With no instance found, Inserted defaults to true, so under CO2 rules the record counts
        // as existing.
        _formData.Inserted = _instance?.Inserted ?? true;
        _isFormCompleted = false;
        _notificationController.SetReadNotifiedInstanceBy(_formData.ObjectId, viewId, _formData.InstanceId);

        // This configuration leaves out the field-change hooks that SetUpPresenter adds.
        var config = JsBuilderConfigWithUiActions()
            .SetCustomObjectId(_formData.ObjectId)
            .SetCreatedViewId(_formData.ViewId)
            .SetUiType("form")
            .SetFormUiObject(coId, parentCoId, parentCiId, viewId, _formData.FormId);

        var jsFormMode = _jsBgActionsPresenter.FormMode;
        var jsAction = IsInstanceNew() ? "create" : "edit";
        _jsBuildTask = Task.Run(() =>
        {
            var js = _jsEnvironmentBuilder.Build(config);
            js.SetFormMode(jsFormMode);
            js.SetAction(jsAction);
            return js;
        });
        // Runs before the items are built, so attachments moved from another unsynced new instance
        // are already in _instance.
        CopyLocalAttachmentsForNew();
        // Only the items, JS instance data, form choice and title are rebuilt here; tabs, actions
        // and scripts are not run on this path.
        Task.Factory.StartNew(() =>
        {
            try
            {
                _js = _jsBuildTask.GetAwaiter().GetResult();
                // true selects FillFormItemsFromPresave and the presave states.
                BuildCoItems(true);
                SetInstanceToJsEnvironment();
                _form = GetVisibleForm();
                BuildAndUpdateTitle();
                // FormId becomes 0 when no form was chosen, unlike the -1 used by
                // ConstructFormItems.
                _formData.FormId = _form?.Id ?? 0;
                _isFormCompleted = true;
                // LoadDataFromPresaveEvent is raised instead of FormStatusChangeEvent, so pending
                // RequestTabTitles handlers are not woken here.
                RaiseLoadDataFromPresaveEvent();
            }
            catch (Exception error)
            {
                // Errors are only logged; this path has no timer retry.
                Logger.Error($"LoadDataFromPresave throw {error.Message} {error.StackTrace}", error);
            }
            finally
            {
                // Runs after both success and failure.
                HideSpinner();
            }
        });
    }

    public void SetUpPresenterWithRefresh(int coId, int ciId, int viewId, int parentCoId, int parentCiId,
        int parentFieldId)
    {
        // The instance argument is omitted, so SetupIds looks the instance up again or syncs it.
        SetupIds(coId, ciId, viewId, parentCoId, parentCiId, parentFieldId);
        // An instance in Error status holds local changes that a sync would overwrite, so the user
        // must confirm first; "no" does nothing further.
        if (_instance != null && _instance.Status == CustomInstanceStatuses.Error)
        {
            Confirm?.Invoke(_l10NProvider.GetStringFor("reload_form_confirm_question",
                    "Any changes done in offline will be lost if you sync, are you sure?"),
                RunSetUpPresenterWithRefresh, ActionStub.NullAction);
            return;
        }

        RunSetUpPresenterWithRefresh();
    }

    public bool IsInstanceChanged()
    {
        // IsPresavePresent runs first and refreshes _presaveInstance, so the status test reads the
        // current stored snapshot. Only a Changed status counts as changed.
        return
            IsPresavePresent() &&
            _presaveInstance != null &&
            _presaveInstance.Status == PresaveStatuses.Changed;
    }

    public void OnExitFormWithoutSaving()
    {
        // The presave is dropped when the user leaves without saving.
        RemovePresave();
    }

    private void RemovePresave()
    {
        // Cleared first so no stale snapshot is read after the stored rows are deleted.
        _presaveInstance = null;
        
        // An existing instance has exactly one presave key, built from its ids and parent ids.
        if (!IsInstanceNew())
        {
            _presaveInstanceResource.Delete(_formData.ObjectId, _formData.InstanceId, _formData.ParentCoId,
                _formData.ParentCiId, _formData.ParentFieldId);
            return;
        }
        
        // For a new instance, every presave listed as new under the same object and parent keys is
        // deleted, not only the current one.
        foreach (var instanceId in 
                 _presaveInstanceResource.GetNewInstances(_formData.ObjectId,
                     _formData.ParentCoId,
                     _formData.ParentCiId,
                     _formData.ParentFieldId))
        {
            _presaveInstanceResource.Delete(_formData.ObjectId, instanceId, _formData.ParentCoId,
                _formData.ParentCiId, _formData.ParentFieldId);
        }
    }

    public void OnCommonAttachmentsChanged()
    {
        // Runs the pipeline only when a common attachment change set the flag, and clears the flag
        // so one change triggers one run.
        if (!_needOnChangeCall)
        {
            return;
        }

        _needOnChangeCall = false;
        // Id 0 makes SetFieldToJsEnvironment publish no single field and leaves the presave status
        // as it was.
        OnFieldChange();
    }

    private void RaiseFormStatusChangeEvent()
    {
        FormStatusChangeEvent?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseLoadDataFromPresaveEvent()
    {
        LoadDataFromPresaveEvent?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseChangeCustomObjectFormItemsEvent()
    {
        // The view hook runs first so it can prepare before the items are redrawn; its failure
        // does not stop the event.
        try
        {
            BeforeRaiseChangeCustomObjectFormItemsEventAction();
        }
        catch (Exception e)
        {
            Logger.Error($"RaiseChangeCustomObjectFormItemsEvent throw {e.Message} {e.StackTrace}", e);
        }

        ChangeCustomObjectFormItemsEvent?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseCompletedCustomObjectRtlItemsEvent(CustomObjectRtlItemsArgs args)
    {
        // Only the first entry is checked. For example, with ObjectId 4 and InstanceId 9, a list
        // whose first item has ParentCoId 4 and InstanceId 9 is raised; an empty list raises
        // nothing.
        if (args.Value.Count > 0 && args.Value.FirstOrDefault()?.ParentCoId == _formData.ObjectId &&
            args.Value.FirstOrDefault()?.InstanceId == _formData.InstanceId)
        {
            CompletedCustomObjectRTLItemsEvent?.Invoke(this, args);
        }
    }

    private void RaiseCompletedCustomObjectRelatedItemsEvent(CustomObjectRelatedItemsArgs args)
    {
        // Same check as the RTL event, but against ParentCiId, which related items carry as the
        // parent instance id.
        if (args.Value.Count > 0 && args.Value.FirstOrDefault()?.ParentCoId == _formData.ObjectId &&
            args.Value.FirstOrDefault()?.ParentCiId == _formData.InstanceId)
        {
            CompletedCustomObjectRelatedItemsEvent?.Invoke(this, args);
        }
    }

    private void RaiseCompletedCustomObjectFormTabsEvent(CustomObjectFormTabsArgs args)
    {
        CompletedCustomObjectFormTabsEvent?.Invoke(this, args);
    }

    private void OnFormStatusChangeEventTabs(object sender, EventArgs args)
    {
        // Called by FormStatusChangeEvent; IsTabsCompleted removes this handler once it succeeds.
        IsTabsCompleted();
    }

    private void OnFormStatusChangeEventItems(object sender, EventArgs args)
    {
        // The list returned here is discarded; the call only removes the handler once the form is
        // complete.
        GetFormItemCompleted();
    }

    private void ReloadForm(object sender, ElapsedEventArgs args)
    {
        // A retry after a related form reuses the presave if it still exists; otherwise the form
        // is rebuilt from the instance data.
        if (_setupSource == SetUpPresenterSource.AfterRelatedForm && IsPresavePresent())
        {
            ConstructFormItemsFromPresave();
            return;
        }

        ConstructFormItemsFromDynamicParams();
    }

    private void OnFieldValueChangeEvent(object sender, IntEventArgs args)
    {
        // Zero or negative ids carry no field, so they are ignored here.
        if (args.Value > 0)
        {
            OnFieldValueChange(args.Value);
        }
    }

    private void OnFieldAttachmentsChangeEvent(object sender, IntEventArgs args)
    {
        // A positive id belongs to one field's attachments.
        if (args.Value > 0)
        {
            OnFieldAttachmentsChange(args.Value);
        }
        else
        {
            // The flag defers the pipeline until OnCommonAttachmentsChanged. The shared wrapper is
            // updated in place, so the JS form data set in SetFormToJsEnvironment sees the change.
            _needOnChangeCall = true;
            _formData.IsAttachmentChanged.Value = true;
        }
    }

    private void OnFieldValueChange(int id)
    {
        // true marks the presave status as Changed in UpdatePresave.
        OnFieldChange(id, true);
    }

    private void OnAddFieldChangeCallback(int fieldId, Func<object, object, bool> callback)
    {
        // Dictionary.Add throws ArgumentException for a field id already registered.
        // ExecuteOnLoadScripts empties the map before on_load scripts register callbacks again.
        _onFieldChangeCallbacks.Add(fieldId, callback);
    }

    private Func<object, object, bool> GetFieldChangeCallback(int fieldId)
    {
        // Returns null when no callback is registered for the field.
        if (!_onFieldChangeCallbacks.TryGetValue(fieldId, out var callback))
        {
            return null;
        }

        return callback;
    }

    private void OnFieldAttachmentActiveChange(int fieldId)
    {
        var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldId == fieldId);
        // The hint shows only when the item exists, attachments are switched off for it and it has
        // no attachments.
        if (formItem != null && !formItem.isAttachmentEnabled && formItem.attachments.Length == 0)
        {
            ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("no_attachments_for_review", "No attachments for review"));
        }
    }

    private void OnFieldCommentActiveChange(int fieldId)
    {
        var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldId == fieldId);
        // A null FieldComments list shows no hint; only an empty, non-null list does.
        if (formItem != null && !formItem.isCommentEnabled && formItem.FieldComments != null && formItem.FieldComments.Count == 0)
        {
            ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("no_comments_for_review", "No comments for review"));
        }
    }

    private void OnFieldAttachmentsChange(int id)
    {
        var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldId == id);
        if (formItem != null)
        {
            // The flag is copied into the presave by UpdatePresave.
            formItem.isAttachmentChanged = true;
            // Defines JS globals for scripts to read. Attachments with local paths /x/a.jpg and
            // /x/b.png give var newAttachmentValue = ["a.jpg","b.png"].
            var attachmentsJson = "var newAttachmentValue = " + Newtonsoft.Json.JsonConvert.SerializeObject(GetAttachmentsName(formItem.FieldAttachments));
            _js.Execute(attachmentsJson);
            attachmentsJson = "var oldAttachmentValue = " + Newtonsoft.Json.JsonConvert.SerializeObject(GetAttachmentsName(formItem.OldFieldAttachments));
            _js.Execute(attachmentsJson);
            // A signature text field, or an attachment field left with no attachments, stops after
            // the JS variables are set and skips the change pipeline.
            if (Equals(formItem.FieldType, CustomFieldType.Text) && formItem.IsSignature || Equals(formItem.FieldType, CustomFieldType.Attachment) && formItem.FieldAttachments.Count == 0)
            {
                return;
            }
        }
        // Also reached when no item has this id, so the pipeline still runs for it.
        OnFieldChange(id);
    }

    private string[] GetAttachmentsName(IList<CustomAttachmentPicture> attachments)
    {
        // A null list gives an empty array, which serializes as [].
        return (attachments ?? new List<CustomAttachmentPicture>()).Select(GetAttachmentName).ToArray();
    }

    private string GetAttachmentName(CustomAttachmentPicture attachment)
    {
        // The local path wins over the server path. /data/p1.jpg gives "p1.jpg", and an attachment
        // with neither path gives "".
        if (!string.IsNullOrEmpty(attachment.LocalAbsolutePath))
        {
            return Path.GetFileName(attachment.LocalAbsolutePath);
        }

        if (!string.IsNullOrEmpty(attachment.ServerRelativePath))
        {
            return Path.GetFileName(attachment.ServerRelativePath);
        }

        return string.Empty;
    }

    private void OnFieldChange(int id = 0, bool wereValueChanges = false)
    {
        // The order matters. The changed field and its old and new values reach JS first, so that
        // scripts read them. States are then recalculated and on_change rules run, which may alter
        // values. Visible values are recomputed from the result. Tabs are rebuilt from the
        // previous presave before UpdatePresave stores the new snapshot. The RTL items, related
        // items and title follow, and the view is notified last.
        SetFieldToJsEnvironment(id);
        ReCalculateFieldsScripts();
        ExecuteOnChangeScripts();
        ReCalculateVisibleValue();
        UpdateTabs();
        UpdatePresave(wereValueChanges);
        BuildRtlItems();
        RecalculateRelatedItemsConditions();
        BuildAndUpdateTitle();
        RaiseChangeCustomObjectFormItemsEvent();
    }

    private void SetupIds(int coId, int ciId, int viewId, int parentCoId, int parentCiId, int parentFieldId,
        CustomInstance instance = null)
    {
        // The instance is looked up in this order: the passed instance, a stored or synced one, a
        // new local instance when ciId is negative, and otherwise null.
        _instance = instance ??
                    GetInstanceBy(coId, ciId) ??
                    (ciId < 0
                        ? _customInstanceController.CreateLocalInstance(coId, 0, 0, 0, false)
                        : null);
        // A positive id still not found is synced once more, even when offline, and looked up
        // again.
        if (_instance == null && ciId > 0)
        {
            _customInstanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());
            _instance = GetInstanceBy(coId, ciId);
        }

        // An instance with CoId 0 falls back to the coId argument.
        _formData.ObjectId = _instance == null || _instance.CoId == 0 ? coId : _instance.CoId;
        _formData.InstanceId = _instance?.Id ?? ciId;
        _formData.ViewId = viewId;
        // A zero argument falls back to the instance. For example, parentCoId 0 with
        // instance.ParentCoId 12 gives 12, while parentCoId 7 stays 7.
        _formData.ParentCoId = parentCoId == 0 && _instance != null ? _instance.ParentCoId : parentCoId;
        _formData.ParentCiId = parentCiId == 0 && _instance != null ? _instance.ParentCiId : parentCiId;
        _formData.ParentFieldId = parentFieldId == 0 && _instance != null
            ? _instance.ParentFieldId
            : parentFieldId;
        // With no instance, Inserted defaults to true.
        _formData.Inserted = _instance?.Inserted ?? true;
    }

    private int GetRecordsLimit()
    {
        // Falls back to 15 records per packet when the remote settings are null.
        return _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
    }

    private IJsEnvironmentBuilderConfiguration JsBuilderConfigWithUiActions()
    {
        // Returns a fresh configuration that wires the UI and background callbacks. Callers add
        // form-specific settings, and SetJsEnvironmentRelatedOperation reuses it for related
        // views.
        return _jsEnvironmentBuilder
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
            .SetOnClientBack(_jsBgActionsPresenter.GoBack)
            .SetCloseFormOnMap(_jsBgActionsPresenter.CloseFormOnMap);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private IList<CustomObjectFormItem> GetFormItemCompleted()
    {
        // Returns an empty list until ConstructFormItems or LoadDataFromPresave sets
        // _isFormCompleted.
        if (!_isFormCompleted)
        {
            return new List<CustomObjectFormItem>();
        }

        // One handler subscription is removed per completed call.
        FormStatusChangeEvent -= OnFormStatusChangeEventItems;
        return GetItemsWithSpecificAlias();
    }

    private void BuildTabs(bool usePresave)
    {
        // The presave path falls back to the visualization when the snapshot or its tabs are
        // absent.
        if (usePresave)
        {
            BuildTabsFromPresave();
            return;
        }

        BuildTabsFromVisualization();
    }

    private void BuildTabsFromPresave()
    {
        // The presave can disappear between the caller's check and this call; the form layout is
        // used instead.
        if (!IsPresavePresent())
        {
            Logger.Error("Error IsPresavePresent was true, BUT now false");
            BuildTabsFromVisualization();
            return;
        }
        
        // A snapshot without tabs is also rebuilt from the visualization.
        if (_presaveInstance.Tabs == null || _presaveInstance.Tabs.Count == 0)
        {
            Logger.Error("Error empty tabs");
            BuildTabsFromVisualization();
            return;
        }
        // Rebuilds the stored layout. Type is parsed back from its description string, the
        // embedded view from its JSON, and section items from their field aliases.
        foreach (var tab in _presaveInstance.Tabs)
        {
            _formData.FormTabs.Add(new CustomObjectFormTab
            {
                Title = tab.Title,
                Alias = tab.Alias,
                IsVisible = tab.IsVisible,
                Type = tab.Type.GetValueFromDescription<FormTabType>(),
                FormSections = tab.Sections
                    .Select(x => new CustomObjectFormSection
                    {
                        Title = x.Title,
                        Alias = x.Alias,
                        IsVisible = x.IsVisible,
                        EmbeddedView = string.IsNullOrEmpty(x.EmbeddedView)
                            ? null
                            : Newtonsoft.Json.JsonConvert.DeserializeObject<CustomObjectFormEmbeddedView>(x.EmbeddedView),
                        FormItems = x.FormItems.Select(alias =>
                                _formData.FormItems.FirstOrDefault(formItem =>
                                    Equals(formItem.FieldAlias, alias)))
                            .Where(y => y != null).ToList()
                    }).ToList()
            });
        }
    }

    private void BuildTabsFromVisualization()
    {
        // A form without visualization tabs gets a single Detail tab below.
        if (_form?.Visualization != null && _form.Visualization.Count > 0)
        {
            foreach (var tab in _form.Visualization)
            {
                var formSections = new List<CustomObjectFormSection>();
                foreach (var column in tab.Columns)
                {
                    // Unsupported embedded views are dropped, and that choice also changes the
                    // default section title.
                    var hasSupportedEmbeddedView = IsEmbeddedViewSupported(column.EmbeddedView);
                    formSections.Add(new CustomObjectFormSection
                    {
                        Title = CreateSectionTitle(column, hasSupportedEmbeddedView),
                        Alias = column.Alias,
                        IsVisible = true,
                        EmbeddedView = hasSupportedEmbeddedView
                            ? CreateEmbeddedView(column.EmbeddedView)
                            : null,
                        FormItems = column.Fields
                            .Select(x => GetOrCreateFormItem(x, column.ShowLabels))
                            .ToList()
                    });
                }
                // The title is localized under forms.{FormId}.components.{tab alias}, with the
                // stored title as the default.
                _formData.FormTabs.Add(new CustomObjectFormTab
                {
                    Title = _l10NProvider.GetStringFor(_formData.ObjectId, $"forms.{_formData.FormId}.components.{tab.Alias}", tab.Title),
                    Alias = tab.Alias,
                    IsVisible = true,
                    FormSections = formSections,
                    Type = FormTabType.Tab,
                });
            }
        }
        else
        {
            // The single tab holds one section with every form item.
            _formData.FormTabs.Add(new CustomObjectFormTab
            {
                IsVisible = true,
                FormSections = new List<CustomObjectFormSection>
                {
                    new()
                    {
                        IsVisible = true,
                        FormItems = _formData.FormItems
                    }
                },
                Type = FormTabType.Detail
            });
        }
    }

    private bool IsEmbeddedViewSupported(CustomFormTabEmbeddedView embeddedView)
    {
        if (embeddedView == null)
        {
            return false;
        }

        // Only View, Reference and RelatedView types are considered.
        if (embeddedView.Type != CustomFormTabEmbeddedViewType.View &&
            embeddedView.Type != CustomFormTabEmbeddedViewType.Reference &&
            embeddedView.Type != CustomFormTabEmbeddedViewType.RelatedView)
        {
            return false;
        }

        // Null model or view ids are looked up as 0.
        var modelId = embeddedView.ModelId ?? 0;
        var viewId = embeddedView.ViewId ?? 0;
        var customView = _customViewController.GetEntryBy(modelId, viewId);

        // A list view is embedded in a section; a CO2 map view is a section that opens the map of
        // the record.
        return customView != null && customView.ViewType is CustomViewType.List or CustomViewType.MapCo2;
    }

    private string CreateSectionTitle(CustomFormTabColumn column, bool hasSupportedEmbeddedView)
    {
        // A column with a blank title but a supported embedded view gets the generic section
        // prompt.
        if (string.IsNullOrWhiteSpace(column.Title) && hasSupportedEmbeddedView)
        {
            return _l10NProvider.GetStringFor("co_default_section_title", "Click to show section details");
        }

        // Otherwise the column title is localized under the column's alias key.
        return _l10NProvider.GetStringFor(_formData.ObjectId,
            $"forms.{_formData.FormId}.components.{column.Alias}",
            column.Title);
    }

    private CustomObjectFormEmbeddedView CreateEmbeddedView(CustomFormTabEmbeddedView embeddedView)
    {
        return new CustomObjectFormEmbeddedView
        {
            Type = CreateType(embeddedView.Type),
            ModelId = embeddedView.ModelId ?? 0,
            ViewId = embeddedView.ViewId ?? 0
        };
    }

    private CustomObjectFormEmbeddedViewType CreateType(CustomFormTabEmbeddedViewType type)
    {
        switch (type)
        {
            case CustomFormTabEmbeddedViewType.Reference:
                return CustomObjectFormEmbeddedViewType.Reference;
            case CustomFormTabEmbeddedViewType.RelatedView:
                return CustomObjectFormEmbeddedViewType.RelatedView;
            case CustomFormTabEmbeddedViewType.View:
                return CustomObjectFormEmbeddedViewType.View;
            // Any other type maps to Unknown.
            default:
                return CustomObjectFormEmbeddedViewType.Unknown;
        }
    }

    private CustomObjectFormItem GetOrCreateFormItem(CustomFormTabColumnField columnField, bool showTitle)
    {
        // Looks up the item that FillFormItems built for this alias.
        var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldAlias == columnField.Alias);
        // The "_blank" alias, or an alias with no item, becomes a new Blank placeholder item that
        // is not added to _formData.FormItems.
        if (formItem == null || Equals(columnField.Alias, "_blank"))
        {
            return new CustomObjectFormItem
            {
                FieldType = CustomFieldType.Blank,
                FieldAlias = columnField.Alias,
                FieldName = columnField.Display,
                IsVisible = true
            };
        }

        // A non-blank display text overrides the field name and sets its padding.
        if (!string.IsNullOrWhiteSpace(columnField.Display))
        {
            formItem.FieldName = columnField.Display.Replace("&nbsp;", string.Empty);
            // Each "&nbsp;" in the display name becomes one step of left padding. For example
            // "&nbsp;&nbsp;Name" gives "Name" with padding 2.
            formItem.LeftPadding = Regex.Matches(columnField.Display, "&nbsp;").Count;
        }

        // The column placeholder fills the hint only when the field has none of its own.
        if (string.IsNullOrWhiteSpace(formItem.Hint))
            formItem.Hint = columnField.Placeholder;
        // The item is shared, so ShowTitle ends up with the value of the last column that places
        // it.
        formItem.ShowTitle = showTitle;
        return formItem;
    }

    private void UpdateTabs()
    {
        // Tabs are rebuilt from the stored presave, which falls back to the visualization when
        // there is no snapshot.
        _formData.FormTabs.Clear();
        BuildTabsFromPresave();
    }

    private void BuildFormSettings(bool usePresave)
    {
        if (usePresave)
        {
            BuildFormSettingsPresave();
            return;
        }

        // Resets the shared wrapper in place.
        _formData.IsAttachmentChanged.Value = false;
    }

    private void BuildFormSettingsPresave()
    {
        if (!IsPresavePresent())
        {
            Logger.Error("Error IsPresavePresent was true, BUT now false");
            _formData.IsAttachmentChanged.Value = false;
            return;
        }
        
        // Replaces the wrapper object. This must come before SetFormToJsEnvironment so the JS form
        // data holds the new wrapper.
        _formData.IsAttachmentChanged = new StructWrapper<bool>(_presaveInstance?.IsAttachmentChanged ?? false);
    }

    private void SetFormToJsEnvironment()
    {
        // Gives scripts the current tabs and the attachment-changed wrapper.
        _js.SetForm(new Zenralix.Interfaces.Presenters.Common.JsWrappers.JsFormData(_formData.FormTabs, _formData.IsAttachmentChanged));
    }

    private void BuildRelatedFormSection()
    {
        // The RTL items are raised first, then related items from local data, then a background
        // pass that syncs related views and raises updated items.
        BuildRtlItems();
        RaiseInitialRelatedItems();
        Task.Factory.StartNew(RaiseUpdatedRelatedItems);
    }

    private void BuildRtlItems()
    {
        // Re-evaluates visibility and conditions on every call, so RTL entries follow the current
        // field values.
        var rtlArgs = new CustomObjectRtlItemsArgs(GetReferencesToListItems());
        RaiseCompletedCustomObjectRtlItemsEvent(rtlArgs);
    }

    private void RecalculateRelatedItemsConditions()
    {
        // Skipped while ConstructFormItems runs, because BuildRelatedFormSection raises related
        // items at the end of construction.
        if (_isConstructingForm)
        {
            Logger.Debug("[RELATED] RecalcRelatedItems skipped — form still constructing");
            return;
        }

        // false uses local data only, with no server sync.
        RaiseRelatedItems(() => GetUpdatedRelatedListItems(false));
    }

    private void IsTabsCompleted()
    {
        // Does nothing until the form is complete; FormStatusChangeEvent calls this again then.
        if (!_isFormCompleted)
        {
            return;
        }

        // The handler is removed only after a successful pass.
        FormStatusChangeEvent -= OnFormStatusChangeEventTabs;
        var firstItem = _formData.FormItems?.FirstOrDefault(x => x.FieldType == CustomFieldType.Id);
        var title = _l10NProvider.GetStringFor(_formData.ObjectId, "object.name",
            _customObjectController.GetCustomObjectBy(_formData.ObjectId)?.Name ?? string.Empty);
        // The value of the Id-typed field names the record. When the form has no such item, the
        // localized object name is used.
        var itemName = firstItem != null ? firstItem.FieldValue : title;
        var tabsArgs =
            new CustomObjectFormTabsArgs(GetTabsTitles().ToArray(),
                itemName);
        RaiseCompletedCustomObjectFormTabsEvent(tabsArgs);
        // Hides the spinner that RequestTabTitles showed.
        HideSpinner();
    }

    private IList<CustomObjectFormItem> GetItemsWithSpecificAlias()
    {
        var listOfAlias = new List<string>();
        var items = new List<CustomObjectFormItem>();
        // Only visible items can be returned.
        items.AddRange(_formData.FormItems.Where(x => x.IsVisible).ToList());
        try
        {
            // A valid position collects aliases from that tab's columns in column order. Any
            // exception, such as a null _form, falls to the catch below.
            if (_form.Visualization.Count > 0 &&
                _tabPosition >= 0 && _tabPosition < _form.Visualization.Count &&
                _form.Visualization[_tabPosition].Columns.Count > 0)
            {
                _form.Visualization[_tabPosition].Columns.ToList().ForEach(column =>
                {
                    listOfAlias.AddRange(column.Fields.Select(x => x.Alias));
                });
            }
        }
        catch (Exception error)
        {
            Logger.Error($"GetItemsWithSpecificAlias throw {error.Message} {error.StackTrace}", error);
            // The fallback returns the visible items whose Id belongs to one of the form's custom
            // fields.
            return items.Where(x => _form.CustomFields.Select(y => y.Id).ToList().Contains(x.Id)).ToList();
        }

        // With no aliases and at most one visualization tab, the same field-id filter is used.
        if (listOfAlias.Count == 0 && _form.Visualization.Count <= 1)
        {
            return items.Where(x => _form.CustomFields.Select(y => y.Id).ToList().Contains(x.Id)).ToList();
        }

        var visibleItems = new List<CustomObjectFormItem>();
        // Returns items in alias order. For example, aliases name, _blank and qty give the visible
        // items for name and qty, since _blank has no item. With no aliases and three tabs, the
        // list is empty.
        if (listOfAlias.Count > 0)
        {
            listOfAlias.ForEach(alias =>
            {
                var item = items.FirstOrDefault(x => x.alias == alias);
                if (item != null)
                {
                    visibleItems.Add(item);
                }
            });
        }

        return visibleItems;
    }

    private void SetJsEnvironmentRelatedOperation()
    {
        // Each call gives the related operation a freshly configured environment builder and the
        // current form mode.
        _coFormRelatedOperation.SetJsEnvironment(JsBuilderConfigWithUiActions(), _jsBgActionsPresenter.FormMode);
    }

    private IList<ReferenceToListPresenterItem> GetReferencesToListItems()
    {
        SetJsEnvironmentRelatedOperation();
        var rtlList = new List<ReferenceToListPresenterItem>();
        // A null form or reference list gives an empty list.
        _form?.ReferencesToList?.ToList().ForEach(item =>
        {
            var co = _customObjectController?.GetCustomObjectBy(item.CoId);
            var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldId == item.FieldId);
            // An entry is kept when its field's item is visible, or has no item, and its Condition
            // script evaluates true.
            if ((formItem?.IsVisible ?? true) && CalculatesScript(item.Condition))
            {
                rtlList.Add(new ReferenceToListPresenterItem
                {
                    Id = item.Id,
                    CoId = item.CoId,
                    FieldId = item.FieldId,
                    FormId = _form.Id,
                    CoAlias = co?.Alias ?? string.Empty,
                    ParentCoId = _formData.ObjectId,
                    ViewId = item.ViewId,
                    Count = GetRtlItemCount(formItem),
                    ViewName = GetRtlItemViewName(item, co),
                    InstanceId = _instance?.Id ?? 0,
                    IsRequired = formItem?.IsRequired ?? false,
                    IsVisible = formItem?.IsVisible ?? true,
                    IsEnabled = formItem?.IsEnabled ?? true
                });
            }
        });
        return rtlList;
    }

    private string GetRelatedItemViewName(CustomFormRelatedItem item, CustomObject co)
    {
        // The key related_views.{Id}.name is tried first. Only a null result falls through to the
        // related_components key, which uses item.Name as the default.
        var localizedRelatedViewName = _l10NProvider.GetStringFor(_formData.ObjectId,
                $"forms.{_formData.FormId}.related_views.{item.Id}.name", null)
            ?? _l10NProvider.GetStringFor(_formData.ObjectId,
            $"forms.{_formData.FormId}.related_components.{_formData.FormId}_{item.FieldId}_{item.CoId}_{item.ViewId}", item.Name);
        if (!string.IsNullOrEmpty(localizedRelatedViewName))
        {
            return localizedRelatedViewName;
        }

        // Falls back to the view name followed by the localized object name, for example "Open
        // [Orders]".
        var localizedCoName = _l10NProvider.GetStringFor(co?.Id ?? -1, "object.name", co?.Name ?? string.Empty);
        if (!string.IsNullOrEmpty(localizedCoName))
        {
            return item.ViewName + " [" + localizedCoName + "]";
        }
        
        return item.ViewName;
    }

    private string GetRtlItemViewName(CustomFormReferenceToListItem item, CustomObject co)
    {
        // Same lookup chain as GetRelatedItemViewName.
        var localizedRefName = _l10NProvider.GetStringFor(_formData.ObjectId,
                $"forms.{_formData.FormId}.related_views.{item.Id}.name", null)
            ?? _l10NProvider.GetStringFor(_formData.ObjectId,
            $"forms.{_formData.FormId}.related_components.{_formData.FormId}_{item.FieldId}_{item.CoId}_{item.ViewId}", item.Name);
        if (!string.IsNullOrEmpty(localizedRefName))
        {
            return localizedRefName;
        }

        // The field name comes from the cache for this object, localized under
        // fields.{FieldId}.name.
        var fieldName = _fieldsCache.GetFieldsBy(_formData.ObjectId)?.FirstOrDefault(x => x.Id == item.FieldId)?.Name ?? string.Empty;
        var localizedFieldName = _l10NProvider.GetStringFor(
            _formData.ObjectId, $"fields.{item.FieldId}.name", fieldName);
        var localizedCoNameForRtl = _l10NProvider.GetStringFor(
            co?.Id ?? -1, "object.name", co?.Name ?? string.Empty);
        // For example: "Orders - Customer [All]".
        return $"{localizedCoNameForRtl} - {localizedFieldName} [{item.ViewName}]";
    }

    private int GetRtlItemCount(CustomObjectFormItem item)
    {
        // A null item or value counts 0.
        if (item?.FieldValue == null)
        {
            return 0;
        }

        // Split gives one part even for "", so Min with the length makes "" count 0. "5,8,13"
        // gives min(6, 3) = 3, and "7" gives 1.
        return Math.Min(item.FieldValue.Length, item.FieldValue.Split(',').Length);
    }

    private IList<string> GetTabsTitles()
    {
        IList<string> tabsName = new List<string>();
        // Uses each visualization tab's raw Title.
        if (_form?.Visualization != null)
        {
            _form.Visualization.ToList().ForEach(tab =>
            {
                tabsName.Add(tab.Title);
            });
        }
        else
        {
            // A form without a visualization yields one empty title, matching the single Detail
            // tab.
            tabsName.Add(string.Empty);
        }

        return tabsName;
    }

    private void RunSetUpPresenterWithRefresh()
    {
        // The whole refresh runs on a thread-pool task.
        Task.Factory.StartNew(() =>
        {
            ShowSpinner(_l10NProvider.GetStringFor("loading", "Loading..."));
            Logger.Trace($"RunSetUpPresenterWithRefresh(coId = {_formData.ObjectId}, " +
                           $"ciId = {_formData.InstanceId}, viewId = {_formData.ViewId}, " +
                           $"parentCoId = {_formData.ParentCoId}, parentCiId = {_formData.ParentCiId}, " +
                           $"parentFieldId = {_formData.ParentFieldId})");
            // Syncs the current instance from the server before anything is discarded.
            var syncResult = _customInstanceController.SyncInstancesForSync(_formData.InstanceId.ToList(),
                _formData.ObjectId, GetRecordsLimit());
            // A refused sync leaves the form as it was and tells the user why.
            if (syncResult.Status != ResourceAccess.Ok)
            {
                HideSpinner();
                switch (syncResult.Status)
                {
                    case ResourceAccess.OfflineMode:
                        ShowMessage?.Invoke(_l10NProvider.GetStringFor("offline_mode_message", "You are in offline mode"));
                        break;
                    case ResourceAccess.RecordBeingSent:
                        ShowMessage?.Invoke(
                            _l10NProvider.GetStringFor("record_sending_message", "Please wait, record is being sent"));
                        break;
                    default:
                        ShowMessage?.Invoke(
                            syncResult.ErrorMessage ?? _l10NProvider.GetStringFor("unknown_error", "Unknown Error"));
                        break;
                }

                return;
            }

            // The presave is removed only after a successful sync, so the server copy replaces the
            // local edits.
            RemovePresave();
            _instance = GetInstanceBy(_formData.ObjectId, _formData.InstanceId);
            _formData.Inserted = _instance?.Inserted ?? true;
            _formData.FormItems.Clear();
            _formData.FormTabs.Clear();
            // Cleared so that ConstructFormItems does not skip the rebuild.
            _isFormCompleted = false;
            _notificationController.SetReadNotifiedInstanceBy(_formData.ObjectId, _formData.ViewId,
                _formData.InstanceId);
            var config = JsBuilderConfigWithUiActions()
                .SetCustomObjectId(_formData.ObjectId)
                .SetCreatedViewId(_formData.ViewId)
                .SetUiType("form")
                .SetFormUiObject(_formData.ObjectId, _formData.ParentCoId, _formData.ParentCiId, _formData.ViewId,
                    _formData.FormId);
            // The environment is built synchronously on this task with the same callbacks as
            // LoadDataFromPresave.
            _js = _jsEnvironmentBuilder.Build(config);
            _js.SetFormMode(_jsBgActionsPresenter.FormMode);
            _js.SetAction(IsInstanceNew() ? "create" : "edit");
            // Each refresh gets the full five timer retries.
            _reloadTryCount = 0;
            ConstructFormItemsFromDynamicParams();
            // Shows the spinner and waits for FormStatusChangeEvent to send the tab titles.
            RequestTabTitles();
        });
    }

    private void BuildAndUpdateTitle()
    {
        var co = _customObjectController.GetCustomObjectBy(_formData.ObjectId);
        var syncTime = _instance?.LastSyncTime ?? 0;
        // Starts from the localized singular object name, or "Unknown" when that yields null.
        var coTitle = _l10NProvider.GetStringFor(co?.Id ?? -1, "object.singular", co?.Singular)
            ?? _l10NProvider.GetStringFor("unknown", "Unknown");
        // The form name key is tried first, then form_name with the form's Name as the default.
        var formTitle = _l10NProvider.GetStringFor(_formData.ObjectId, $"forms.{_formData.FormId}.name", null)
            ?? _l10NProvider.GetStringFor(_formData.ObjectId, $"forms.{_formData.FormId}.form_name", _form?.Name);
        // A non-empty parsed form name replaces the object name as the title.
        var parsedFormTitle = ParseFormName(formTitle);
        if (!string.IsNullOrEmpty(parsedFormTitle))
        {
            coTitle = parsedFormTitle;
        }

        // Formats the last sync time against the server's current time.
        var syncString = syncTime.ToLastSyncDateFormat(_serverTimeProvider.CurrentTime);
        var instanceUpdate = _customInstanceController.GetModel().GetInstancesUpdate(_formData.ObjectId);
        // An update is flagged only for an existing, inserted instance whose object has
        // AvailableUpdates dated after its last sync. Update time T+5 min against last sync T
        // gives true; an update at T gives false.
        var isNeedUpdate = _formData.InstanceId > 0 && _formData.Inserted && instanceUpdate != null &&
                           instanceUpdate.Status == CustomInstancesUpdateStatuses.AvailableUpdates &&
                           instanceUpdate.Time.PortalToDateTime().Ticks - syncTime.ToDateTime().Ticks > 0;
        UpdateTitle(coTitle, syncString, isNeedUpdate);
        if (isNeedUpdate)
        {
            ShowErrorToast?.Invoke(_l10NProvider.GetStringFor("new_updates_available",
                "New updates are available\nPlease click `Sync` icon to see changes"));
        }
        else
        {
            Logger.Trace("Updates are not available");
            if (instanceUpdate != null)
            {
                Logger.Trace($"Updates status: {instanceUpdate.Status.GetDescription()}");
            }
        }

        // A separate check on the object's own status can show the same toast a second time.
        if (_formData.InstanceId > 0 && _formData.Inserted && co != null &&
            co.Status == CustomObjectStatuses.AvailableUpdates)
        {
            ShowErrorToast?.Invoke(_l10NProvider.GetStringFor("new_updates_available",
                "New updates are available\nPlease click `Sync` icon to see changes"));
        }
    }

    private string ParseFormName(string formName)
    {
        // Names with neither "{{" nor "}}" are returned unchanged.
        if (string.IsNullOrEmpty(formName) ||
            (!formName.Contains("{{") && !formName.Contains("}}")))
        {
            return formName;
        }

        // Only letters, digits and underscores count as an alias. "Order {{number}}" with number's
        // visible value A-17 becomes "Order A-17"; "{{ number }}" is left as is.
        var tokens = Regex.Matches(formName, @"\{\{([a-zA-Z0-9_]+)\}\}");

        foreach (Match token in tokens)
        {
            // An alias with no matching item is replaced by "".
            formName = formName.Replace(token.Value, GetFieldValue(token.Groups[1].Value) ?? string.Empty);
        }

        return formName;
    }

    private string GetFieldValue(string alias)
    {
        // The alias match ignores case and returns the visible value, not the stored one.
        return _formData.FormItems.FirstOrDefault(x => Equals(x.FieldAlias?.ToLower(), alias?.ToLower()))
            ?.FieldVisibleValue;
    }

    private bool IsPresavePresent()
    {
        // An existing instance looks up its own presave. A new one uses the smallest id listed
        // among the new-instance presaves under the same parent: ids -5 and -2 give -5.
        var instanceId = !IsInstanceNew()
            ? _formData.InstanceId
            : _presaveInstanceResource.GetNewInstances(_formData.ObjectId,
                _formData.ParentCoId,
                _formData.ParentCiId,
                _formData.ParentFieldId).OrderBy(x => x).FirstOrDefault();
        // An empty list gives 0, which falls back to the current instance id.
        if (instanceId == 0)
        {
            instanceId = _formData.InstanceId;
        }
        // Stores the match in _presaveInstance on each call, so the callers that check presence
        // then read this cached snapshot.
        _presaveInstance = _presaveInstanceResource.Get(_formData.ObjectId, instanceId).FirstOrDefault(x =>
            x.ParentCoId == _formData.ParentCoId && x.ParentCiId == _formData.ParentCiId &&
            x.ParentFieldId == _formData.ParentFieldId);
        return _presaveInstance != null;
    }

    private void ConstructFormItemsFromPresave()
    {
        // From here on, ReloadForm and later presave checks use the presave path instead of
        // deleting it.
        if (_setupSource == SetUpPresenterSource.AfterCreate)
        {
            _setupSource = SetUpPresenterSource.AfterRelatedForm;
        }

        // Attachments left on an earlier unsynced new instance are moved onto this one before the
        // items are built.
        CopyLocalAttachmentsForNew();
        ConstructFormItems(true, false);
    }

    private void CopyLocalAttachmentsForNew()
    {
        var isCo2 = GetCoEngine() > 1;
        // Existing instances are skipped: a non-negative id outside CO2, or Inserted under CO2.
        if (_formData.InstanceId >= 0 && !isCo2 || _formData.Inserted && isCo2)
        {
            return;
        }

        // Picks the other unsynced new instance with the smallest CiId, leaving out Sending ones
        // outside CO2. With current -9 and others -3 and -7, -7 is chosen; none gives 0.
        var lastNotSyncedInstanceId = _customInstanceController.GetNotSyncInstances(_formData.ObjectId)
            .Where(x => x.CiId != _formData.InstanceId &&
                        (!isCo2 && x.CiId < 0 &&
                         x.Status != CustomInstanceStatuses.Sending ||
                         isCo2 && !x.Inserted))
            .Min(x => (int?)x.CiId) ?? 0;
        if (lastNotSyncedInstanceId == 0)
        {
            return;
        }

        var lastInstance = _customInstanceController.GetInstanceBy(_formData.ObjectId, lastNotSyncedInstanceId);
        // The chosen instance is checked again against the same "new" rule after it is loaded.
        if (lastInstance == null || (lastInstance.CiId >= 0 && !isCo2 || lastInstance.Inserted && isCo2))
        {
            return;
        }

        // A null attachment list is treated as empty.
        foreach (var attachment in lastInstance.Attachments ?? new List<CustomAttachment>())
        {
            var fromSubPath = Zenralix.Interfaces.Components.Globals.Extensions.PathHelper
                .GetOriginAttachmentSubPath(attachment.Id, lastInstance.CoId, lastInstance.CiId, attachment.FileName);
            // Only attachments whose origin file exists locally are moved.
            if (_storageManager.IsFileExist(fromSubPath))
            {
                // TempId 0 makes the controller treat the copy as a new attachment record.
                var newAttachment = new AttachmentInfo(attachment) { TempId = 0 };
                var newAttachmentId = _customInstanceController.CreateAttachmentSync(_formData.ObjectId,
                    _formData.InstanceId, newAttachment, attachment.FieldId, attachment.IsFileField);
                var toSubPath = Zenralix.Interfaces.Components.Globals.Extensions.PathHelper.GetOriginAttachmentSubPath(
                    (int)newAttachmentId.Id, _formData.ObjectId, _formData.InstanceId, attachment.FileName);
                // A negative byte count means the copy failed, and the created record is then
                // deleted.
                var writtenBytes = _storageManager.CopyFile(fromSubPath, toSubPath);
                if (writtenBytes < 0)
                {
                    _customInstanceController.DeleteAttachmentSync(attachment.Id,
                        _formData.ObjectId, _formData.InstanceId);
                }
                else
                {
                    // After a successful copy the attachment joins _instance.Attachments and the
                    // source file is removed.
                    _instance.Attachments.Add(attachment);
                    _storageManager.DeleteFile(fromSubPath);
                }
            }
        }

        // The source instance is deleted even when some of its files could not be moved.
        DeleteNotSyncInstance(_formData.ObjectId, lastNotSyncedInstanceId);
    }
    
    private void RemoveLocalAttachmentsForNew()
    {
        var isCo2 = GetCoEngine() > 1;
        // Same guard as CopyLocalAttachmentsForNew: existing instances are left alone.
        if (_formData.InstanceId >= 0 && !isCo2 || _formData.Inserted && isCo2)
        {
            return;
        }

        // Collects every other unsynced new instance with the same filter, and all of them are
        // deleted.
        var instances = _customInstanceController.GetNotSyncInstances(_formData.ObjectId).Where(x => x.CiId != _formData.InstanceId &&
            (!isCo2 && x.CiId < 0 && x.Status != CustomInstanceStatuses.Sending ||
             isCo2 && !x.Inserted)).ToList();

        foreach (var instance in instances)
        {
            DeleteNotSyncInstance(_formData.ObjectId, instance.Id);
        }
    }

    private CustomInstance GetInstanceBy(int coId, int ciId)
    {
        var result = _customInstanceController.GetInstanceBy(coId, ciId);
        // A positive id not stored locally is fetched from the server once when online, and read
        // again only if the sync returns Ok.
        if (result == null && ciId > 0 && !IsOffline && SyncInstanceForSync(coId, ciId).Status == ResourceAccess.Ok)
        {
            return _customInstanceController.GetInstanceBy(coId, ciId);
        }

        return result;
    }

    private ResourceOperationResult SyncInstanceForSync(int coId, int ciId)
    {
        return _customInstanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());
    }

    private void ConstructFormItemsFromDynamicParams()
    {
        // Only AfterRelatedFormSave asks ConstructFormItems to write the presave after building.
        var isAfterRelatedForm = _setupSource == SetUpPresenterSource.AfterRelatedFormSave;
        // On AfterCreate the presave and other unsynced new instances are discarded, and the
        // source is reset so that a retry does not discard them again.
        if (_setupSource == SetUpPresenterSource.AfterCreate)
        {
            _setupSource = SetUpPresenterSource.NoSource;
            RemovePresave();
            RemoveLocalAttachmentsForNew();
        }

        ConstructFormItems(false, isAfterRelatedForm);
    }

    private void ConstructFormItems(bool usePresave, bool updatePresave)
    {
        // Runs on a thread-pool task and returns at once.
        Task.Factory.StartNew(() =>
        {
            try
            {
                // Skips a build that already finished, for example when a timer retry fires after
                // a later setup completed.
                if (_isFormCompleted)
                {
                    return;
                }
                var sw = Stopwatch.StartNew();
                    _formData.FormItems.Clear();
                    _formData.FormTabs.Clear();

                    // Each prefetch is kept if already present. GetVisibleForm and SetViewToJs use
                    // and clear them, so a value serves only one build.
                    if (_prefetchedForms == null)
                    {
                        _prefetchedForms = _customFormController.GetEntriesBy(_formData.ObjectId);
                    }

                    if (_prefetchedView == null)
                    {
                        _prefetchedView = _customViewController.GetEntryBy(_formData.ObjectId, _formData.ViewId);
                    }

                    if (_prefetchedCustomObject == null)
                    {
                        _prefetchedCustomObject = _customObjectController.GetCustomObjectBy(_formData.ObjectId);
                    }

                    // The action presenter loads its data before ConstructActions needs it.
                    _coFormActionsPresenter.PreFetchData(_formData.ObjectId);
                    Logger.Debug($"[PERF] ConstructFormItems prefetch +{sw.ElapsedMilliseconds}ms");

                    // Blocks until the background JS build started by the setup call finishes.
                    _js = _jsBuildTask.GetAwaiter().GetResult();
                    Logger.Debug($"[PERF] JsBuild ready +{sw.ElapsedMilliseconds}ms");
                    // Set before the scripts run, so RecalculateRelatedItemsConditions stays quiet
                    // until BuildRelatedFormSection.
                    _isConstructingForm = true;
                    BuildCoItems(usePresave);
                    Logger.Debug($"[PERF] BuildCoItems +{sw.ElapsedMilliseconds}ms");
                    // The form is chosen after the items exist, because form conditions are
                    // scripts that read field values.
                    _form = GetVisibleForm();
                    _formData.FormId = _form?.Id ?? -1;
                    // Actions, the attachments presenter, tabs and settings are set up in turn
                    // before the form reaches JS in SetFormToJsEnvironment.
                    ConstructActions();
                    SetupAttachmentsPresenter();
                    BuildTabs(usePresave);
                    BuildFormSettings(usePresave);
                    SetFormToJsEnvironment();
                    Logger.Debug($"[PERF] BuildTabs+settings +{sw.ElapsedMilliseconds}ms");
                    // Only a fresh build runs on_load and recomputes visible values and states; a
                    // presave build keeps the stored states.
                    if (!usePresave)
                    {
                        ExecuteOnLoadScripts();
                        ReCalculateVisibleValue();
                        ReCalculateFieldsScripts();
                        Logger.Debug($"[PERF] OnLoad+recalc scripts +{sw.ElapsedMilliseconds}ms");
                    }

                    // true only for AfterRelatedFormSave, and UpdatePresave then marks the
                    // snapshot Changed.
                    if (updatePresave)
                    {
                        UpdatePresave(true);
                    }

                    BuildAndUpdateTitle();
                    // Set before the event, so handlers that call IsTabsCompleted or
                    // GetFormItemCompleted see a completed form.
                    _isFormCompleted = true;
                    RaiseFormStatusChangeEvent();
                    ConstructFormActions();
                    _isConstructingForm = false;
                    Logger.Debug($"[PERF] ConstructFormItems total +{sw.ElapsedMilliseconds}ms (usePresave={usePresave})");
                    // Related data is raised last, with its server sync on a further task.
                    BuildRelatedFormSection();
            }
            catch (Exception error)
            {
                Logger.Error($"ConstructFormItems throw {error.Message} {error.StackTrace}", error);
                // Up to five retries, one second apart, so at most six attempts in total. A retry
                // that fires after the completed flag was already set returns at the guard above.
                if (_reloadTryCount < MaxReloadTryCount)
                {
                    _reloadTryTimer.Enabled = true;
                    _reloadTryCount++;
                    return;
                }
                // After the last retry the error reaches the user.
                HideSpinner();
                ShowMessage(error.Message);
            }

            // Runs after success and after the final failure, but not when a retry was scheduled.
            if (_instance != null && _instance.Status == CustomInstanceStatuses.Error)
            {
                ShowErrorToast(_instance.Message ?? _l10NProvider.GetStringFor("empty_error_msg", "Empty error message"));
            }
        });
    }
    
    private void SetInstanceToJsEnvironment()
    {
        // Passes every form item to JS as field data.
        _js.SetInstance(_formData.ObjectId, _formData.InstanceId, _formData.ParentCoId, _formData.ParentCiId,
            _formData.FormItems.Cast<IJsFieldData>().ToArray());
        // The parent link is set only when a parent object id is positive.
        if (_formData.ParentCoId > 0)
        {
            _js.SetParent(_formData.ParentCoId, _formData.ParentCiId);
        }
    }

    private void SetFieldToJsEnvironment(int fieldId)
    {
        // Ids of zero or less, as from common attachment changes, publish no field.
        if (fieldId <= 0)
        {
            return;
        }

        _js.SetField(GetFieldWrapper(fieldId));
        var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldId == fieldId);
        // Declares the globals oldValue and newValue before ChangeValueFor assigns them the
        // converted values.
        var tempOldValueScript = "var oldValue = null;";
        _js.Execute(tempOldValueScript);
        _js.ChangeValueFor("oldValue", GetJsOldValue(formItem));
        var tempNewValueScript = "var newValue = null";
        _js.Execute(tempNewValueScript);
        _js.ChangeValueFor("newValue", GetJsValue(formItem));
    }

    private IJsFieldData GetFieldWrapper(int fieldId)
    {
        return _formData.FormItems.FirstOrDefault(x => x.FieldId == fieldId);
    }

    private object GetJsOldValue(CustomObjectFormItem formItem)
    {
        // Converts the stored string by field type, subtype and multiselect, then turns it into a
        // JS value.
        var oldValue = CoTypeConverter.ConvertBy(formItem.OldValue, formItem.FieldType, formItem.FieldSubType,
            formItem.Multiselect);
        return _jsConverter.ToJsValue(oldValue);
    }

    private object GetJsValue(CustomObjectFormItem formItem)
    {
        var value = CoTypeConverter.ConvertBy(formItem.Value, formItem.FieldType, formItem.FieldSubType,
            formItem.Multiselect);
        return _jsConverter.ToJsValue(value);
    }

    private object GetJsValue(CustomObjectFormItem formItem, string strValue)
    {
        // Converts a proposed value that has not yet been stored on the item.
        var value = CoTypeConverter.ConvertBy(strValue, formItem.FieldType, formItem.FieldSubType,
            formItem.Multiselect);
        return _jsConverter.ToJsValue(value);
    }

    private CustomForm GetVisibleForm()
    {
        var forms = _prefetchedForms ?? _customFormController.GetEntriesBy(_formData.ObjectId);
        // The prefetched list is used once and then cleared.
        _prefetchedForms = null;
        // With no forms stored locally, they are synced and read again.
        if (forms.Count == 0)
        {
            _customFormController.SyncForCoBySync(_formData.ObjectId, 0);
            forms = _customFormController.GetEntriesBy(_formData.ObjectId);
        }

        // Still no forms throws, which ConstructFormItems logs and retries.
        if (forms.Count == 0)
        {
            throw new Exception(_l10NProvider.GetStringFor("cant_find_form_with_specif_coid", "Can't find form with specif coId =") +
                                $" {_formData.ObjectId}");
        }
        // Script logging is silenced during condition checks and turned back on in the finally
        // block, even when a form is returned.
        _js.SetLoggingSilent(true);
        try
        {
            // The first form by Order whose non-empty condition is true wins. Forms with Order 1
            // (no condition) and Order 2 (true condition) give form 2.
            var sortedForms = forms.OrderBy(o => o.Order).ToList();
            for (var i = 0; i < sortedForms.Count; i++)
            {
                var form = sortedForms[i];
                if (!string.IsNullOrEmpty(form.ScriptCondition) && _js.CalculateFunction(form.ScriptCondition, false))
                {
                    return form;
                }
            }

            // With no match, the first form in the original, unsorted list is used.
            return forms[0];
        }
        finally
        {
            _js.SetLoggingSilent(false);
        }
    }

    private void BuildCoItems(bool usePresave)
    {
        // The ViewAttachment permission rule is checked first; it controls the IsPhoto and IsVideo
        // flags of the new items.
        var isViewAttachmentsPermitted = HasPermissionForViewAttachments();

        if (usePresave)
        {
            FillFormItemsFromPresave(isViewAttachmentsPermitted);
        }
        else
        {
            FillFormItemsFromDynamicParams(isViewAttachmentsPermitted);
        }
        // Field values reach JS before the state scripts run, since those scripts read them.
        SetInstanceToJsEnvironment();
        if (usePresave)
        {
            GetStatesFromPresaveAndCalculatesForFormItems();
            return;
        }

        CalculatesFormItemsStates();
    }

    private void CalculatesFormItemsStates()
    {
        // Fields are matched to items by item.Id.
        var fields = _fieldsCache.GetFieldsBy(_formData.ObjectId);
        _formData.FormItems.ToList().ForEach(item =>
        {
            try
            {
                var field = fields.FirstOrDefault(x => x.Id == item.Id);
                if (field != null)
                {
                    item.IsRequired = CalculatesRequired(field, item.RequiredScript);
                    item.IsVisible = CalculatesVisible(field, item.VisibleScript);
                    // A required item with an empty value is forced enabled. For example, a
                    // required field whose read-only script is true stays editable until it has a
                    // value.
                    item.IsEnabled = (item.IsRequired && string.IsNullOrEmpty(item.FieldValue)) ||
                                     CalculatesEnabled(field, item.EnabledScript);
                }
            }
            catch (Exception error)
            {
                // A failing item is logged and the rest are still calculated.
                Logger.Error($"CalculatesFormItemsStates throw {error.Message} {error.StackTrace}", error);
            }
        });
    }

    private void GetStatesFromPresaveAndCalculatesForFormItems()
    {
        if (!IsPresavePresent())
        {
            Logger.Error("Error IsPresavePresent was true, BUT now false");
            return;
        }
        
        var presaveInstance = _presaveInstance;
        var fields = _fieldsCache.GetFieldsBy(_formData.ObjectId);
        foreach (var item in _formData.FormItems)
        {
            // Stored state and script overrides are copied for fields present in the snapshot.
            var currentPresaveInstanceField = presaveInstance?.Fields.FirstOrDefault(x => x.FieldId == item.Id);
            if (currentPresaveInstanceField != null)
            {
                item.IsRequired = currentPresaveInstanceField.IsRequired;
                item.RequiredScript = currentPresaveInstanceField.RequiredScript;
                item.IsVisible = currentPresaveInstanceField.IsVisible;
                item.VisibleScript = currentPresaveInstanceField.VisibleScript;
                item.IsEnabled = currentPresaveInstanceField.IsEnabled;
                item.EnabledScript = currentPresaveInstanceField.EnabledScript;
            }
            else
            {
                // Fields absent from the snapshot are calculated. Unlike
                // CalculatesFormItemsStates, this path has no forced-enabled rule for required
                // empty fields.
                var field = fields.FirstOrDefault(x => x.Id == item.Id);
                if (field != null)
                {
                    item.IsRequired = CalculatesRequired(field, item.RequiredScript);
                    item.IsVisible = CalculatesVisible(field, item.VisibleScript);
                    item.IsEnabled = CalculatesEnabled(field, item.EnabledScript);
                }
            }
        }
    }

    private void FillFormItemsFromPresave(bool isViewAttachmentsPermitted)
    {
        // A missing snapshot leaves the form with no items.
        if (!IsPresavePresent())
        {
            Logger.Error("Error IsPresavePresent was true, BUT now false");
            return;
        }
        
        foreach (var field in _fieldsCache.GetFieldsBy(_formData.ObjectId).ToList())
        {
            try
            {
                // A null instance skips every field, so no items are added.
                if (_instance == null || field == null)
                {
                    continue;
                }

                var presaveInstanceField = _presaveInstance.Fields.FirstOrDefault(x => x.FieldId == field.Id);
                var fieldVisibleValue = presaveInstanceField != null ? presaveInstanceField.FieldVisibleValue : string.Empty;
                var fieldVisibleValues = presaveInstanceField?.FieldVisibleValues ?? new List<string>();
                var fieldValue = presaveInstanceField != null ? presaveInstanceField.FieldValue : string.Empty;
                // For the "id" field with a stored value, value and visible values are read from
                // the instance instead of the snapshot.
                if (field.Alias == "id" && !string.IsNullOrEmpty(presaveInstanceField?.FieldValue ?? ""))
                {
                    var formItemsFactory = _formItemsFactoryCreator.Create(_instance);
                    fieldVisibleValue = formItemsFactory.GetFormItemVisibleValue(field);
                    fieldVisibleValues = formItemsFactory.GetFormItemVisibleValues(field);
                    fieldValue = formItemsFactory.GetFormItemValue(field);
                }
                // Attachments and comments always come from the instance, not the snapshot.
                var fieldAttachments = CreatePresentersAttachment(_instance.Attachments, field.Id);
                var fieldComments = CreatePresentersComments(_instance.Comments, field.Id);
                // Names come from the snapshot, or are localized under fields.{id}.name. The
                // attachment and comment flags default to false, true and true when the snapshot
                // has no entry.
                _formData.FormItems.Add(new CustomObjectFormItem
                {
                    FieldName = presaveInstanceField != null
                        ? presaveInstanceField.FieldName
                        : _l10NProvider.GetStringFor(
                            _formData.ObjectId, $"fields.{field.Id}.name", field.Name),
                    InitialFieldName = string.IsNullOrEmpty(presaveInstanceField?.InitialFieldName)
                        ? _l10NProvider.GetStringFor(
                            _formData.ObjectId, $"fields.{field.Id}.name", field.Name)
                        : presaveInstanceField.InitialFieldName,
                    FieldVisibleValue = fieldVisibleValue,
                    FieldVisibleValues = fieldVisibleValues,
                    ObjectId = _formData.ObjectId,
                    InstanceId = _formData.InstanceId,
                    FieldId = field.Id,
                    FieldAlias = field.Alias,
                    FieldType = field.FieldType,
                    FieldSubType = CalculateSubType(field),
                    IsBarcode = field.FieldType == CustomFieldType.Text && 
                                (field as ICustomFieldText)?.IsBarcode == true,
                    IsComment = field.IsComment,
                    IsPhoto = field.IsPhoto && isViewAttachmentsPermitted,
                    IsVideo = field.IsVideo && isViewAttachmentsPermitted,
                    IsSignature = field.FieldType == CustomFieldType.Text && 
                                  (field as ICustomFieldText)?.IsSignature == true,
                    SignatureHeader = field.FieldType == CustomFieldType.Text ? 
                        (field as ICustomFieldText)?.SignatureHeader ?? string.Empty : string.Empty,
                    SignatureText = field.FieldType == CustomFieldType.Text ? 
                        (field as ICustomFieldText)?.SignatureText ?? string.Empty : string.Empty,
                    MaxLength = field.FieldType == CustomFieldType.Text ?
                        (field as ICustomFieldText)?.MaxLength ?? 0 : 0,
                    FieldValue = fieldValue,
                    MinValue = field.GetMinValue(),
                    MaxValue = field.GetMaxValue(),
                    FieldAttachments = fieldAttachments,
                    OldFieldAttachments = fieldAttachments,
                    FieldComments = fieldComments,
                    Options = ConstructOptions(field),
                    FieldOptions = field.FieldOptions,
                    Multiselect = (field as ICustomFieldArray)?.Multiselect == true,
                    COName = _l10NProvider.GetStringFor(
                        _formData.ObjectId, $"object.name", _customObjectController.GetCustomObjectBy(_formData.ObjectId)?.Name ?? string.Empty),
                    IsOnlyDate = field.FieldType == CustomFieldType.DateTime &&
                                 (field as ICustomFieldDateTime)?.OnlyDate == true,
                    Hint = _l10NProvider.GetStringFor(
                        _formData.ObjectId, $"fields.{field.Id}.hint", field.Hint),
                    References = field.BuildPresenterReferences(),
                    HelpArticleId = field.ArticleId,
                    FieldActions = field.ActionIds.Count > 0
                        ? _coFormActionsPresenter.ConstructFieldActions(field.Id, field.Alias,
                            field.ActionIds, _formData.ObjectId, _formData.ViewId)
                        : new List<CustomActionPresenterItem>(),
                    IsAttachmentChanged = presaveInstanceField?.IsAttachmentChanged ?? false,
                    IsAttachmentEnabled = presaveInstanceField?.IsAttachmentEnabled ?? true,
                    IsCommentEnabled = presaveInstanceField?.IsCommentEnabled ?? true
                });
            }
            catch (Exception error)
            {
                // One failing field is logged and skipped.
                Logger.Error($"{error.Message} {error.StackTrace}", error);
            }
        }
    }

    private void FillFormItemsFromDynamicParams(bool isViewAttachmentsPermitted)
    {
        // Without an instance no items are built.
        if (_instance == null)
        {
            return;
        }
        
        // One factory reads every field's value and visible values from the instance.
        var formItemsFactory = _formItemsFactoryCreator.Create(_instance);
        var title = _l10NProvider.GetStringFor(_formData.ObjectId, "object.name",
            _customObjectController.GetCustomObjectBy(_formData.ObjectId)?.Name ?? string.Empty);

        var fields = _fieldsCache.GetFieldsBy(_formData.ObjectId).ToList();
        // One item is built per cached field, in cache order.
        for (int index = 0; index < fields.Count; index++)
        {
            var field = fields[index];
            var fieldId = field.Id;
            try
            {
                var fieldAttachments = CreatePresentersAttachment(_instance.Attachments, fieldId);
                var fieldComments = CreatePresentersComments(_instance.Comments, fieldId);
                 // Signature and length values are read from any field that implements
                 // ICustomFieldText, whatever its type.
                 _formData.FormItems.Add(new CustomObjectFormItem
                 {
                     FieldName = _l10NProvider.GetStringFor(
                         _formData.ObjectId, $"fields.{fieldId}.name", field.Name),
                     FieldVisibleValue = formItemsFactory.GetFormItemVisibleValue(field),
                     FieldVisibleValues = formItemsFactory.GetFormItemVisibleValues(field),
                     ObjectId = _formData.ObjectId,
                     InstanceId = _formData.InstanceId,
                     FieldId = fieldId,
                     FieldAlias = field.Alias,
                     FieldType = field.FieldType,
                     FieldSubType = CalculateSubType(field),
                     IsBarcode = field.FieldType == CustomFieldType.Text && 
                                 (field as ICustomFieldText)?.IsBarcode == true,
                     IsComment = field.IsComment,
                     IsPhoto = field.IsPhoto && isViewAttachmentsPermitted,
                     IsVideo = field.IsVideo && isViewAttachmentsPermitted,
                     IsSignature = field.FieldType == CustomFieldType.Text && 
                                   (field as ICustomFieldText)?.IsSignature == true,
                     SignatureHeader = (field as ICustomFieldText)?.SignatureHeader ?? string.Empty,
                     SignatureText = (field as ICustomFieldText)?.SignatureText ?? string.Empty,
                     MaxLength = (field as ICustomFieldText)?.MaxLength ?? 0,
                     FieldValue = formItemsFactory.GetFormItemValue(field),
                     MinValue = field.GetMinValue(),
                     MaxValue = field.GetMaxValue(),
                     FieldAttachments = fieldAttachments,
                     OldFieldAttachments = fieldAttachments,
                     FieldComments = fieldComments,
                     Options = ConstructOptions(field),
                     FieldOptions = field.FieldOptions,
                     Multiselect = (field as ICustomFieldArray)?.Multiselect == true,
                     COName = title,
                     IsOnlyDate = field.FieldType == CustomFieldType.DateTime &&
                                  (field as ICustomFieldDateTime)?.OnlyDate == true,                     
                     Hint = _l10NProvider.GetStringFor(
                         _formData.ObjectId, $"fields.{fieldId}.hint", field.Hint),
                     References = field.BuildPresenterReferences(),
                     HelpArticleId = field.ArticleId
                });
            }
            catch (Exception error)
            {
                // One failing field is logged and skipped.
                Logger.Error($"FillFormItemsFromDynamicParams throw {error.Message} {error.StackTrace}", error);
            }
        }
    }

    private bool HasPermissionForViewAttachments()
    {
        var permission = GetPermissionsBy(_formData.ObjectId)
            .FirstOrDefault(x => x.Action.Equals(PermissionNames.ViewAttachment.GetDescription()));
        // No ViewAttachment permission means viewing is allowed; otherwise its rule script
        // decides.
        return permission == null || CalculatesScript(permission.Rule);
    }

    private IList<CustomPermission> GetPermissionsBy(int coId)
    {
        // Permissions are synced and read again only when none are stored locally.
        var permissions = _customPermissionController.GetEntriesBy(coId);
        if (permissions.Count > 0)
        {
            return permissions;
        }
        
        _customPermissionController.SyncForCoBySync(coId, 0);
        return _customPermissionController.GetEntriesBy(coId);
    }

    private object CalculateSubType(ICustomField field)
    {
        // Only Enum, Integer, Float, Boolean and ConnectorGraph have a subtype; others and null
        // give null.
        switch (field?.FieldType)
        {
            case CustomFieldType.Enum:
            {
                return (field as ICustomFieldArray)?.SubType;
            }
            case CustomFieldType.Integer:
            {
                return (field as ICustomFieldInteger)?.SubType;
            }
            case CustomFieldType.Float:
            {
                return (field as ICustomFieldFloat)?.SubType;
            }
            case CustomFieldType.Boolean:
            {
                return (field as ICustomFieldBoolean)?.DisplayType;
            }
            case CustomFieldType.ConnectorGraph:
            {
                return (field as ICustomFieldConnectorGraph)?.SubType;
            }
            default:
                return null;
        }
    }

    private IList<OptionItem> ConstructOptions(ICustomField field)
    {
        var optionItems = new List<OptionItem>();
        // Only Enum fields get options, and each carries the translated labels.
        if (field.FieldType == CustomFieldType.Enum)
        {
            var options = GetTranslatedOptions(field.Id);
            (field as ICustomFieldArray)?.Options?.ToList().ForEach(item =>
            {
                optionItems.Add(new OptionItem(item, field, options));
            });
        }

        return optionItems;
    }

    private Dictionary<string, string> GetTranslatedOptions(int fieldId)
    {
        var optionsString = _l10NProvider.GetStringFor(_formData.ObjectId,
            $"fields.{fieldId}.values", null);
        if (!string.IsNullOrEmpty(optionsString))
        {
            // The translation is a JSON object of option to label, for example {"a":"Alpha"}; an
            // empty string gives an empty map.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(optionsString);
        }

        return new Dictionary<string, string>();
    }

    private string ConstructVisibleValue(ICustomField field)
    {
        if (field == null || _instance == null)
        {
            return string.Empty;
        }

        var formItemsFactory = _formItemsFactoryCreator.CreateExtended(_instance);
        var dynamicParam = _instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
        var val = _formData.FormItems.FirstOrDefault(x => x.FieldId == field.Id)?.FieldValue ?? string.Empty;
        // A Reference field shows nothing until its dependencies are filled, then keeps its
        // existing visible value.
        if (field.FieldType == CustomFieldType.Reference)
        {
            if (!IsDependentFromFill(field))
            {
                return string.Empty;
            }

            return _formData.FormItems.FirstOrDefault(x => x.FieldId == field.Id)?.FieldVisibleValue ?? val;
        }

        if (field.FieldType == CustomFieldType.Text)
        {
            return formItemsFactory.GetFormItemVisibleValueForText(field as ICustomFieldText, val);
        }

        if (field.FieldType == CustomFieldType.Signature)
        {
            return formItemsFactory.GetFormItemVisibleValueForSignature(val);
        }

        // The order of checks matters. An empty Boolean falls through to the empty check below and
        // shows "".
        if (field.FieldType == CustomFieldType.Boolean && !string.IsNullOrEmpty(val))
        {
            return formItemsFactory.GetFormItemVisibleValueForBoolean(val);
        }

        // Journal is formatted only when its value is empty.
        if (field.FieldType == CustomFieldType.Journal && string.IsNullOrEmpty(val))
        {
            return formItemsFactory.GetFormItemVisibleValueForJournal(dynamicParam, val);
        }

        // An empty value returns "" for every remaining type except Relation. An Enum with ""
        // returns here, before its formatter.
        if (val == string.Empty && field.FieldType != CustomFieldType.Relation)
        {
            return val;
        }

        if (field.FieldType == CustomFieldType.Enum)
        {
            return formItemsFactory.GetFormItemVisibleValueForEnum(field as ICustomFieldArray, val);
        }

        if (field.FieldType == CustomFieldType.DateTime)
        {
            return formItemsFactory.GetFormItemVisibleValueForDateTime(field as ICustomFieldDateTime, val);
        }

        // Relation and ReferenceToList keep the visible value already on the item.
        if (field.FieldType == CustomFieldType.Relation || field.FieldType == CustomFieldType.ReferenceToList)
        {
            return _formData.FormItems.FirstOrDefault(x => x.FieldId == field.Id)?.FieldVisibleValue ?? val;
        }
        
        return val;
    }

    private void ReCalculateVisibleValue()
    {
        _formData.FormItems.ToList().ForEach(item =>
        {
            var field = _fieldsCache.GetFieldsBy(_formData.ObjectId).FirstOrDefault(x => x.Id == item.FieldId);
            // Each item gets its field looked up by FieldId, and the value comes from the item's
            // current FieldValue.
            item.FieldVisibleValue = ConstructVisibleValue(field);
        });
    }

    private void UpdatePresave(bool wereChanges)
    {
        var presaveFields = new List<PresaveInstanceField>();
        // Snapshots every item's value, visible values, flags, states and script overrides.
        _formData.FormItems.ToList().ForEach(item =>
        {
            presaveFields.Add(new PresaveInstanceField
            {
                FieldId = item.Id,
                FieldName = item.FieldName,
                InitialFieldName = item.InitialFieldName,
                FieldValue = item.FieldValue,
                FieldVisibleValue = item.FieldVisibleValue,
                FieldVisibleValues = item.FieldVisibleValues ?? new List<string>(),
                FieldType = item.FieldType,
                FieldSubType = item.FieldSubType,
                IsOnlyDate = item.IsOnlyDate,
                IsComment = item.IsComment,
                IsVideo = item.IsVideo,
                IsPhoto = item.IsPhoto,
                IsSignature = item.IsSignature,
                IsBarcode = item.IsBarcode,
                IsEnabled = item.IsEnabled,
                IsRequired = item.IsRequired,
                IsVisible = item.IsVisible,
                EnabledScript = item.EnabledScript,
                RequiredScript = item.RequiredScript,
                VisibleScript = item.VisibleScript,
                IsAttachmentChanged = item.IsAttachmentChanged,
                IsAttachmentEnabled = item.IsAttachmentEnabled,
                IsCommentEnabled = item.IsCommentEnabled
            });
        });
        // Keeps the stored status, or NotForPost when there is no snapshot yet.
        var currentStatus = _presaveInstanceResource.Get(_formData.ObjectId, _formData.InstanceId).FirstOrDefault(x =>
                                x.ParentCoId == _formData.ParentCoId && x.ParentCiId == _formData.ParentCiId &&
                                x.ParentFieldId == _formData.ParentFieldId)?.Status ??
                            PresaveStatuses.NotForPost;
        // The old row is deleted and a new one inserted, instead of updating in place.
        _presaveInstanceResource.Delete(_formData.ObjectId, _formData.InstanceId, _formData.ParentCoId,
            _formData.ParentCiId, _formData.ParentFieldId, currentStatus);
        
        // Tabs are stored with section items as field aliases and the embedded view as JSON.
        // Status becomes Changed when wereChanges is true, so once Changed it stays Changed
        // through later false updates until the presave is removed.
        _presaveInstanceResource.Insert(new PresaveInstance
        {
            CoId = _formData.ObjectId,
            CiId = _formData.InstanceId,
            ViewId = _formData.ViewId,
            ParentCoId = _formData.ParentCoId,
            ParentCiId = _formData.ParentCiId,
            ParentFieldId = _formData.ParentFieldId,
            Fields = presaveFields,
            Tabs = _formData.FormTabs.Select(x => new PresaveFormTab()
            {
                Title = x.Title,
                Alias = x.Alias,
                IsVisible = x.IsVisible,
                Type = x.Type.GetDescription(),
                Sections = x.FormSections.Select(y => new PresaveFormSection()
                {
                    Title = y.Title,
                    Alias = y.Alias,
                    EmbeddedView = y.EmbeddedView != null ? Newtonsoft.Json.JsonConvert.SerializeObject(y.EmbeddedView) : null,
                    IsVisible = y.IsVisible,
                    FormItems = y.FormItems.Select(z => z.FieldAlias).ToList()
                }).ToList()
            }).ToList(),
            Status = wereChanges ? PresaveStatuses.Changed : currentStatus,
            IsAttachmentChanged = _formData.IsAttachmentChanged.Value,
            Inserted = _formData.Inserted
        });
        // Re-reads the row just written, so _presaveInstance matches the stored snapshot.
        _presaveInstance = _presaveInstanceResource.Get(_formData.ObjectId, _formData.InstanceId).FirstOrDefault(x =>
            x.ParentCoId == _formData.ParentCoId && x.ParentCiId == _formData.ParentCiId &&
            x.ParentFieldId == _formData.ParentFieldId);
        // Only the current new instance keeps a presave.
        ClearPreviousPresavesForNewInstances();
    }

    private void ReCalculateFieldsScripts()
    {
        _formData.FormItems.ToList().ForEach(item =>
        {
            var field = _fieldsCache.GetFieldsBy(_formData.ObjectId).FirstOrDefault(x => x.Id == item.FieldId);
            // Defaults apply unless a field or item script exists: not required, visible, enabled.
            item.IsRequired = false;
            item.IsVisible = true;
            item.IsEnabled = true;
            // The item's script overrides take part, as well as the field's own scripts.
            if (!string.IsNullOrEmpty(field?.RequiredScript) || !string.IsNullOrEmpty(item.RequiredScript))
            {
                item.IsRequired = CalculatesRequired(field, item.RequiredScript);
            }

            if (!string.IsNullOrEmpty(field?.HiddenScript) || !string.IsNullOrEmpty(item.VisibleScript))
            {
                item.IsVisible = CalculatesVisible(field, item.VisibleScript);
            }

            if (!string.IsNullOrEmpty(field?.ReadOnlyScript) || !string.IsNullOrEmpty(item.EnabledScript))
            {
                // A required empty item is forced enabled.
                item.IsEnabled = (item.IsRequired && string.IsNullOrEmpty(item.FieldValue)) ||
                                 CalculatesEnabled(field, item.EnabledScript);
            }
            
            // A Reference field stays disabled until its dependencies are filled.
            if (field != null && field.FieldType == CustomFieldType.Reference)
            {
                item.IsEnabled = item.IsEnabled && IsDependentFromFill(field);
            }
        });
    }

    private IList<CustomAttachmentPicture> CreatePresentersAttachment(IList<CustomAttachment> attachments,
        int fieldId)
    {
        var fieldAttachments = new List<CustomAttachmentPicture>();
        // Attachments of file fields are left out.
        if (attachments.Count > 0)
        {
            foreach (var attachment in attachments)
            {
                if (fieldId == attachment.FieldId && !attachment.IsFileField)
                {
                    // LocalAbsolutePath takes the attachment's FileName, which GetAttachmentName
                    // then reduces to a file name.
                    fieldAttachments.Add(new CustomAttachmentPicture
                    {
                        Id = attachment.Id,
                        ThumbServerRelativePath = attachment.ThumbServerRelativePath,
                        ServerRelativePath = attachment.ServerRelativePath,
                        LocalAbsolutePath = attachment.FileName
                    });
                }
            }
        }

        return fieldAttachments;
    }

    private IList<CustomCommentItem> CreatePresentersComments(IList<CustomComment> comments,
        int fieldId)
    {
        var fieldComments = new List<CustomCommentItem>();
        if (comments.Count > 0)
        {
            foreach (var comment in comments)
            {
                if (fieldId == comment.FieldId)
                {
                    // A comment counts as the current user's when CreatedBy is empty or contains
                    // both the user name and the surname. With UserName "alpha" and Surname
                    // "beta", "alpha beta" matches and "alpha" alone does not.
                    fieldComments.Add(new CustomCommentItem(comment)
                        { IsCurrentUser = string.IsNullOrEmpty(comment.CreatedBy) ||
                                          comment.CreatedBy.Contains(_userProfileController.UserProfile.UserName) &&
                                          comment.CreatedBy.Contains(_userProfileController.UserProfile.Surname)});
                }
            }
        }

        return fieldComments;
    }

    private bool CalculatesRequired(ICustomField field, string requiredScript = "")
    {
        // The literal texts "true" and "false" override the field's RequiredScript. Anything else,
        // including null, runs that script.
        if ((requiredScript ?? string.Empty).Equals("true"))
        {
            return true;
        }

        if ((requiredScript ?? string.Empty).Equals("false"))
        {
            return false;
        }
        
        return CalculatesScript(field.RequiredScript);
    }

    private bool CalculatesVisible(ICustomField field, string visibleScript = "")
    {
        // System fields are always hidden, before any override.
        if (field.IsSystem)
        {
            return false;
        }

        if ((visibleScript ?? string.Empty).Equals("true"))
        {
            return true;
        }

        if ((visibleScript ?? string.Empty).Equals("false"))
        {
            return false;
        }
        
        // HiddenScript is inverted: true means hidden, so visible is false.
        return !CalculatesScript(field.HiddenScript);
    }

    private bool CalculatesEnabled(ICustomField field, string enabledScript = "")
    {
        if ((enabledScript ?? string.Empty).Equals("true"))
        {
            return true;
        }

        if ((enabledScript ?? string.Empty).Equals("false"))
        {
            return false;
        }
        
        // ReadOnlyScript is inverted: true means read-only, so enabled is false.
        return !CalculatesScript(field.ReadOnlyScript);
    }

    private bool IsDependentFromFill(ICustomField field)
    {
        if (field.FieldType == CustomFieldType.Reference || field.FieldType == CustomFieldType.Relation)
        {
            // Only Reference and Relation fields with DependentFrom ids are checked; other fields
            // count as filled.
            if (((field as ICustomFieldReferenceBase)?.DependentFrom?.Count ?? 0) > 0)
            {
                foreach (var id in ((ICustomFieldReferenceBase)field).DependentFrom)
                {
                    var item = _formData.FormItems.FirstOrDefault(x => x.Id == id);
                    // A dependency with an empty Value blocks. Dependency ids that have no item
                    // are ignored.
                    if (item != null && string.IsNullOrEmpty(item.Value))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    private bool CalculatesScript(string script)
    {
        // Evaluates a script as a boolean in the current JS environment.
        return _js.CalculateFunction(script, false);
    }

    private void ExecuteOnLoadScripts()
    {
        // Emptied first, because on_load scripts register their callbacks again through
        // OnAddFieldChangeCallback, which rejects duplicates.
        _onFieldChangeCallbacks.Clear();
        ExecuteScript("on_load");
    }

    private void ExecuteOnChangeScripts()
    {
        ExecuteScript("on_change");
    }

    private bool ExecuteOnChangeCallbacks(string newValue, int fieldId)
    {
        // A field with no callback accepts the value, returning true.
        if (!_onFieldChangeCallbacks.TryGetValue(fieldId, out var callback))
        {
            return true;
        }

        var formItem = _formData.FormItems.FirstOrDefault(x => x.FieldId == fieldId);
        // An unknown field is logged and accepted.
        if (formItem == null)
        {
            Logger.Error($"CustomObjectFormPresenter.ExecuteOnChangeCallbacks(fieldId: {fieldId}) formItem not found");
            return true;
        }
        
        // The old value is the item's current value; the new value is the proposed string,
        // converted by the same field type.
        var oldValueAsJsValue = GetJsValue(formItem);
        var newValueAsJsValue = GetJsValue(formItem, newValue);

        bool result = true;
        try
        {
            // The field is published to JS before the callback runs, so the callback can read it.
            SetFieldToJsEnvironment(fieldId);
            result = callback.Invoke(oldValueAsJsValue, newValueAsJsValue);
        }
        catch (Exception error)
        {
            // A throwing callback is logged and counts as true.
            Logger.Error($"CustomObjectFormPresenter.ExecuteOnChangeCallbacks(fieldId: {fieldId}) throw {error.Message} {error.StackTrace}", error);
        }

        return result;
    }

    private void ExecuteScript(string typeOfScript)
    {
        var uiRules = GetUiRules(_formData.ObjectId).ToList();
        uiRules.ForEach(rule =>
        {
            // Only rules for the requested event with a non-empty script run, in list order.
            if (!rule.Event.Equals(typeOfScript) || string.IsNullOrEmpty(rule.Script))
            {
                return;
            }

            try
            {
                _js.Execute(rule.Script);
            }
            catch (Exception error)
            {
                // A failing rule is logged and the others still run.
                Logger.Error($"Script [{rule.Script}] throw {error.Message} {error.StackTrace}", error);
            }
        });
    }

    private IList<CustomUIRule> GetUiRules(int coId)
    {
        var uiRules = _customUiRuleController.GetEntriesBy(coId);
        var co = _customObjectController.GetCustomObjectBy(coId);
        // Rules are synced again when the object is not found or its stored rule hash differs from
        // the local one.
        if (co == null || co.Hashes.UiRules != _customUiRuleController.GetModel().GetHash(coId))
        {
            _customUiRuleController.SyncForCoBySync(coId, 0);
            uiRules = _customUiRuleController.GetEntriesBy(coId);
        }

        return uiRules;
    }

    private void OnFormActionCompleteEvent(object sender, BoolEventArgs args)
    {
        // A successful action recalculates states and visible values and stores the presave
        // without marking it Changed.
        if (args.State)
        {
            ReCalculateFieldsScripts();
            ReCalculateVisibleValue();
            UpdatePresave(false);
            RaiseChangeCustomObjectFormItemsEvent();
        }
        else
        {
            // A failed action only refreshes the RTL items.
            BuildRtlItems();
        }
    }

    private void ConstructActions()
    {
        // The presenter is set up before the field actions are built.
        SetupActionPresenter();
        ConstructFieldsActions();
    }

    private void SetupActionPresenter()
    {
        SetViewToJs(_formData.ObjectId, _formData.ViewId);

        // The action presenter shares this form's JS environment and data. Its create, update and
        // delete hooks call the send and delete operations, and the required-field check runs as
        // its before-function.
        _coFormActionsPresenter.SetJsEnvironment(_js);
        _coFormActionsPresenter.SetCustomObjectFormData(_formData);
        _coFormActionsPresenter.SysDefBeforeFunc = CoFormSendOperation.AllRequiredFieldAreFilled;
        _coFormActionsPresenter.CustomActionCreate = CoFormSendOperation.SendCreateForm;
        _coFormActionsPresenter.CustomActionUpdate = CoFormSendOperation.SendUpdateForm;
        _coFormActionsPresenter.CustomActionDelete = CoFormDeleteOperation.DeleteFormWithConfirm;
    }

    private void SetViewToJs(int coId, int viewId)
    {
        var jsView = new Zenralix.Interfaces.Presenters.Common.JsWrappers.JsViewWrapper();
        // The prefetched object and view are used once and then cleared.
        var customObject = _prefetchedCustomObject ?? _customObjectController.GetCustomObjectBy(coId);
        _prefetchedCustomObject = null;
        if (customObject != null)
        {
            jsView.modelAlias = customObject.Alias;
        }

        var customView = _prefetchedView ?? _customViewController?.GetEntryBy(coId, viewId);
        _prefetchedView = null;
        if (customView != null)
        {
            jsView.alias = customView.Alias;
        }

        // Scripts read the model alias and view alias from this wrapper.
        _js.SetView(jsView);
    }

    private void ConstructFormActions()
    {
        // Loads the form-level actions for this object, view and instance.
        _coFormActionsPresenter.PrepareCustomObjectFormActionsData(_formData.ObjectId,
            _formData.ViewId, _formData.InstanceId);
    }

    private void ConstructFieldsActions()
    {
        Logger.Debug("Perform ConstructFieldActions");
        
        var fields = _fieldsCache.GetFieldsBy(_formData.ObjectId);
        _formData.FormItems.ToList().ForEach(item =>
        {
            var field = fields.FirstOrDefault(x => x.Id == item.FieldId);
            if (field != null)
            {
                // Overwrites any field actions built in FillFormItemsFromPresave, so every item
                // ends with actions from this pass.
                item.FieldActions = _coFormActionsPresenter.ConstructFieldActions(field.Id, field.Alias,
                    field.ActionIds, _formData.ObjectId,
                    _formData.ViewId);
            }
            else
            {
                item.FieldActions = new List<CustomActionPresenterItem>();
            }
        });
    }

    private void SetupAttachmentsPresenter()
    {
        // The attachments operation receives the same JS environment.
        _makeCustomAttachmentsItemsOperation.InitEnvironment(_js);
    }

    private static void NullAction(string question, Action yesAction, Action noAction)
    {
        // The default Confirm answers no at once.
        noAction.Invoke();
    }

    private void RaiseInitialRelatedItems()
    {
        RaiseRelatedItems(GetInitialRelatedListItems);
    }

    private void RaiseUpdatedRelatedItems()
    {
        // Runs on a background task from BuildRelatedFormSection, with a server sync.
        RaiseRelatedItems(() => GetUpdatedRelatedListItems(true));
    }

    private void RaiseRelatedItems(Func<IList<RelatedViewPresenterItem>> GetRelatedItems)
    {
        // A null delegate gives args with a null list.
        var relatedArgs = new CustomObjectRelatedItemsArgs(GetRelatedItems?.Invoke());
        RaiseCompletedCustomObjectRelatedItemsEvent(relatedArgs);
    }

    private IList<RelatedViewPresenterItem> GetInitialRelatedListItems()
    {
        IList<RelatedViewPresenterItem> relatedList = new List<RelatedViewPresenterItem>();
        // A negative instance id or an empty form gives no related items.
        if (_formData.InstanceId < 0 || _formData.FormItems.Count == 0)
        {
            return relatedList;
        }

        if (_form?.RelatedList == null)
        {
            return relatedList;
        }

        SetJsEnvironmentRelatedOperation();
        foreach (var item in _form.RelatedList.ToList())
        {
            // An empty condition always includes the item; otherwise the condition script must
            // return true.
            if (string.IsNullOrEmpty(item.Condition) || CalculatesScript(item.Condition))
            {
                var co = _customObjectController?.GetCustomObjectBy(item.CoId);
                var status = RelatedItemStatuses.None;
                CustomInstanceView instanceView = null;
                // A view the user cannot open is marked Forbidden and not read.
                if (!_accessScriptChecker.CanOpenView(item.CoId, item.ViewId, _formData.ToJsData(), out _))
                {
                    status = RelatedItemStatuses.Forbidden;
                }
                else
                {
                    instanceView = _customInstanceViewController.GetRelatedInstanceView(item.ViewId,
                        item.CoId, _formData.InstanceId, _formData.ObjectId, item.FieldId, null);
                    // Offline leaves the status None. Online, Updated means a local view exists
                    // and Received means none does.
                    if (!IsOffline)
                    {
                        status = instanceView != null ? RelatedItemStatuses.Updated : RelatedItemStatuses.Received;
                    }
                }
                relatedList.Add(new RelatedViewPresenterItem
                {
                    Id = item.Id,
                    CoId = item.CoId,
                    CoAlias = co?.Alias ?? string.Empty,
                    ParentCoId = _formData.ObjectId,
                    ViewId = item.ViewId,
                    Count = instanceView?.Count ?? 0,
                    Status = status,
                    ViewName = GetRelatedItemViewName(item, co),
                    ParentCiId = _formData.InstanceId,
                    FormId = _form.Id,
                    FieldId = item.FieldId
                });
            }
        }

        return relatedList;
    }

    private IList<RelatedViewPresenterItem> GetUpdatedRelatedListItems(bool needSync)
    {
        Logger.Debug("GetUpdatedRelatedListItems start");
        IList<RelatedViewPresenterItem> relatedList = new List<RelatedViewPresenterItem>();
        // A negative instance id has no server-side related data.
        if (_formData.InstanceId < 0)
        {
            return relatedList;
        }

        if (_form?.RelatedList == null)
        {
            return relatedList;
        }

        SetJsEnvironmentRelatedOperation();

        // The third element records whether the user may open the view.
        var filteredItems = new List<(CustomFormRelatedItem Item, CustomObject Co, bool fao)>();
        foreach (var item in _form.RelatedList.ToList())
        {
            if (string.IsNullOrEmpty(item.Condition) || CalculatesScript(item.Condition))
            {
                var co = _customObjectController?.GetCustomObjectBy(item.CoId);
                var canOpen = _accessScriptChecker.CanOpenView(item.CoId, item.ViewId, _formData.ToJsData(), out _);
                filteredItems.Add((item, co, canOpen));
            }
        }

        var syncResults = new ConcurrentDictionary<int, ResourceOperationResult>();
        // Syncs every permitted view in parallel and waits for all of them; offline or with
        // needSync false, no sync is made.
        if (needSync && !IsOffline)
        {
            Task.WaitAll(filteredItems
                .Where(e => e.Item3)
                .Select(e => Task.Run(() =>
                {
                    var result = _customInstanceViewController.SyncRelatedInstanceViewFromServerByTimeSync(
                        e.Item.Id, e.Item.CoId, _formData.InstanceId, _formData.ObjectId, e.Item.FieldId, 0, 0);
                    // Results are keyed by the related item's id, cast to int.
                    syncResults[(int)e.Item.Id] = result;
                }))
                .ToArray());
        }

        foreach (var (item, co, fao) in filteredItems)
        {
            RelatedItemStatuses status;
            if (!fao)
            {
                status = RelatedItemStatuses.Forbidden;
            }
            else if (IsOffline)
            {
                status = RelatedItemStatuses.None;
            }
            else if (needSync)
            {
                // A permitted item with no recorded result is treated as Inconsistent, which maps
                // to Loading like Ok; any other status maps to Error.
                var syncResult = syncResults.TryGetValue((int)item.Id, out var r) ? r :
                    new ResourceOperationResult(-1, ResourceAccess.Inconsistent, "");
                status = syncResult.Status == ResourceAccess.Ok ||
                                syncResult.Status == ResourceAccess.Inconsistent
                    ? RelatedItemStatuses.Loading
                    : RelatedItemStatuses.Error;
            }
            else
            {
                status = RelatedItemStatuses.Loading;
            }

            // The count comes from the local view, or else from counting matching local instances.
            var instanceView = _customInstanceViewController.GetRelatedInstanceView(item.ViewId,
                item.CoId, _formData.InstanceId, _formData.ObjectId, item.FieldId, null);
            relatedList.Add(new RelatedViewPresenterItem
            {
                Id = item.Id,
                CoId = item.CoId,
                CoAlias = co?.Alias ?? string.Empty,
                ParentCoId = _formData.ObjectId,
                ViewId = item.ViewId,
                Count = instanceView?.Count ??
                        GetSuitLocalInstancesFor(item)?.Count ?? 0,
                Status = status,
                ViewName = GetRelatedItemViewName(item, co),
                ParentCiId = _formData.InstanceId,
                FormId = _form.Id,
                FieldId = item.FieldId
            });
        }

        return relatedList;
    }

    private IList<CustomInstance> GetSuitLocalInstancesFor(CustomFormRelatedItem item)
    {
        var fields = _fieldsCache.GetFieldsBy(item.CoId);
        var field = fields.FirstOrDefault(x => x.Id == item.FieldId);
        var conditions = new List<ICondition>();
        if (!string.IsNullOrEmpty(field?.Alias))
        {
            // Matches instances whose linking field equals the current instance id. Without a
            // field alias, no condition is added.
            conditions.Add(_instanceConditionFactory.CreateEqualCondition(field.Alias, _formData.InstanceId));
        }
        var filter = GetFilterBy(item);
        // An empty filter, or the text "true" in any case, accepts every instance; otherwise the
        // filter service decides.
        return GetCustomInstancesBy(item.CoId, conditions).Where(instance => string.IsNullOrEmpty(filter) ||
        filter.ToLower().Equals("true") || _filterCalculationService.IsSuit(filter, instance, fields)).ToList();
    }

    private string GetFilterBy(CustomFormRelatedItem item)
    {
        // A view with no filter is looked up with id -1, which yields "".
        var filterId = _customViewController.GetEntryBy(item.CoId, item.ViewId)?.Filter?.Id;
        return _filterController.GetEntryBy(item.CoId, filterId ?? -1)?.Condition ?? string.Empty;
    }

    private IList<CustomInstance> GetCustomInstancesBy(int coId, IList<ICondition> conditions)
    {
        // Reads the matching internal ids from the local model, then loads those instances.
        var relatedInstancesInternalIds = _customInstanceController.GetModel().GetLocalInstancesBy(coId, conditions);
        return _customInstanceController.GetSpecifiedInstances(relatedInstancesInternalIds, coId);
    }

    private void ClearPreviousPresavesForNewInstances()
    {
        // Only a new instance clears other presaves.
        if (!IsInstanceNew())
        {
            return;
        }
        
        foreach (var instanceId in 
                 _presaveInstanceResource.GetNewInstances(_formData.ObjectId,
                     _formData.ParentCoId,
                     _formData.ParentCiId,
                     _formData.ParentFieldId))
        {
            // Keeps the current instance's presave and deletes the rest under the same parent.
            if (instanceId != _formData.InstanceId)
            {
                _presaveInstanceResource.Delete(_formData.ObjectId, instanceId, _formData.ParentCoId,
                    _formData.ParentCiId, _formData.ParentFieldId);
            }
        }
    }

    private void DeleteNotSyncInstance(int coId, int ciId)
    {
        try
        {
            _customInstanceController.DeleteNotSyncInstance(coId, ciId);
        }
        catch (Exception error)
        {
            // Delete errors are logged at Debug and ignored, so the copy and cleanup paths go on.
            Logger.Debug($"DeleteNotSyncInstance(coId = {coId}, ciId = {ciId}) throws error: " +
                           $"{error.Message} {error.StackTrace}", error);
        }
    }
    
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectFormPresenter>();
    /// <summary>
    /// Interval of the retry timer, in milliseconds.
    /// </summary>
    private const int OneSecond = 1000;
    /// <summary>
    /// Number of retries after the first failed construction.
    /// </summary>
    private const int MaxReloadTryCount = 5;

    private readonly ICustomObjectController _customObjectController;
    private readonly ICustomFormController _customFormController;
    private readonly ICustomInstanceController _customInstanceController;
    private readonly ICacheLogic _fieldsCache;
    private readonly ICustomPermissionController _customPermissionController;
    private readonly ICustomObjectFormRelatedOperation _coFormRelatedOperation;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly ICustomUiRuleController _customUiRuleController;
    private readonly ICustomViewController _customViewController;
    private readonly ICustomObjectFormPresenterData _formData;
    private readonly IJsUiActionsPresenter _jsUiActionsPresenter;
    private readonly IJsBgActionsPresenter _jsBgActionsPresenter;
    private readonly ICustomObjectFormActionsPresenterExtended _coFormActionsPresenter;
    private readonly IMakeCustomAttachmentsItemsOperation _makeCustomAttachmentsItemsOperation;
    private readonly ICustomInstanceNotificationController _notificationController;
    private readonly IUserProfileController _userProfileController;
    private readonly IL10NProvider _l10NProvider;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IJsConverter _jsConverter;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly IFormItemsFactoryCreator _formItemsFactoryCreator;
    private readonly IPresaveInstanceResource _presaveInstanceResource;
    private readonly ICustomInstanceViewController _customInstanceViewController;
    private readonly IAccessScriptChecker _accessScriptChecker;
    private readonly ICustomInstanceConditionFactory _instanceConditionFactory;
    private readonly ICustomFilterController _filterController;
    private readonly IFilterCalculationService _filterCalculationService;
    private readonly Zenralix.Interfaces.Components.CommonComponents.IStorageManager _storageManager;
    /// <summary>
    /// Cache filled by IsPresavePresent and UpdatePresave and cleared by RemovePresave.
    /// </summary>
    private PresaveInstance _presaveInstance;
    private readonly Timer _reloadTryTimer;
    /// <summary>
    /// Index of the visualization tab last requested; -1 until RequestCustomObjectFormItems sets
    /// it.
    /// </summary>
    private int _tabPosition;
    /// <summary>
    /// False while construction is pending; guards ConstructFormItems and the completion waits.
    /// </summary>
    private bool _isFormCompleted;
    /// <summary>
    /// Form chosen by GetVisibleForm; it drives tabs, related lists and item filtering.
    /// </summary>
    private CustomForm _form;
    /// <summary>
    /// Environment used by every script call, assigned from _jsBuildTask or built directly during a
    /// refresh.
    /// </summary>
    private IJsEnvironment _js;
    /// <summary>
    /// Started by each setup call and awaited at construction time.
    /// </summary>
    private Task<IJsEnvironment> _jsBuildTask;
    /// <summary>
    /// One-use prefetch values, cleared by GetVisibleForm and SetViewToJs.
    /// </summary>
    private IList<CustomForm> _prefetchedForms;
    private CustomView _prefetchedView;
    private CustomObject _prefetchedCustomObject;
    /// <summary>
    /// True between building items and finishing actions; suppresses related recalculation.
    /// </summary>
    private bool _isConstructingForm;
    private CustomInstance _instance;
    /// <summary>
    /// The setup origin, which chooses presave or dynamic rebuilds. ConstructFormItemsFromPresave
    /// and ConstructFormItemsFromDynamicParams rewrite it.
    /// </summary>
    private SetUpPresenterSource _setupSource;
    /// <summary>
    /// Retries used so far; reset on each setup.
    /// </summary>
    private int _reloadTryCount;
    /// <summary>
    /// Set by common attachment changes and consumed by OnCommonAttachmentsChanged.
    /// </summary>
    private bool _needOnChangeCall;
    private readonly IDictionary<int, Func<object, object, bool>> _onFieldChangeCallbacks;
}
