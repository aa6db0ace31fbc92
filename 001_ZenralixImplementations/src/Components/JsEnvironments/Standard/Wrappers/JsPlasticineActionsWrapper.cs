/*
 * Exposes actions to scripts run through Jint: showing alert messages, going back, and opening a
 * view or a form. Navigation methods do not navigate themselves. They fill one CustomActionResult
 * held in _actionResult, which is created lazily with target "none", and callers read it through
 * getExecutionResult. Later calls overwrite the earlier target, model, view and message, so the
 * last action wins. View lookup goes through the view controller and syncs once when an alias is
 * missing. Choosing a default view evaluates each view's scripts in the shared JS environment.
 */
using System.Dynamic;
using Jint.Native;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsPlasticineActionsWrapper
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsPlasticineActionsWrapper>();
    private readonly ICustomObjectController _objectController;
    private readonly ICustomFieldController _fieldController;
    private readonly ICustomViewController _viewController;
    private readonly FieldsCalculationHelper _fieldsCalculationHelper;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly ICustomInstanceController _instanceController;
    private readonly Action<string, AlertType> _alert;
    private readonly IJsEnvironment _js;
    private readonly IAccessScriptChecker _accessScriptChecker;
    /// <summary>
    /// Accumulated result of the actions called so far. It is null until the first action records
    /// something, and this class never resets it.
    /// </summary>
    private CustomActionResult _actionResult;

    public JsPlasticineActionsWrapper(ICustomObjectController objectController,
        ICustomFieldController fieldController,
        ICustomViewController viewController,
        FieldsCalculationHelper fieldsCalculationHelper,
        IRemoteSettingsController remoteSettingsController,
        IJsEnvironment js,
        IAccessScriptChecker accessScriptChecker,
        ICustomInstanceController instanceController,
        Action<string, AlertType> alert) {
        _objectController = objectController;
        _fieldController = fieldController;
        _viewController = viewController;
        _fieldsCalculationHelper = fieldsCalculationHelper;
        _remoteSettingsController = remoteSettingsController;
        _instanceController = instanceController;
        _alert = alert;
        _js = js;
        _accessScriptChecker = accessScriptChecker;
    }

    /// <summary>
    /// Entry point for raw Jint values. A C# null is ignored, JS undefined is shown as the text
    /// "undefined", and anything else is converted to a CLR object and passed to the object
    /// overload.
    /// </summary>
    public void showMessage(JsValue msgObj) {
        if (msgObj == null) {
            return;
        }

        showMessage(msgObj == JsValue.Undefined ? "undefined" : msgObj.ToObject());
    }

    /// <summary>
    /// Formats a message by its shape. A JS object becomes its header, list lines and content
    /// joined with newlines. An array becomes a bracketed list. Anything else uses its own text,
    /// and null shows nothing.
    /// </summary>
    public void showMessage(object msgObj) {
        switch (msgObj) {
            case null:
                return;
            case ExpandoObject expObj:
            {
                // Copies the expando into a dictionary so keys can be looked up with TryGetValue.
                var expDict = new Dictionary<string, object>(expObj);
                var msg = string.Empty;

                if (expDict.TryGetValue("header", out var headerVal)) {
                    msg += $"{headerVal}\n";
                }

                // A list is used only when it arrived as object[], and each item adds its own
                // line. Example: header "H", list [1,2] and content "c" give "H\n1\n2\nc".
                if (expDict.TryGetValue("list", out var listVal) && listVal is object[] listArr) {
                    msg = listArr.Aggregate(msg, (current, item) => current + $"{item}\n");
                }

                if (expDict.TryGetValue("content", out var contentVal)) {
                    msg += $"{contentVal}";
                }

                // A missing type defaults to Success. Any type text that GetAlertTypeBy does not
                // recognise becomes Error.
                var type =
                    expDict.TryGetValue("type", out var typeVal) ? GetAlertTypeBy($"{typeVal}") : AlertType.Success;

                // An object with none of the keys still produces an alert, with a single space as
                // its text instead of an empty string.
                _alert?.Invoke(string.IsNullOrEmpty(msg) ? " " : msg, type);
                break;
            }
            case object[] arr:
                // Items are joined with their own ToString and no spaces, so [1,2] shows as
                // "[1,2]".
                _alert?.Invoke("[" + string.Join(",", arr) + "]", AlertType.Success);
                break;
            default:
                _alert?.Invoke($"{msgObj}", AlertType.Success);
                break;
        }
    }

    /// <summary>
    /// Matches only these exact lower-case strings. "Info", or any unknown value, maps to Error,
    /// not Success.
    /// </summary>
    private static AlertType GetAlertTypeBy(string typeStr) {
        return typeStr switch {
            "success" or "positive" or "info" => AlertType.Success,
            "negative" or "error" => AlertType.Error,
            "warning" => AlertType.Warning,
            _ => AlertType.Error
        };
    }

    public void goBack() {
        SetBackTarget();
    }

    /// <summary>
    /// Sets the back target and, if the options carry a non-empty message, attaches it as an info
    /// message.
    /// </summary>
    public void goBack(ExpandoObject options) {
        SetBackTarget();
        var message = FindMessage(options);
        AddMessageToResult(message, AlertType.Success);
    }

    public void openView(string modelAlias, string viewAlias) {
        openView(modelAlias, viewAlias, null);
    }

    /// <summary>
    /// The message from options is recorded before the aliases are checked, so it stays in the
    /// result even when the view cannot be found. This overload does not consult
    /// _accessScriptChecker.
    /// </summary>
    public void openView(string modelAlias, string viewAlias, ExpandoObject options) {
        var message = FindMessage(options);

        if (message != null) {
            AddMessageToResult(message, AlertType.Success);
        }

        if (string.IsNullOrWhiteSpace(modelAlias) || string.IsNullOrWhiteSpace(viewAlias)) {
            Logger.Error($"openView(modelAlias: {modelAlias}, viewAlias: {viewAlias}) - alias is blank");
            return;
        }

        // The alias "__self" means go back instead of opening another model's view, and viewAlias
        // is then ignored.
        if (modelAlias == "__self") {
            SetBackTarget();
            return;
        }

        var model = _objectController.GetCustomObjectBy(modelAlias);

        if (model == null) {
            Logger.Error("openView(modelAlias: " + modelAlias + ", viewAlias) model not found");
            return;
        }

        // -1 is the not-found marker returned by GetViewId.
        var viewId = GetViewId(model.Id, viewAlias);

        if (viewId == -1) {
            Logger.Error($"openView(coId: {model.Id}, viewAlias: {viewAlias}) view not found");
            return;
        }

        // Creates the result if no earlier action did, then overwrites the target, model id and
        // view id. Any message or options already set are kept.
        _actionResult ??= new CustomActionResult { Target = "none" };
        _actionResult.Target = "view";
        _actionResult.CoId = model.Id;
        _actionResult.ViewId = viewId;
    }

    /// <summary>
    /// Opens a model's default view: the first view that passes its condition and visibility
    /// scripts, ordered according to CoEngine, and only if the access checker allows it.
    /// </summary>
    public void openView(string modelAlias) {
        if (string.IsNullOrWhiteSpace(modelAlias)) {
            Logger.Error("openView(modelAlias: " + modelAlias + ") modelAlias or viewAlias is blank");
            return;
        }

        if (modelAlias == "__self") {
            SetBackTarget();
            return;
        }

        var model = _objectController.GetCustomObjectBy(modelAlias);

        if (model == null) {
            Logger.Error("openView(modelAlias: " + modelAlias + ") model not found");
            return;
        }

        var viewId = GetFirstAvailableViewId(model.Id);

        if (viewId == -1) {
            Logger.Error($"openView(coId: {model.Id}) no available views");
            // When no view is available, the user is told through an info message, not an error.
            AddMessageToResult("View not found", AlertType.Success);
            return;
        }

        // On refusal, the checker's message is recorded as an error and the target is left
        // unchanged.
        if (!_accessScriptChecker.CanOpenView(model.Id, viewId, out var errorMessage)) {
            AddMessageToResult(errorMessage, AlertType.Error);
            return;
        }

        _actionResult ??= new CustomActionResult { Target = "none" };
        _actionResult.Target = "view";
        _actionResult.CoId = model.Id;
        _actionResult.ViewId = viewId;
    }

    /// <summary>
    /// Records the message first and then delegates. A later message from openView(modelAlias),
    /// such as a denial, replaces it.
    /// </summary>
    public void openView(string modelAlias, ExpandoObject options) {
        var message = FindMessage(options);

        if (message != null) {
            AddMessageToResult(message, AlertType.Success);
        }

        openView(modelAlias);
    }

    public void openForm(JsPlasticineModelWrapper model, ExpandoObject attributes, ExpandoObject options) {
        openForm(model.Alias, attributes, options);
    }

    /// <summary>
    /// Message and options are stored before the model lookup, so they stay in the result even when
    /// the form cannot be opened.
    /// </summary>
    public void openForm(string modelAlias, ExpandoObject attributes, ExpandoObject options) {
        AddMessageToResult(options);
        AddOptionsToResult(options);
        openForm(modelAlias, attributes);
    }

    public void openForm(JsPlasticineModelWrapper model, ExpandoObject attributes) {
        openForm(model.Alias, attributes);
    }

    /// <summary>
    /// Builds a value holder from the script's attributes and asks the instance controller for the
    /// matching instance, which the result carries as the form's content.
    /// </summary>
    public void openForm(string modelAlias, ExpandoObject attributes) {
        if (string.IsNullOrWhiteSpace(modelAlias)) {
            Logger.Error("openForm(modelAlias: " + modelAlias + ", attributes, options) modelAlias is blank");
            return;
        }

        var model = _objectController.GetCustomObjectBy(modelAlias);

        if (model == null) {
            Logger.Error("openForm(modelAlias: " + modelAlias + ", attributes, options) model not found");
            return;
        }

        _actionResult ??= new CustomActionResult { Target = "none" };

        var valueHolder = ToCustomInstanceValueHolder(model.Id, attributes);

        _actionResult.Target = "form";
        _actionResult.CoId = model.Id;
        _actionResult.Instance = _instanceController.GetInstanceBy(valueHolder);
    }

    /// <summary>
    /// Returns null if no action has recorded anything.
    /// </summary>
    public CustomActionResult getExecutionResult() {
        return _actionResult;
    }

    private int GetViewId(int coId, string viewAlias) {
        var customView = GetView(coId, viewAlias);

        return customView?.Id ?? -1;
    }

    /// <summary>
    /// Tries the current entries first. On a miss it syncs the views of that model once and
    /// retries, returning null if the view is still absent.
    /// </summary>
    private CustomView GetView(int coId, string viewAlias) {
        var view = GetViewByAlias(coId, viewAlias);

        if (view != null) {
            return view;
        }

        ((ICustomViewController)_viewController).SyncForCoBySync(coId, 0);

        return GetViewByAlias(coId, viewAlias);
    }

    /// <summary>
    /// The alias match is case-sensitive and takes the first view with that alias.
    /// </summary>
    private CustomView GetViewByAlias(int coId, string viewAlias) {
        return ((ICustomViewController)_viewController).GetEntriesBy(coId).FirstOrDefault(x => viewAlias == x.Alias);
    }

    /// <summary>
    /// Returns null for null options, a missing key or a null value. Otherwise it returns the
    /// value's ToString, which can be empty.
    /// </summary>
    private static string FindMessage(ExpandoObject param) {
        if (param == null) {
            return null;
        }

        var parameters = new Dictionary<string, object>(param);
        parameters.TryGetValue("message", out var message);

        if (message == null) {
            return null;
        }

        return message.ToString();
    }

    /// <summary>
    /// Filters views through CanOpenView, then sorts by Order: ascending when CoEngine is below 2,
    /// descending otherwise. Example: orders 1, 3 and 2 put 1 first under engine 1 and 3 first
    /// under engine 2.
    /// </summary>
    private int GetFirstAvailableViewId(int coId) {
        var availableViews = ((ICustomViewController)_viewController).GetEntriesBy(coId).Where(CanOpenView);
        availableViews = GetCoEngine() < 2 ? availableViews.OrderBy(v => v.Order) : availableViews.OrderByDescending(v => v.Order);
        
        var view = availableViews.FirstOrDefault();

        return view?.Id ?? -1;
    }

    /// <summary>
    /// Any failure reading remote settings is treated as engine 1, which selects ascending order.
    /// </summary>
    private float GetCoEngine() {
        try {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        } catch (Exception) {
            return 1;
        }
    }

    /// <summary>
    /// An empty ConditionScript excludes the view here, before CalculateScript is reached. A
    /// non-main view with a visibility script is judged by that script. Every other view is judged
    /// by its Visible flag.
    /// </summary>
    private bool CanOpenView(CustomView view) {
        if (string.IsNullOrEmpty(view.ConditionScript) || !CalculateScript(view.ConditionScript)) {
            return false;
        }

        return view.ViewType != CustomViewType.MAIN && !string.IsNullOrEmpty(view.ScriptVisibilityRule) ? CalculateScript(view.ScriptVisibilityRule) : view.Visible;
    }

    /// <summary>
    /// Literal "true" or "false", in any letter case, is answered without the JS engine. Other text
    /// runs in the shared environment, and its completion value is converted with
    /// Convert.ToBoolean. A conversion failure is logged and counts as false.
    /// </summary>
    private bool CalculateScript(string script) {
        if (string.IsNullOrEmpty(script) || script.ToLower().Equals("true")) {
            return true;
        }

        if (script.ToLower().Equals("false")) {
            return false;
        }

        _js.Execute(script, true, true);

        try {
            return Convert.ToBoolean(_js.GetCompletionValue());
        } catch (Exception e) {
            Logger.Error($"Script = {script} throws {e.Message} {e.StackTrace}", e);
        }

        return false;
    }

    /// <summary>
    /// Reads the "id" attribute and parses its text as an int. Null attributes, a missing id, or
    /// text that is not an integer each log an error and yield -1. Example: a double 12 becomes
    /// "12" and parses, but 12.5 does not.
    /// </summary>
    private static int FindRecordId(ExpandoObject attributes) {
        if (attributes == null) {
            Logger.Error("FindRecordId(attributes) attributes is null");
            return -1;
        }

        var parameters = new Dictionary<string, object>(attributes);
        parameters.TryGetValue("id", out var recordObj);

        if (recordObj == null) {
            Logger.Error($"FindRecordId({attributes}) id not found");
            return -1;
        }

        if (!int.TryParse(recordObj.ToString(), out var recordId)) {
            Logger.Error($"FindRecordId(attributes) can't parse id: {recordObj} to int");
            return -1;
        }

        return recordId;
    }

    /// <summary>
    /// Conversion errors are logged at debug level and give a null field value instead of stopping
    /// the form.
    /// </summary>
    private string CalculateValue(ICustomField field, object val) {
        try {
            return _fieldsCalculationHelper.CalculateValueStr(field, val, null);
        } catch (Exception e) {
            Logger.Debug($"CalculateValue({field.Id}, {val}) error: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Only the target changes, so any message or options already set are kept.
    /// </summary>
    private void SetBackTarget() {
        _actionResult ??= new CustomActionResult { Target = "none" };
        _actionResult.Target = "back";
    }

    private void AddMessageToResult(ExpandoObject options) {
        var message = FindMessage(options);
        if (message != null) {
            AddMessageToResult(message, AlertType.Success);
        }
    }

    /// <summary>
    /// Empty messages are skipped. A new message replaces any earlier one. Error and Warning keep
    /// their names, and Success or any other type maps to "info".
    /// </summary>
    private void AddMessageToResult(string message, AlertType type) {
        if (string.IsNullOrEmpty(message)) {
            return;
        }

        _actionResult ??= new CustomActionResult { Target = "none" };
        _actionResult.Message = new CustomActionMessage { Value = message };

        _actionResult.Message.Type = type switch {
            AlertType.Error => "error",
            AlertType.Warning => "warning",
            _ => "info"
        };
    }

    /// <summary>
    /// Inserted is true only when "__inserted" holds the boolean true, so a string "true" does not
    /// count. Null attributes give id -1 and no field values.
    /// </summary>
    private CustomInstanceValueHolder ToCustomInstanceValueHolder(int coId, ExpandoObject attributes) {
        return new CustomInstanceValueHolder {
            Id = FindRecordId(attributes),
            CoId = coId,
            Inserted = object.Equals(attributes?.FirstOrDefault(x => x.Key == "__inserted").Value, true),
            DynamicParamsValueHolders = ToCustomFieldValueHolder(coId, attributes)
        };
    }

    /// <summary>
    /// Keys starting with "__" are dropped. The remaining keys are matched to the model's field
    /// aliases, and keys with no matching field are ignored. Example: {name: "a", __inserted: true,
    /// x: 1} yields a holder only for a field aliased "name", if one exists.
    /// </summary>
    private IList<CustomFieldValueHolder> ToCustomFieldValueHolder(int coId, ExpandoObject attributes) {
        var fields = _fieldController.GetCustomFields(coId);

        if (fields == null || fields.Count == 0) {
            Logger.Debug($"ToFieldValueHolders() fields for coId: {coId} not found");
            return new List<CustomFieldValueHolder>();
        }

        var filteredAttributes = attributes?.Where(x => !x.Key.StartsWith("__")) ?? new Dictionary<string, object>();

        return filteredAttributes.Select(item => new { item, field = fields.FirstOrDefault(x => x.Alias == item.Key) })
            .Where(a => a.field != null)
            .Select(a => new CustomFieldValueHolder {
                DynParamId = a.field.Id,
                FieldAlias = a.field.Alias,
                FieldType = a.field.FieldType,
                FieldValue = CalculateValue(a.field, a.item.Value)
            }).ToList();
    }

    /// <summary>
    /// Stores the whole options object, message key included, as a string through Stringify. Null
    /// options leave the result untouched.
    /// </summary>
    private void AddOptionsToResult(ExpandoObject param) {
        if (param == null) {
            return;
        }

        var options = new Dictionary<string, object>(param);

        _actionResult ??= new CustomActionResult { Target = "none" };
        _actionResult.Options = options.Stringify();
    }
}
