/*
 * Script-facing utilities, where barcode scanning, signing, list dialogs and loading a global
 * script are passed to delegates given at construction, and a null delegate gives a neutral
 * result. getConditionResult looks up one record of the "appearance" custom object and reads a
 * condition script from one of its dynamic fields. It runs that script in the same JS environment
 * and returns true only when the completion value equals boolean true. When a parent record is
 * given, the parent of the script global "p" is swapped in for the run and the previous one put
 * back afterwards. Script errors in the condition are logged and turned into false; bad arguments
 * throw JavaScriptException to the caller.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Jint.Native;
using Jint.Runtime;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsPlasticineUtilsWrapper
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsPlasticineUtilsWrapper>();

        private readonly ICustomObjectController _objectController;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomFieldController _fieldController;
        /// <summary>
        /// The environment conditions run in; also queried for the global "p" wrapper.
        /// </summary>
        private readonly IJsEnvironment _js;

        /// <summary>
        /// Set only in the constructor, despite the private setter.
        /// </summary>
        private Action<string> RequireScriptAction { get; set; }

        private Func<string, string> QrBarcodeScannerFunc { get; }

        private Func<int, int, bool> SignatureFunc { get; }
        private Func<string, string, IList<KeyValuePair<string, object>>, object> OpenListDialogFunc { get; }

        public JsPlasticineUtilsWrapper(ICustomObjectController objectController, ICustomInstanceController instanceController,
                                        ICustomFieldController fieldController, IJsEnvironment js, Func<string, string> qrBarcodeScannerFunc,
                                        Func<int, int, bool> signatureFunc, Action<string> requireScriptAction, Func<string, string, IList<KeyValuePair<string, object>>, object> openListDialogFunc)
        {
            _objectController = objectController;
            _instanceController = instanceController;
            _fieldController = fieldController;
            _js = js;

            QrBarcodeScannerFunc = qrBarcodeScannerFunc;
            SignatureFunc = signatureFunc;
            RequireScriptAction = requireScriptAction;
            OpenListDialogFunc = openListDialogFunc;
        }

        public object readBarcode()
        {
            // The scanner is called with an empty string; a missing delegate or an empty or null
            // result gives JS undefined.
            string barcode = QrBarcodeScannerFunc?.Invoke("");
            if (!string.IsNullOrEmpty(barcode))
            {
                return (JsValue)barcode;
            }
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Reports this client type to scripts as an object with client_type "client".
        /// </summary>
        public object who()
        {
            return JsEngineHelper.JsValueFromObject(new Dictionary<string, object>
            {
                {"client_type", "client"}
            });
        }

        public bool sign(JsPlasticineRecordWrapper record)
        {
            // Returns false when no signature delegate was supplied.
            return SignatureFunc?.Invoke(record.ObjectId, record.Id) ?? false;
        }

        public void require(params string[] globalScriptName)
        {
            // Only the first name is passed on; with no arguments the action receives null.
            RequireScriptAction?.Invoke(globalScriptName.FirstOrDefault());
        }

        /// <summary>
        /// Checks the parameters before opening the dialog: title must be a string, and options
        /// must be an array whose items are objects each with a string text and a non-null value.
        /// text is optional and becomes null if it is not a string. Any violation throws the same
        /// JavaScriptException. Example: {title: "Pick", options: [{text: "A", value: 1}]} calls
        /// the delegate with ("Pick", null, [("A", 1)]). Null parameters become an empty
        /// dictionary, so the missing title throws.
        /// </summary>
        public object openListDialog(ExpandoObject parameters)
        {
            object GetValueOrThrow(IDictionary<string, object> dict, string key)
            {
                if (!dict.ContainsKey(key) || dict[key] == null)
                    throw new JavaScriptException("Wrong parameters are specified");
                return dict[key];
            }

            string GetStringOrThrow(IDictionary<string, object> dict, string key)
            {
                if (!dict.ContainsKey(key) || !(dict[key] is string))
                    throw new JavaScriptException("Wrong parameters are specified");
                return dict[key] as string;
            }

            var parametersDict = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>();

            string titleStr = GetStringOrThrow(parametersDict, "title");
            string textStr = parametersDict.ContainsKey("text") && parametersDict["text"] is string ? parametersDict["text"] as string : null;

            if (!parametersDict.ContainsKey("options") || !(parametersDict["options"] is object[]))
                throw new JavaScriptException("Wrong parameters are specified");
            var optionsArr = parametersDict["options"] as object[];

            var options = new List<KeyValuePair<string, object>>();
            if (optionsArr == null)
                optionsArr = new object[] { };
            foreach (var o in optionsArr)
            {
                if (o is ExpandoObject optionDict)
                {
                    var optionParameters = new Dictionary<string, object>(optionDict);
                    string optionText = GetStringOrThrow(optionParameters, "text");
                    object optionValue = GetValueOrThrow(optionParameters, "value");
                    options.Add(new KeyValuePair<string, object>(optionText, optionValue));
                }
                else
                    throw new JavaScriptException("Wrong parameters are specified");
            }

            // A missing delegate or a null dialog result is returned to the script as undefined.
            return OpenListDialogFunc?.Invoke(titleStr, textStr, options) ?? JsEngineHelper.JsUndefined;
        }

        public object getConditionResult(object model, int? ciId, string fieldAlias)
        {
            return getConditionResult(model, ciId, fieldAlias, null);
        }

        public object getConditionResult(object model, int? ciId, string fieldAlias, object parentRecord)
        {
            return getConditionResult(model, ciId, fieldAlias, parentRecord, null);
        }

        /// <summary>
        /// Arguments are checked in order (model, record id, field), and the message names the
        /// first one missing.
        /// </summary>
        public object getConditionResult(object model, int? ciId, string fieldAlias, object parentRecord, object ignoredErrObj)
        {
            if (model == null || (model is string && string.IsNullOrWhiteSpace(model.ToString())))
                throw new JavaScriptException("Missing parameter 'model' in utils.getConditionResult(...)");
            if (!ciId.HasValue)
                throw new JavaScriptException("Missing parameter 'record' in utils.getConditionResult(...)");
            if (string.IsNullOrWhiteSpace(fieldAlias))
                throw new JavaScriptException("Missing parameter 'field' in utils.getConditionResult(...)");

            // model may be an alias or a numeric id; the alias lookup is tried first and ToNumeric
            // is the fallback.
            CustomObject co = _objectController.GetCustomObjectBy(model.ToString()) ?? _objectController.GetCustomObjectBy(StringExtension.ToNumeric(model.ToString()));
            // Only the object aliased "appearance" is accepted; any other object is reported as
            // not found, with ".0" stripped from the displayed model.
            if (co == null || co.Alias != "appearance")
                throw new JavaScriptException("model(" + model.ToString().Replace(".0", string.Empty) + ") not found in utils.getConditionResult(...)");

            // The field alias must exist on the appearance object, or a JavaScriptException is
            // thrown.
            if (_fieldController.GetModel().GetCustomFieldBy(co.Id, fieldAlias) == null)
                throw new JavaScriptException("Specified wrong condition field alias in utils.getConditionResult(...)");

            CustomInstance record = _instanceController.GetInstanceBy(co.Id, ciId.Value);
            if (record == null)
                throw new JavaScriptException(
                    $"record(model: {co.Id}, id: {ciId}) not found in utils.getConditionResult(...)");

            // A record without that dynamic field, or with a blank value, yields false rather than
            // an error.
            string conditionValue = record.DynamicParams?.FirstOrDefault(x => x.Alias == fieldAlias)?.Value;
            if (string.IsNullOrWhiteSpace(conditionValue))
                return false;

            // Execution errors are logged at debug level and turned into false, so scripts never
            // see them.
            var result = CalculateFunctionFor(conditionValue, parentRecord, out string errorMsg);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                Logger.Debug("Error '" + errorMsg + "' during execution utils.getConditionResult(...) script: " + conditionValue);
                return false;
            }
            return result;
        }

        /// <summary>
        /// A parentRecord that is not a JsPlasticineRecordWrapper becomes null through the "as"
        /// cast, so the parent is cleared during the run; the old parent is restored afterwards
        /// either way.
        /// </summary>
        private bool CalculateFunctionFor(string condition, object parentRecord, out string errorMsg)
        {
            if (parentRecord == null)
                return CalculateFunction(condition, false, out errorMsg);

            JsPlasticineRecordWrapper oldParentRecord = ChangeParentRecord(parentRecord as JsPlasticineRecordWrapper);
            bool hasAccess = CalculateFunction(condition, false, out errorMsg);
            ChangeParentRecord(oldParentRecord);
            return hasAccess;
        }

        private bool CalculateFunction(string condition, bool defaultValue, out string errorMsg)
        {
            // Equals against boolean true means a truthy but non-boolean completion, such as "yes"
            // or 1, gives false; a null completion falls back to defaultValue.
            _js.Execute(condition, out errorMsg);
            return Equals(_js.GetCompletionValue() ?? defaultValue, true);
        }

        /// <summary>
        /// Returns the previous parent so the caller can restore it; when "p" cannot be fetched,
        /// nothing changes and null is returned.
        /// </summary>
        private JsPlasticineRecordWrapper ChangeParentRecord(JsPlasticineRecordWrapper parentRecord)
        {
            JsPlasticineWrapper plasticine = GetJsPlasticineWrapper();
            JsPlasticineRecordWrapper oldParentRecord = plasticine?.parentRecord;
            plasticine?.SetParent(parentRecord);
            return oldParentRecord;
        }

        private JsPlasticineWrapper GetJsPlasticineWrapper()
        {
            try
            {
                // Evaluates "p" in the shared environment to obtain the global wrapper; any
                // exception is logged and null is returned, which makes the parent swap a no-op.
                _js.Execute("p", true);
                return _js.GetCompletionValue() as JsPlasticineWrapper;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message + " " + exception.StackTrace, exception);
                return null;
            }
        }
    }
}
