/*
 * Acts as a presenter for background script actions: it turns requests to create or open a
 * custom-object record into calls on host-supplied UI callbacks, and holds helpers that build form
 * items for such a record. CreateOnView and OpenRecord first find an existing local instance or
 * create one, then hand its id to OpenFormOnMap or OpenForm. Until the host replaces them, every
 * callback is a stub that only logs an error; ResetActions restores those stubs and also clears
 * the parent ids, so SetParentIds must be called after any reset. The helpers compute display
 * values, syncing referenced fields, instances, permissions and UI rules when they are missing
 * locally, and evaluate field scripts through the JS environment in _js.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using System.Diagnostics;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Presenters.Extensions;

namespace Zenralix.Implementations.Presenters.JsBgActions.Standard;

public class JsBgActionsPresenterStandard : IJsBgActionsPresenter
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsBgActionsPresenterStandard>();
    private readonly ICustomInstanceController _customInstanceController;
    private readonly ICustomFieldController _customFieldController;
    private readonly IPresaveInstanceResource _presaveInstanceResource;
    private readonly ICustomPermissionController _customPermissionController;
    private readonly ICustomObjectController _customObjectController;
    private readonly ICustomUiRuleController _customUiRuleController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IL10NProvider _l10NProvider;
    /// <summary>
    /// JS environment that the permission, field-state and UI-rule helpers evaluate scripts
    /// against.
    /// </summary>
    private IJsEnvironment _js;

    /// <summary>
    /// Parent context stored by SetParentIds and reset to zero by ResetActions.
    /// </summary>
    private int _parentCoId;
    private int _parentCiId;
    private int _parentFieldId;

    public JsBgActionsPresenterStandard(
        ICustomInstanceController customInstanceController,
        ICustomFieldController customFieldController,
        IPresaveInstanceResource presaveInstanceResource,
        ICustomPermissionController customPermissionController,
        ICustomObjectController customObjectController,
        ICustomUiRuleController customUiRuleController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IRemoteSettingsController remoteSettingsController,
        IL10NProvider l10NProvider)
    {
        _customInstanceController = customInstanceController;
        _customFieldController = customFieldController;
        _presaveInstanceResource = presaveInstanceResource;
        _customPermissionController = customPermissionController;
        _customObjectController = customObjectController;
        _customUiRuleController = customUiRuleController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _remoteSettingsController = remoteSettingsController;
        _l10NProvider = l10NProvider;
        // Installs the logging stubs and zero parent ids, so every callback property is non-null
        // right after construction.
        ResetActions();
    }

    /// <summary>
    /// Host-assigned callbacks; they are invoked with ?.Invoke, so assigning null turns the
    /// matching action into a no-op instead of an exception.
    /// </summary>
    public string FormMode { get; set; }
    public Action<string> SetMapMode { get; set; }
    public Action<int, int, string> OpenFormOnMap { get; set; }
    public Action<int, int, int, int, string, AccessMode> OpenForm { get; set; }
    public Action CloseFormOnMap { get; set; }
    public Action GoBack { get; set; }
    public Action<int, int, string, IDictionary<string, object>, AccessMode> OpenView { get; set; }
    public Func<IJsCoordinates> GetMapViewCoordinates { get; set; }
    public Func<string> GetMapMode { get; set; }

    public void CreateOnView(int coId, int viewId, IList<KeyValuePair<string, object>> inputParams, string formMode)
    {
        // The instance is looked up or created before the callback runs, so the callback receives
        // the instance's own CiId (for example the id of a freshly created local instance), not
        // the requested ciId of 0.
        var instance = PrepareCustomInstance(coId, 0, viewId, inputParams, formMode);
        OpenFormOnMap?.Invoke(coId, instance.CiId, formMode);
    }

    public void OpenRecord(int coId, int ciId, int viewId, IList<KeyValuePair<string, object>> inputParams)
    {
        // Same lookup-or-create as CreateOnView; the parent ids passed on come from the instance,
        // not from the values stored by SetParentIds.
        var instance = PrepareCustomInstance(coId, ciId, viewId, inputParams);
        OpenForm?.Invoke(coId, instance.CiId, instance.ParentCoId, instance.ParentCiId, null, AccessMode.ACCESS_MODE_UNDEFINED);
    }

    public void ResetActions()
    {
        Logger.Debug("Reset actions");
        // Form mode falls back to the EDIT description on every reset.
        FormMode = ContextFormModes.EDIT.GetDescription();
        SetMapMode = mode => { Logger.Error("SetMapMode stub"); };
        OpenFormOnMap = (coId, ciId, formMode) => { Logger.Error("OpenFormOnMap stub"); };
        // ReSharper disable once UnusedParameter.Local
        OpenForm = (coId, ciId, parentCoId, parentCiId, field, accessMode) => { Logger.Error("OpenForm stub"); };
        CloseFormOnMap = () => { Logger.Error("CloseFormOnMap stub"); };
        GoBack = () => { Logger.Error("GoBack stub"); };
        // ReSharper disable once UnusedParameter.Local
        OpenView = (coId, ciId, conditions, options, accessMode) =>
        {
            Logger.Error("OpenView stub");
        };
        GetMapViewCoordinates = () =>
        {
            Logger.Error("GetMapViewCoordinates stub");
            // Returns an object whose coordinates are all zero rather than null, so callers can
            // read it without a null check.
            return new JsCoordinatesNullClass();
        };
        GetMapMode = () =>
        {
            Logger.Error("GetMapMode stub");
            // The stub still reports the "normal" map mode so callers get a usable string.
            return "normal";
        };
        // Clearing the parent ids here means a reset after SetParentIds discards them.
        _parentCoId = default;
        _parentCiId = default;
        _parentFieldId = default;
    }

    public void SetParentIds(int parentCoId, int parentCiId, int parentFieldId)
    {
        _parentCoId = parentCoId;
        _parentCiId = parentCiId;
        _parentFieldId = parentFieldId;
    }

    private CustomInstance PrepareCustomInstance(int coId, int ciId, int viewId, IList<KeyValuePair<string, object>> inputParams, string formMode = null)
    {
        // Looks up the instance by object and instance id; if none exists, creates a local one for
        // the object and view with zero parent ids.
        var localInstance = _customInstanceController.GetInstanceBy(coId, ciId) ??
                            _customInstanceController.CreateLocalInstance(coId, viewId, 0, 0, false);

        return localInstance;
    }

    /// <summary>
    /// Reads the engine version from remote settings; any exception, including missing settings,
    /// yields 1, which IsInstanceNew treats as the old engine.
    /// </summary>
    private float GetCoEngine()
    {
        try
        {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch (Exception)
        {
            return 1F;
        }
    }

    private bool IsInstanceNew(CustomInstance instance)
    {
        // Only a version strictly above 1.0 counts as the new engine. Example: CoEngine 2.0 with
        // Inserted false gives true; CoEngine 1.0 with Id -3 gives true; CoEngine 1.0 with Id 5
        // gives false.
        var isNewEngine = GetCoEngine() > 1.0;
        return isNewEngine && !instance.Inserted || !isNewEngine && instance.Id < 0;
    }

    /// <summary>
    /// Picks the subtype for array, integer and float fields and the display type for boolean
    /// fields; a field whose interface does not match its type, or any other type, yields null.
    /// </summary>
    private static object CalculateSubType(ICustomField field) => field.FieldType switch
    {
        CustomFieldType.ARRAY => (field as ICustomFieldArray)?.SubType,
        CustomFieldType.INTEGER => (field as ICustomFieldInteger)?.SubType,
        CustomFieldType.FLOAT => (field as ICustomFieldFloat)?.SubType,
        CustomFieldType.BOOLEAN => (field as ICustomFieldBoolean)?.DisplayType,
        _ => null
    };

    private bool HasPermissionForViewAttachments(int coId)
    {
        // Access is granted when no VIEW_ATTACHMENTS permission exists for the object; otherwise
        // its rule is evaluated as a JS function.
        var permission = GetPermissionsBy(coId).FirstOrDefault(x => x.Action.Equals(PermissionNames.VIEW_ATTACHMENTS.GetDescription()));
        return permission == null || _js.CalculateFunction(permission.Rule);
    }

    private IList<CustomPermission> GetPermissionsBy(int coId)
    {
        // Local entries win; a sync is requested only when none are stored, and the list returned
        // after the sync may still be empty.
        var permissions = _customPermissionController.GetEntriesBy(coId);
        if (permissions.Count > 0)
        {
            return permissions;
        }

        _customPermissionController.SyncForCoBySync(coId);
        return _customPermissionController.GetEntriesBy(coId);
    }

    /// <summary>
    /// A literal "true" or "false" in the form item overrides the field script, case-sensitively;
    /// null or empty falls through to the field's ReadOnlyScript, whose result is negated, so a
    /// read-only result of true gives disabled.
    /// </summary>
    private bool CalculatesEnabled(ICustomField field, string enabledScript = "")
    {
        if ((enabledScript ?? string.Empty).Equals("true"))
        {
            return true;
        }

        return (enabledScript ?? string.Empty).Equals("false")
            ? false
            : !_js.CalculateFunction(field.ReadOnlyScript);
    }

    /// <summary>
    /// Same override rule as CalculatesEnabled, with the field's HiddenScript negated: a hidden
    /// result of true makes the item invisible.
    /// </summary>
    private bool CalculatesVisible(ICustomField field, string visibleScript = "")
    {
        if ((visibleScript ?? string.Empty).Equals("true"))
        {
            return true;
        }

        return (visibleScript ?? string.Empty).Equals("false") ? false : !_js.CalculateFunction(field.HiddenScript);
    }

    /// <summary>
    /// Same override rule, but RequiredScript is used without negation.
    /// </summary>
    private bool CalculatesRequired(ICustomField field, string requiredScript = "")
    {
        if ((requiredScript ?? string.Empty).Equals("true"))
        {
            return true;
        }

        return (requiredScript ?? string.Empty).Equals("false") ? false : _js.CalculateFunction(field.RequiredScript);
    }

    /// <summary>
    /// Returns the stored value string. An explicit input value wins over the instance's dynamic
    /// parameter, and with neither the result is an empty string.
    /// </summary>
    private string CalculateValue(ICustomField field, object val, CustomDynamicParam dynParam)
    {
        if (val == null && dynParam == null)
        {
            return string.Empty;
        }

        if (field.FieldType == CustomFieldType.REFTOLIST)
        {
            if (val == null)
            {
                // A dynamic parameter value for a reference-to-list field is returned as is,
                // without normalising it.
                return dynParam.Value;
            }

            var intValues = ConvertToIntList(val);
            // Input ids are normalised to a comma-space list. Example: "3,,7" becomes [3, 7] and
            // then "3, 7"; an unparsable input yields an empty list and so an empty string.
            return intValues.Count <= 0 ? string.Empty : string.Join(", ", intValues.ToArray());
        }

        var visibleValue = val ?? dynParam.Value;
        return visibleValue?.ToString();
    }

    /// <summary>
    /// An object array is converted element by element; any other value is converted through its
    /// string form split on commas with empty entries dropped. Any conversion failure is logged and
    /// gives an empty list, so one bad id discards all ids.
    /// </summary>
    private static List<int> ConvertToIntList(object val)
    {
        try
        {
            return val is object[] objArray 
                ? objArray.Select(Convert.ToInt32).ToList() 
                : $"{val}".Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert
                .ToInt32(x)).ToList();
        }
        catch (Exception ex)
        {
            Logger.Error($"Bug #79872 => Converting {val} throw {ex.Message} {ex.StackTrace}");
            return [];
        }
    }

    private string CalculateVisibleValue(ICustomField field, object val, CustomDynamicParam dynParam)
    {
        if (val == null && dynParam == null)
        {
            return string.Empty;
        }

        // Display text depends on the field type: arrays map to option names, references and
        // reference lists to the referenced records' display format, and all other types to the
        // raw value.
        return field.FieldType switch
        {
            CustomFieldType.ARRAY =>
                ConstructEnumVisibleValue(field, val ?? dynParam.Value),
            CustomFieldType.REFERENCE =>
                ConstructReferenceVisibleValue(field, val ?? dynParam.Value),
            CustomFieldType.REFTOLIST =>
                ConstructRtlVisibleValue(field, val ?? dynParam.Value),
            _ =>
                (val ?? dynParam.Value)?.ToString() ?? string.Empty
        };
    }

    private string ConstructRtlVisibleValue(ICustomField field, object val)
    {
        // Ids missing locally are collected first and synced in one batched call before each id is
        // rendered, so the per-id lookups in ConstructReferenceVisibleValue normally hit the local
        // store.
        var ciIds = ConvertToIntList(val);
        // A field that is not a reference-to-list uses object id -1.
        var listCoId = field is ICustomFieldReferenceToList referenceToList ? referenceToList.ReferenceCoId : -1;
        var notSyncedCiIds = new List<int>();

        foreach (var ciId in ciIds)
        {
            if (_customInstanceController.GetInstanceBy(listCoId, ciId) == null)
            {
                notSyncedCiIds.Add(ciId);
            }
        }

        if (notSyncedCiIds.Count > 0)
        {
            _customInstanceController.SyncInstancesForSync(notSyncedCiIds, listCoId, GetRecordsLimit());
        }

        var visibleValuesList = ciIds.Select(ciId => ConstructReferenceVisibleValue(field, ciId)).ToList();
        return visibleValuesList.Count <= 0 ? string.Empty : string.Join(", ", visibleValuesList.ToArray());
    }

    /// <summary>
    /// Batch size for instance syncs; falls back to 15 when no settings object is returned.
    /// </summary>
    private int GetRecordsLimit() => _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

    /// <summary>
    /// Empty input gives an empty string. For an array field the option whose id string equals the
    /// value supplies the name, and no match also gives an empty string; the raw value is returned
    /// only for a non-array field or after a logged exception.
    /// </summary>
    private string ConstructEnumVisibleValue(ICustomField field, object val)
    {
        if (string.IsNullOrEmpty(val?.ToString()))
        {
            return string.Empty;
        }

        try
        {
            if (field is ICustomFieldArray cfa)
            {
                return cfa.SubType == CustomFieldArrayType.INTEGER
                    ? cfa.Options.FirstOrDefault(x => (x as CustomFieldArrayItemInteger)?.Id == val.ToString())?.Name ??
                      string.Empty
                    : cfa.Options.FirstOrDefault(x => (x as CustomFieldArrayItemString)?.Id == val.ToString())?.Name ??
                      string.Empty;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }

        return val.ToString();
    }

    private string ConstructReferenceVisibleValue(ICustomField field, object val)
    {
        if (string.IsNullOrEmpty(val?.ToString()))
        {
            return string.Empty;
        }

        // The referenced object id comes from a reference or reference-to-list field, otherwise
        // -1.
        var remoteCoId = (field is ICustomFieldReference cfReference
            ? cfReference.ReferenceCoId
            : (field as ICustomFieldReferenceToList)?.ReferenceCoId) ?? -1;

        // This conversion sits outside any try block, so a non-numeric value throws to the caller.
        var valInt = Convert.ToInt32(val);

        // GetInstance syncs the record if it is missing locally; if it is still missing, the raw
        // id is shown.
        var instance = GetInstance(remoteCoId, valInt);
        if (instance == null)
        {
            return val.ToString();
        }

        var fields = GetFields(remoteCoId);
        var visibleValue = CustomFieldsHelper
                            .RefVisualValueInDisplayFormat(fields, instance,
                                (field as ICustomFieldReference)?.DisplayFormat ?? (field as ICustomFieldReferenceToList)?.DisplayFormat,
                                _l10NProvider);
        // An empty formatted result falls back to the raw id text.
        return visibleValue.Length > 0 ? visibleValue : $"{val}";
    }

    /// <summary>
    /// Local fields win; a sync is requested only when none are stored, then the store is read
    /// again.
    /// </summary>
    private IList<ICustomField> GetFields(int coId)
    {
        var fields = _customFieldController.GetCustomFields(coId);
        if (fields.Count > 0)
        {
            return fields;
        }

        _customFieldController.SyncFieldsForSync(coId);
        return _customFieldController.GetCustomFields(coId);
    }

    /// <summary>
    /// Local instance first; on a miss the id is synced with the configured batch limit and looked
    /// up again, which can still return null.
    /// </summary>
    private CustomInstance GetInstance(int coId, int ciId)
    {
        var instance = _customInstanceController.GetInstanceBy(coId, ciId);
        if (instance != null)
        {
            return instance;
        }

        _customInstanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());
        return _customInstanceController.GetInstanceBy(coId, ciId);
    }

    private void SetInstanceToJsEnvironment(int coId, int ciId, IList<IJsFieldData> fieldWrappers) =>
        _js.SetInstance(coId, ciId, 0, 0, fieldWrappers.ToArray());

    /// <summary>
    /// Evaluates required, visible and enabled for each item whose Id matches a field, mutating the
    /// items in place and returning the same list. An exception in one item is logged and skipped,
    /// leaving that item's later flags unchanged, and the loop continues. Each item and the whole
    /// pass are timed at debug level.
    /// </summary>
    private IList<CustomObjectFormItem> CalculatesFormItemsStates(IList<CustomObjectFormItem> formItems, IList<ICustomField> fields)
    {
        var formItemStopWatch = Stopwatch.StartNew();
        Logger.Debug("--- Execution time --- CalculatesFormItemsStates, start");

        formItems.ToList().ForEach(item =>
        {
            var forEachStopWatch = Stopwatch.StartNew();
            Logger.Debug("--- Execution time --- CalculatesFormItemsStates-ForEach, start");
            try
            {
                var field = fields.FirstOrDefault(x => x.Id == item.Id);
                if (field != null)
                {
                    item.IsRequired = CalculatesRequired(field, item.RequiredScript);
                    item.IsVisible = CalculatesVisible(field, item.VisibleScript);
                    item.IsEnabled = CalculatesEnabled(field, item.EnabledScript);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            }

            forEachStopWatch.Stop();
            Logger.Debug("--- Execution time --- CalculatesFormItemsStates-ForEach, " +
                         $"time = {forEachStopWatch.ElapsedMilliseconds}");
        });
        formItemStopWatch.Stop();
        Logger.Debug($"--- Execution time --- CalculatesFormItemsStates, time = {formItemStopWatch.ElapsedMilliseconds}");
        return formItems;
    }

    private void ExecuteOnLoadScripts(int coId)
    {
        var stopWatch = Stopwatch.StartNew();
        Logger.Debug("--- Execution time --- ExecuteOnLoadScripts, start");
        // Runs only the UI rules registered for the "on_load" event.
        ExecuteScript("on_load", coId);
        stopWatch.Stop();
        Logger.Debug($"--- Execution time --- ExecuteOnLoadScripts, time = {stopWatch.ElapsedMilliseconds}");
    }

    /// <summary>
    /// Rules run in stored order; the event name must match exactly, and rules with an empty script
    /// are skipped.
    /// </summary>
    private void ExecuteScript(string typeOfScript, int coId) => GetUiRules(coId).ToList().ForEach(rule =>
    {
        if (rule.Event.Equals(typeOfScript) && !string.IsNullOrEmpty(rule.Script))
        {
            _js.Execute(rule.Script, true, true);
        }
    });

    private IList<CustomUIRule> GetUiRules(int coId)
    {
        var uiRules = _customUiRuleController.GetEntriesBy(coId);
        var obj = _customObjectController.GetCustomObjectBy(coId);
        // Cached rules are used only when the object exists and its stored UI-rule hash equals the
        // model's hash for the object; otherwise the rules are synced and read again.
        if (obj != null && obj.Hashes.UiRules == _customUiRuleController.GetModel().GetHash(coId))
        {
            return uiRules;
        }

        _customUiRuleController.SyncForCoBySync(coId);
        uiRules = _customUiRuleController.GetEntriesBy(coId);

        return uiRules;
    }

    /// <summary>
    /// Unlike CalculatesFormItemsStates, items are matched by FieldId and every item is first reset
    /// to not required, visible and enabled; a script is evaluated only when the field or the item
    /// carries one for that flag.
    /// </summary>
    private IList<CustomObjectFormItem> ReCalculateFieldsScripts(IList<CustomObjectFormItem> formItems, IList<ICustomField> fields)
    {
        var stopWatch = Stopwatch.StartNew();
        Logger.Debug("--- Execution time --- ReCalculateFieldsScripts, start");
        formItems.ToList().ForEach(item =>
        {
            var field = fields.FirstOrDefault(x => x.Id == item.FieldId);
            item.IsRequired = false;
            item.IsVisible = true;
            item.IsEnabled = true;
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
                item.IsEnabled = CalculatesEnabled(field, item.EnabledScript);
            }

            // Reference fields are also disabled while any field they depend on is still empty.
            if (field is { FieldType: CustomFieldType.REFERENCE })
            {
                item.IsEnabled = item.IsEnabled && IsDependentFromFill(field, formItems);
            }
        });
        stopWatch.Stop();
        Logger.Debug($"--- Execution time --- ReCalculateFieldsScripts, time = {stopWatch.ElapsedMilliseconds}");
        return formItems;
    }

    /// <summary>
    /// Returns false as soon as a form item whose Id is in DependentFrom has an empty Value.
    /// Example: DependentFrom [4, 9] with item 4 empty gives false. Ids with no matching item are
    /// ignored, and fields with no dependencies give true.
    /// </summary>
    private bool IsDependentFromFill(ICustomField field, IList<CustomObjectFormItem> formItems)
    {
        if (field.FieldType == CustomFieldType.REFERENCE && (field as ICustomFieldReference)?.DependentFrom?.Count > 0)
        {
            foreach (var id in (field as ICustomFieldReference)?.DependentFrom ?? new List<int>())
            {
                var formItem = formItems.FirstOrDefault(x => x.Id == id);
                if (formItem != null && string.IsNullOrEmpty(formItem.Value))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Only array fields produce options. The value is the string item id for float subtypes and
    /// the integer item id otherwise; an item of the other item class yields an empty or null
    /// value.
    /// </summary>
    private IList<OptionItem> ConstructOptions(ICustomField field)
    {
        var optionItems = new List<OptionItem>();
        if (field.FieldType == CustomFieldType.ARRAY)
        {
            ((field as ICustomFieldArray)?.Options ?? new List<CustomFieldArrayItem>()).ToList().ForEach(item => optionItems.Add(new OptionItem
            {
                Name = item.Name,
                Value = (field as ICustomFieldArray)?.SubType == CustomFieldArrayType.FLOAT
                    ? (item as CustomFieldArrayItemString)?.Id ?? string.Empty
                    : (item as CustomFieldArrayItemInteger)?.Id.ToString(),
                IsVisible = true
            }));
        }

        return optionItems;
    }

    private void SavePresave(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, IList<PresaveInstanceField> presaveFields)
    {
        // An empty field list writes nothing, so no presave record exists without fields.
        if (presaveFields.Count <= 0)
        {
            return;
        }

        // Each saved presave starts in the CREATED status.
        var presave = new PresaveInstance
        {
            CiId = ciId, CoId = coId, ParentCoId = parentCoId, ParentCiId = parentCiId, ParentFieldId = parentFieldId,
            Fields = presaveFields, Status = PresaveStatuses.CREATED
        };
            _presaveInstanceResource.Insert(presave);
    }

    /// <summary>
    /// Copies each form item into a presave field, one per item in order; options are stored as
    /// their string forms.
    /// </summary>
    private List<PresaveInstanceField> CalculatePresaveFields(IList<CustomObjectFormItem> formItems)
    {
        var list = new List<PresaveInstanceField>();
        foreach (var item in formItems)
        {
            list.Add(new PresaveInstanceField
            {
                FieldId = item.FieldId,
                FieldName = item.FieldName,
                FieldValue = item.FieldValue,
                FieldVisibleValue = item.FieldVisibleValue,
                FieldType = item.FieldType,
                FieldSubType = item.FieldSubType,
                IsOnlyDate = item.IsOnlyDate,
                Options = item.Options.Select(x => $"{x}").ToList(),
                IsComment = item.IsComment,
                IsVideo = item.IsVideo,
                IsPhoto = item.IsPhoto,
                IsSignature = item.IsSignature,
                IsBarcode = item.IsBarcode,
                IsEnabled = item.IsEnabled,
                IsRequired = item.IsRequired,
                IsVisible = item.IsVisible
            });
        }

        return list;
    }

    /// <summary>
    /// Builds one form item per field, in field order. An input parameter whose key equals the
    /// field alias, case-sensitively, takes precedence over the instance's dynamic parameter with
    /// the same field id; with no match the default pair gives a null value.
    /// </summary>
    private IList<CustomObjectFormItem> CalculateFormItems(int coId,
        IList<KeyValuePair<string, object>> inputParams, 
        CustomInstance localInstance,
        IList<ICustomField> fields,
        bool isViewAttachmentsPermitted)
    {
        var formItems = new List<CustomObjectFormItem>();
        foreach (var field in fields)
        {
            var formItem = new CustomObjectFormItem();
            var inputParam = inputParams.FirstOrDefault(x => x.Key.Equals(field.Alias));
            var val = inputParam.Value;
            var dynParam = localInstance.DynamicParams?.FirstOrDefault(x => x.Id == field.Id);

            formItem.FieldName = field.Name;
            formItem.FieldVisibleValue = CalculateVisibleValue(field, val, dynParam);
            formItem.ObjectId = coId;
            formItem.InstanceId = localInstance.CiId;
            formItem.FieldId = field.Id;
            formItem.FieldAlias = field.Alias;
            formItem.FieldType = field.FieldType;
            formItem.FieldSubType = CalculateSubType(field);
            formItem.IsBarcode = field.FieldType == CustomFieldType.TEXT && ((field as ICustomFieldText)?.IsBarcode ?? false);
            formItem.IsComment = field.IsComment;
            // Photo and video flags stay set only when viewing attachments is permitted.
            formItem.IsPhoto = field.IsPhoto & isViewAttachmentsPermitted;
            formItem.IsVideo = field.IsVideo & isViewAttachmentsPermitted;
            formItem.IsSignature = (field as ICustomFieldText)?.IsSignature ?? false;
            formItem.SignatureHeader = (field as ICustomFieldText)?.SignatureHeader ?? string.Empty;
            formItem.SignatureText = (field as ICustomFieldText)?.SignatureText ?? string.Empty;
            formItem.FieldValue = CalculateValue(field, val, dynParam);
            formItem.MinValue = field.GetMinValue();
            formItem.MaxValue = field.GetMaxValue();
            formItem.MaxLength = field.GetMaxLength();
            formItem.FieldAttachments = new List<CustomAttachmentPicture>();
            formItem.FieldComments = new List<CustomCommentItem>();
            formItem.Options = ConstructOptions(field);
            formItem.COName = string.Empty;
            formItem.IsOnlyDate = (field as ICustomFieldDateTime)?.OnlyDate ?? false;
            formItem.Hint = field.Hint;
            formItem.References = field.BuildPresenterReferences();
            formItem.HelpArticleId = field.ArticleId;
            formItems.Add(formItem);
        }

        return formItems;
    }

    /// <summary>
    /// Placeholder coordinates returned by the default GetMapViewCoordinates stub: every number is
    /// zero and every string is empty.
    /// </summary>
    private class JsCoordinatesNullClass : IJsCoordinates
    {
        public double longitude { get; }
        public double latitude { get; }
        public double altitude { get; }
        public double accuracy { get; }
        public int rssi { get; }
        public string type { get; } = "";
        public string cellData { get; } = "";

        public double getLat() => latitude;

        public double getLong() => longitude;

        public double getAlt() => altitude;

        public int getRssi() => rssi;

        public string getCellData() => cellData;
    }
}
