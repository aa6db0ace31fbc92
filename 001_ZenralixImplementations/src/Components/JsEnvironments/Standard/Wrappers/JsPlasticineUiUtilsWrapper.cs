/*
 * Exposes UI helper calls to scripts running in the JS environment: opening a record picker or a
 * location picker, opening a record form, and evaluating a condition script against a UI object or
 * record. Each public call checks model access through the model's access script and the
 * permissions logic, resolves aliases through the object, view and field controllers, and then
 * hands the actual UI work to one of three delegates passed to the constructor. Results go back to
 * the script as dictionaries, record wrappers, GeoJSON values or the engine's undefined value.
 * Errors meant for the script are raised as JavaScriptException, while failures in value
 * calculation and wrong condition targets are only logged through utils.addLogRecord at level 3.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using Jint;
using Jint.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsPlasticineUiUtilsWrapper
    {
        /// <summary>
        /// Reserved model alias that makes openView skip view lookup and build the picker's list
        /// from the "references" option instead of from a single model.
        /// </summary>
        private const string ModelSelectionKey = "__model_selection";

        private const string InaccessibleCustomViewAlias = "__first"; //запасной вариант дизайна Объект недоступен нажатие перенаправит на первый доступный дизайн

        /// <summary>
        /// Shared engine used both to run access, condition and visibility scripts and to write log
        /// records, so scripts run here see the same global state as the caller.
        /// </summary>
        private readonly IJsEnvironment _js;
        private readonly IL10NProvider _l10NProvider;
        private readonly ICustomObjectController _objectController;
        private readonly ICustomViewController _viewController;
        private readonly ICustomFieldController _fieldController;
        private readonly ICustomInstanceController _instanceController;
        private readonly IJsPermissionsLogic _permissionsLogic;
        private readonly IJsInstanceWrapperCreator _jsInstanceWrapperCreator;
        private readonly FieldsCalculationHelper _fieldsCalculationHelper;

        /// <summary>
        /// Shows the location picker starting at the given latitude and longitude; a null result
        /// means nothing was picked.
        /// </summary>
        private Func<double, double, string /*typeMap*/, IJsCoordinates> AskActualCoordinatesFunc { get; }

        /// <summary>
        /// Shows the record picker for the given reference descriptions and returns the chosen
        /// model and record ids, or null.
        /// </summary>
        private Func<IList<ICustomFieldReferenceData>, IdsPair> OpenPickRecordDialogFunc { get; }

        /// <summary>
        /// Opens a form for the model id and record id with optional prefilled values, and blocks
        /// until the form gives its result.
        /// </summary>
        private Func<int, int, CustomInstance, CustomActionResult> OpenFormAndWaitResultFunc { get; }

        public JsPlasticineUiUtilsWrapper(IJsEnvironment js, IL10NProvider l10NProvider, ICustomObjectController objectController, ICustomViewController viewController, ICustomFieldController fieldController, ICustomInstanceController instanceController,
            IJsPermissionsLogic permissionsLogic,
            IJsInstanceWrapperCreator jsInstanceWrapperCreator,
            FieldsCalculationHelper fieldsCalculationHelper,
            Func<double, double, string /*typeMap*/, IJsCoordinates> askActualCoordinatesFunc,
            Func<IList<ICustomFieldReferenceData>, IdsPair> openPickRecordDialogFunc,
            Func<int, int, CustomInstance, CustomActionResult> openFormAndWaitResultFunc)
        {
            _js = js;
            _l10NProvider = l10NProvider;
            _objectController = objectController;
            _viewController = viewController;
            _fieldController = fieldController;
            _instanceController = instanceController;
            _permissionsLogic = permissionsLogic;
            _fieldsCalculationHelper = fieldsCalculationHelper;
            _jsInstanceWrapperCreator = jsInstanceWrapperCreator;
            AskActualCoordinatesFunc = askActualCoordinatesFunc;
            OpenPickRecordDialogFunc = openPickRecordDialogFunc;
            OpenFormAndWaitResultFunc = openFormAndWaitResultFunc;
        }

        public object openView()
        {
            // Without a model alias no view can be resolved, so the call is rejected at once.
            throw new ArgumentException("p.uiUtils.openView: model is required parameter");
        }

        public object openView(ExpandoObject options)
        {
            return openView(null, null, options);
        }

        public object openView(string model)
        {
            return openView(model, null, null);
        }

        public object openView(string model, string view)
        {
            return openView(model, view, null);
        }

        public object openView(string model, ExpandoObject options)
        {
            return openView(model, null, options);
        }

        /// <summary>
        /// Empty strings and the literal "undefined" count as missing, because JS callers may pass
        /// an undefined value that arrives here as that text. With both aliases missing the
        /// location picker opens. A view without a model is an error. The model selection key skips
        /// FindView, so no access check runs here and the view id falls back to -1. For example,
        /// openView("__model_selection", null, {references: [...]}) goes straight to the record
        /// picker with one entry per resolvable reference.
        /// </summary>
        public object openView(string modelAlias, string viewAlias, ExpandoObject options)
        {
            var optionsDic = options != null ? new Dictionary<string, object>(options) : new Dictionary<string, object>();

            var wasCoAliasPassed = !string.IsNullOrEmpty(modelAlias) && modelAlias != "undefined";
            var wasCiAliasPassed = !string.IsNullOrEmpty(viewAlias) && viewAlias != "undefined";

            if (!wasCoAliasPassed && !wasCiAliasPassed)
            {
                return OpenPickLocationView(optionsDic);
            }

            if (!wasCoAliasPassed)
            {
                throw new JavaScriptException("p.uiUtils.openView: model is required parameter");
            }

            var optionsView = modelAlias != ModelSelectionKey ? FindView(modelAlias, viewAlias) : null;
            // A view of location type turns the call into the location picker; the model and view
            // only decide which picker is shown.
            if (optionsView?.ViewType == CustomViewType.TYPE_LOCATION)
            {
                return OpenPickLocationView(optionsDic);
            }

            var ciId = optionsView?.Id ?? -1;
            return OpenPickRecordView(modelAlias, ciId, optionsDic);
        }

        /// <summary>
        /// An empty or whitespace query counts as true. Otherwise the object is bound to a global
        /// whose name is made unique with the current tick count. Every textual "p.this" (for UI
        /// objects) or "p.record" (for record wrappers) in the query is replaced with that name,
        /// and the script is run. Its completion value is converted through its string form to a
        /// boolean. A script error is rethrown with the engine's message. Any other object type is
        /// logged at level 3 and yields false.
        /// </summary>
        public bool getConditionResult(object uiObject, string query)
        {
            if (uiObject is IJsUiObject || uiObject is JsPlasticineRecordWrapper)
            {
                if (string.IsNullOrEmpty(query?.Trim()))
                {
                    return true;
                }

                string refName = "ui_object_" + DateTime.Now.Ticks;
                _js.ChangeValueFor(refName, uiObject);
                var refNativeName = uiObject is IJsUiObject ? "p.this" : "p.record";
                _js.Execute(query?.Replace(refNativeName, refName).GetShieldScript(true), out string exceptionMessage);
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                return _js.GetCompletionValue().ToString().ToBoolean();
            }

            var msg = uiObject == null
                ? "Null ui_object for cmd p.uiUtils.getConditionResult"
                : $"Wrong type '{uiObject.GetType().Name}' of ui_object for cmd p.uiUtils.getConditionResult";
            _js.Execute($"utils.addLogRecord(\"{msg}\", 3);", true, true);
            return false;
        }

        public object openForm()
        {
            return openForm(null);
        }

        public object openForm(string modelAlias)
        {
            return openForm(modelAlias, null);
        }

        public object openForm(string modelAlias, ExpandoObject recordAttributes)
        {
            return openForm(modelAlias, recordAttributes, null);
        }
 
        /// <summary>
        /// Model and a non-empty attribute set are both required, and the model must pass its
        /// access script and the permissions check before the form opens. The record id comes from
        /// the "id" attribute, with int.MinValue when it is absent. The attributes become a value
        /// holder that the instance controller turns into an instance. When that instance has no
        /// dynamic parameters, the form gets null instead of an empty instance. Cancellation from
        /// the form returns undefined to the script rather than an error.
        /// </summary>
        public object openForm(string modelAlias, ExpandoObject recordAttributes, ExpandoObject options)
        {
            if (string.IsNullOrEmpty(modelAlias))
            {
                throw new JavaScriptException("p.uiUtils.openForm: model is required parameter");
            }

            if (recordAttributes == null || new Dictionary<string, object>(recordAttributes).Count == 0)
            {
                throw new JavaScriptException("p.uiUtils.openForm: record is required parameter");
            }

            var customObject = GetCustomObject(modelAlias);
            if (customObject == null)
            {
                throw new JavaScriptException($"p.uiUtils.openForm(modelAlias: {modelAlias}, attributes: {recordAttributes.Stringify()}, options) model not found");
            }

            if (!_js.CalculateFunction(customObject.AccessScript ?? "true"))
            {
                throw new JavaScriptException(_l10NProvider.GetStringFor("not_authorized_to_access", "You are not authorized to access this page"));
            }

            if (!_permissionsLogic.IsAccessPermitted(customObject.Id))
            {
                throw new JavaScriptException(_l10NProvider.GetStringFor("not_authorized_to_access", "You are not authorized to access this page"));
            }

            var ciId = FindRecordId(recordAttributes);
            CustomInstance customInstance = _instanceController.GetInstanceBy(ToCustomInstanceValueHolder(customObject.Id, ciId, recordAttributes));

            try
            {
                return OpenFormAndWaitResultFunc?.Invoke(customObject.Id, ciId, customInstance.DynamicParams.Count == 0 ? null : customInstance);
            }
            catch (CancelActionException) //архитектор вызвал cancel_exec() в submitForm
            {
                return JsEngineHelper.JsUndefined;
            }
        }

        /// <summary>
        /// Resolves the view for openView after the same two access checks as openForm, each
        /// failing with the localized not-authorized message. A blank view alias picks the first
        /// view that CanOpen accepts and throws if none qualifies. A given alias must match a view
        /// alias exactly and case-sensitively, or the call throws.
        /// </summary>
        private CustomView FindView(string modelAlias, string viewAlias)
        {
            var customObject = GetCustomObject(modelAlias);
            if (customObject == null)
            {
                throw new JavaScriptException($"p.uiUtils.openView(modelAlias: {modelAlias}) model not found");
            }

            if (!_js.CalculateFunction(customObject.AccessScript ?? "true"))
            {
                throw new JavaScriptException(_l10NProvider.GetStringFor("not_authorized_to_access", "You are not authorized to access this page"));
            }

            if (!_permissionsLogic.IsAccessPermitted(customObject.Id))
            {
                throw new JavaScriptException(_l10NProvider.GetStringFor("not_authorized_to_access", "You are not authorized to access this page"));
            }

            if (string.IsNullOrEmpty(viewAlias?.Trim()))
            {
                return GetFirstAvailableClientView(customObject.Id) ?? throw new JavaScriptException($"p.uiUtils.openView(modelAlias: {modelAlias}) no available views");
            }

            var customView = _viewController.GetEntriesBy(customObject.Id)?.FirstOrDefault(x => x.Alias.Equals(viewAlias));
            if (customView == null)
            {
                throw new JavaScriptException($"p.uiUtils.openView(modelAlias: {modelAlias}, viewAlias: {viewAlias}) view not found");
            }

            return customView;
        }

        private CustomObject GetCustomObject(string modelAlias)
        {
            // Blank or whitespace aliases never reach the controller and give null, which callers
            // report as model not found or skip.
            return string.IsNullOrEmpty(modelAlias?.Trim()) ? null : _objectController.GetCustomObjectBy(modelAlias);
        }

        private CustomView GetFirstAvailableClientView(int coId)
        {
            // Views are tested in the order the controller returns them, so with several
            // qualifying views the earliest one wins.
            return _viewController.GetEntriesBy(coId)?.Where(CanOpen).FirstOrDefault();
        }

        /// <summary>
        /// A view qualifies only if all four checks pass. It must be of client type and must not
        /// use the fallback alias. It must also have a non-empty condition script that evaluates to
        /// true, so a view with no condition script is never chosen. Finally, its visibility rule
        /// must evaluate to true, and a missing rule counts as true.
        /// </summary>
        private bool CanOpen(CustomView view)
        {
            if (view.ViewType != CustomViewType.TYPE_CLIENT)
            {
                return false;
            }

            if (view.Alias.Equals(InaccessibleCustomViewAlias)) //запасной вариант дизайна Объект недоступен нажатие перенаправит на первый доступный дизайн
            {
                return false;
            }

            if (string.IsNullOrEmpty(view.ConditionScript) || !_js.CalculateFunction(view.ConditionScript))
            {
                return false;
            }

            return _js.CalculateFunction(view.ScriptVisibilityRule ?? "true");
        }

        /// <summary>
        /// A missing delegate or a cancelled picker both give undefined. Otherwise the script gets
        /// model and id from the chosen pair plus a record wrapper built for them.
        /// </summary>
        private object OpenPickRecordView(string modelAlias, int viewId, Dictionary<string, object> optionsDic)
        {
            IList<ICustomFieldReferenceData> jsReferenceData = BuildJsReferenceData(modelAlias, viewId, optionsDic);

            IdsPair result = OpenPickRecordDialogFunc?.Invoke(jsReferenceData);
            if (result == null)
            {
                return JsEngineHelper.JsUndefined;
            }

            return new Dictionary<string, object>
            {
                { "model", result.CoId },
                { "id", result.CiId },
                { "record", BuildRecord(result) }
            };
        }

        private JsPlasticineRecordWrapper BuildRecord(IdsPair result)
        {
            return new JsPlasticineRecordWrapper(_objectController, _jsInstanceWrapperCreator.Create(result.CoId, result.CiId), true);
        }

        /// <summary>
        /// Under the model selection key, "references" must arrive as an object array, meaning a JS
        /// array. Any other form yields an empty list, and entries whose model cannot be resolved
        /// are dropped. Otherwise the single entry carries the model id, the view id and the
        /// "filter" option when it is a string. An unknown model gives an empty list instead of an
        /// error.
        /// </summary>
        private IList<ICustomFieldReferenceData> BuildJsReferenceData(string modelAlias, int viewId, Dictionary<string, object> optionsDic)
        {
            if (Equals(modelAlias, ModelSelectionKey))
            {
                if (optionsDic.TryGetValue("references", out object objects))
                {
                    if (objects is object[] jsObjects)
                    {
                        return jsObjects.Select(BuildJsReferenceData).Where(x => x != null).ToList();
                    }
                }

                return new List<ICustomFieldReferenceData>();
            }

            var filterJsQuery = optionsDic.GetValueOrNull("filter") as string;
            var customObject = GetCustomObject(modelAlias);
            var jsRefData = customObject == null ? null : new JsReferenceData(customObject.Id, viewId, filterJsQuery, null);

            return jsRefData == null ? new List<ICustomFieldReferenceData>() : new List<ICustomFieldReferenceData> { jsRefData };
        }

        /// <summary>
        /// Turns one JS reference object with model, view and filter keys into reference data.
        /// Anything that is not an ExpandoObject acts as an empty option set and so yields null. A
        /// missing or unmatched view alias leaves the view id at -1.
        /// </summary>
        private ICustomFieldReferenceData BuildJsReferenceData(object obj)
        {
            var optionsDic = obj is ExpandoObject expandoObject ? new Dictionary<string, object>(expandoObject) : new Dictionary<string, object>();

            var modelAlias = optionsDic.GetValueOrNull("model") as string;
            var viewAlias = optionsDic.GetValueOrNull("view") as string;
            var filterQuery = optionsDic.GetValueOrNull("filter") as string;
            var customObject = GetCustomObject(modelAlias);
            if (customObject == null)
            {
                return null;
            }

            var customView = GetCustomView(customObject.Id, viewAlias);

            return new JsReferenceData(customObject.Id, customView?.Id ?? -1, filterQuery, null);
        }

        private CustomView GetCustomView(int coId, string alias)
        {
            var views = _viewController.GetEntriesBy(coId);
            // A null alias never matches, because Equals(null) on a string is false, so the result
            // is null.
            return views?.FirstOrDefault(x => x.Alias.Equals(alias));
        }

        /// <summary>
        /// The start point defaults to 0,0. Lat and lon are read only when init_point is a JS
        /// object, and each is formatted to text before conversion, so numbers and numeric strings
        /// are both accepted. The map type argument is always null here.
        /// </summary>
        private object OpenPickLocationView(Dictionary<string, object> optionsDic) //p.uiUtils.openView(null, null, { init_point: p.this.location });
        {
            double lat = 0, lon = 0;
            if (optionsDic.TryGetValue("init_point", out var obj))
            {
                if (obj is ExpandoObject expandoObject)
                {
                    var initPoint = new Dictionary<string, object>(expandoObject);
                    if (initPoint.TryGetValue("lat", out obj))
                    {
                        lat = $"{obj}".ToDouble();
                    }

                    if (initPoint.TryGetValue("lon", out obj))
                    {
                        lon = $"{obj}".ToDouble();
                    }
                }
            }

            IJsCoordinates coordinates = AskActualCoordinatesFunc?.Invoke(lat, lon, null);
            //как объект GeoJson
            return coordinates == null
                ? JsEngineHelper.JsUndefined
                : JsEngineHelper.JsValueFromObject(JObject.Parse(
                    $"{{\"type\":\"FeatureCollection\",\"features\":[{{\"type\":\"Feature\",\"properties\":{{}},\"geometry\":{{\"coordinates\":[{coordinates.latitude.ToString("F9", CultureInfo.GetCultureInfo("en-GB"))},{coordinates.longitude.ToString("F9", CultureInfo.GetCultureInfo("en-GB"))}],\"type\":\"Point\"}}}}]}}"));
        }

        private static int FindRecordId(ExpandoObject recordAttributes)
        {
            var options = new Dictionary<string, object>(recordAttributes);
            // The distinction between a missing id (int.MinValue) and a present one matters to the
            // form delegate; a present id is parsed from its text form with 0 passed to ToNumeric
            // as the fallback.
            return !options.TryGetValue("id", out var idObj) ? int.MinValue : $"{idObj}".ToNumeric(0);
        }

        private CustomInstanceValueHolder ToCustomInstanceValueHolder(int coId, int ciId, ExpandoObject attributes)
        {
            return new CustomInstanceValueHolder
            {
                Id = ciId,
                CoId = coId,
                Inserted = Equals(attributes?.FirstOrDefault(x => x.Key == "__inserted").Value, true),
                DynamicParamsValueHolders = ToCustomFieldValueHolder(coId, attributes)
            };
        }

        /// <summary>
        /// Keys starting with "__" are service attributes and never become field values. Each other
        /// key is matched to a field by exact alias, and keys with no matching field are silently
        /// ignored. A model with no fields gives an empty list even when attributes are present.
        /// For example, {name: "A", __inserted: true, extra: 1} on a model with field "name" yields
        /// one holder, for name.
        /// </summary>
        private IList<CustomFieldValueHolder> ToCustomFieldValueHolder(int coId, ExpandoObject attributes)
        {
            var fields = _fieldController.GetCustomFields(coId);
            return fields == null || fields.Count == 0 ? new List<CustomFieldValueHolder>() :
                (attributes?.Where(x => !x.Key.StartsWith("__")) ?? new Dictionary<string, object>())
                .Select(item => new {item, field = fields.FirstOrDefault(x => x.Alias == item.Key)})
                .Where(a => a.field != null)
                .Select(a => new CustomFieldValueHolder
                {
                    DynParamId = a.field.Id,
                    FieldAlias = a.field.Alias,
                    FieldType = a.field.FieldType,
                    FieldValue = CalculateValue(a.field, a.item.Value)
                }).ToList();
        }

        /// <summary>
        /// A calculation failure does not abort the form. The message is JSON-serialized so quotes
        /// in it stay valid inside the JS log call, it is logged at level 3, and the field value
        /// becomes null.
        /// </summary>
        private string CalculateValue(ICustomField field, object val)
        {
            try
            {
                return _fieldsCalculationHelper.CalculateValueStr(field, val);
            }
            catch (Exception e)
            {
                _js.Execute($"utils.addLogRecord({JsonConvert.SerializeObject(e.Message)}, 3);", true, true);
                return null;
            }
        }
    }
}
