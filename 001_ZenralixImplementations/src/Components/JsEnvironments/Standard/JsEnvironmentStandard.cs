/*
 * Hosts one Jint JavaScript engine and exposes it to the rest of the program: host objects are
 * injected as globals, and scripts are evaluated against them. The setters write each value into a
 * global and then usually run a short script that copies it onto the `ctx`, `plasticineData` or
 * `p` objects. Those objects must already exist in the engine when the setters run. The execute
 * methods store the last completion value, which `GetCompletionValue` and `CalculateFunction` read
 * back. Every engine access except `Dispose`, `SetLoggingSilent` and `GetCompletionValue` goes
 * through one lock, and that lock can be re-entered from the same thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Acornima;
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Interop;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard;

public class JsEnvironmentStandard : IJsEnvironment
{
    #region private fields
    
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsEnvironmentStandard>();

    private readonly IJsInstanceWrapperCreator _instanceWrapperCreator;
    private readonly JsFieldWrapperCreator _fieldWrapperCreator;
    /// <summary>
    /// Replaced only by `Dispose`, which sets it to null. `SetValue` and `Execute` hand back the
    /// engine itself, so the assignments in the setters keep pointing here.
    /// </summary>
    private Engine _engine;
    /// <summary>
    /// Guards `_engine` and `_completionValue`. C# `lock` is re-entrant, so `CalculateFunction` and
    /// `SetInstance` can call other locking methods while they already hold it.
    /// </summary>
    private readonly object _locker;
    /// <summary>
    /// Result of the most recent `Evaluate`. It is reset to `Undefined` before each run and set to
    /// null by `Dispose`.
    /// </summary>
    private JsValue _completionValue = JsValue.Undefined;
    private JsPlasticineLogWrapper _logWrapper;
    /// <summary>
    /// Set through `SetRetargetCoIdCallback`; until then `RetargetCoId` does nothing.
    /// </summary>
    private Action<int> _retargetCoId;

    #endregion

    public JsEnvironmentStandard(IJsInstanceWrapperCreator instanceWrapperCreator, JsFieldWrapperCreator fieldWrapperCreator, Action<string, AlertType> alert = null)
    {
        _instanceWrapperCreator = instanceWrapperCreator;
        _fieldWrapperCreator = fieldWrapperCreator;
        // The engine formats with the en-GB culture. It turns exceptions from host code into
        // script errors, except `CancelActionException`, which leaves the engine as a CLR
        // exception and reaches the general catch in `Execute`.
        _engine = new Engine(cfg => cfg.Culture(CultureInfo.GetCultureInfo("en-GB")).
            CatchClrExceptions(e => !(e is CancelActionException)));
        _locker = new object();
        Alert = alert;
    }

    private Action<string, AlertType> Alert { get; }

    #region execute
    
    /// <inheritdoc />
    public void Execute(string script, bool showError = true, bool useNewExecutionContext = true)
    {
        lock (_locker)
        {
            // Reached after `Dispose`; the script is logged and skipped.
            if (_engine is null)
            {
                Logger.Error($"Can't execute script {script}, because engine is null");
                return;
            }

            var stopWatch = Stopwatch.StartNew();

            // A null script is evaluated as `"true"`, so the completion value becomes `true`.
            script ??= "true";
            // A script that fails leaves no value, rather than the one of the script run before.
            _completionValue = JsValue.Undefined;
            // `Evaluate` returns the value of the script's last statement. Before that, the text
            // passes through `RemoveSubstrings` with `"await "` and `"async "`.
            try
            {
                //important: replace const with var to get values after execution
                _completionValue = _engine.Evaluate(script.RemoveSubstrings("await ", "async ").Replace("const ", "var "));
            }
            catch (JavaScriptException e)
            {
                // Only script errors can reach the user alert, and then only when `showError` is
                // set. Other exceptions are only logged.
                if (showError)
                {
                    Alert?.Invoke(e.Message, AlertType.Warning);
                }
                Logger.Error($"Script [{script}] throw JavaScriptException {e.Message} {e.StackTrace}", e);
            }
            catch (Exception ex)
            {
                Logger.Error($"Script [{script}] throw {ex.Message} {ex.StackTrace}", ex);
            }

            stopWatch.Stop();
            // Runs slower than 500 ms are logged at debug level along with the script text.
            if (stopWatch.ElapsedMilliseconds > 500)
            {
                Logger.Debug($"--- Execution time --- => Execute is = {stopWatch.ElapsedMilliseconds}, "
                             + $"long script = {script}");
            }
        }
    }

    /// <summary>
    /// Runs a script that was parsed ahead of time. Failures are only logged; nothing is alerted
    /// and `_completionValue` is left as it was.
    /// </summary>
    internal void ExecuteBootstrap(in Prepared<Script> prepared)
    {
        lock (_locker)
        {
            if (_engine is null)
            {
                Logger.Error("Can't execute bootstrap script, engine is null");
                return;
            }

            try
            {
                _engine.Execute(prepared);
            }
            catch (Exception ex)
            {
                Logger.Error($"Bootstrap script throw {ex.Message} {ex.StackTrace}", ex);
            }
        }
    }

    /// <summary>
    /// Reports failure through `errorMsg` instead of the alert: null on success, and otherwise a
    /// message as described below. Unlike the other overload, `const` declarations are evaluated as
    /// written.
    /// </summary>
    public void Execute(string script, out string errorMsg)
    {
        lock (_locker)
        {
            errorMsg = null;

            if (_engine is null)
            {
                errorMsg = $"Can't execute script {script}, because engine is null";
                Logger.Error(errorMsg);
                return;
            }

            var stopWatch = Stopwatch.StartNew();

            script ??= "true";
            _completionValue = JsValue.Undefined;
            try
            {
                _completionValue = _engine.Evaluate(script.RemoveSubstrings("await ", "async "));
            }
            catch (JavaScriptException e)
            {
                // For a script error this is the thrown JavaScript value as text. For other
                // exceptions it is the exception message, or an empty string.
                errorMsg = e.Error.ToString();
                Logger.Error($"Script [{script}] throw {errorMsg}", e);
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message ?? "";
                Logger.Error($"Script [{script}] throw {ex.Message} {ex.StackTrace}", ex);
            }

            stopWatch.Stop();
            if (stopWatch.ElapsedMilliseconds > 500)
            {
                Logger.Debug($"--- Execution time --- => Execute is = {stopWatch.ElapsedMilliseconds}, "
                             + $"long script = {script}");
            }
        }
    }

    /// <summary>
    /// Converts the stored `JsValue` into a .NET value; a script object comes back as an
    /// `ExpandoObject`. It returns null after `Dispose`.
    /// </summary>
    public object GetCompletionValue()
    {
        return _completionValue?.ToObject();
    }
    
    #endregion

    #region getters

    public object GetValueFor(string propertyName)
    {
        lock (_locker)
        {
            // Returns null when the engine has been disposed.
            return _engine?.GetValue(propertyName)?.ToObject();
        }
    }

    #endregion

    #region calculations

    /// <summary>
    /// Common literal scripts are answered without running anything. For example, `"Return False;"`
    /// lower-cases to `"return false;"` and gives false. Anything else is evaluated, and a bool
    /// result is returned as is. An object result is handled by `GetBoolResultFromComplex`. Any
    /// other result, including a failed script, gives `defaultResult`.
    /// </summary>
    public bool CalculateFunction(string script, bool defaultResult, bool showError)
    {
        // A null or empty script counts as false, not as `defaultResult`.
        if (string.IsNullOrEmpty(script)
            || script.ToLower().Equals("false")
            || script.ToLower().Equals("return false")
            || script.ToLower().Equals("return false;"))
        {
            return false;
        }
        if (script.ToLower().Equals("true")
            || script.ToLower().Equals("return true")
            || script.ToLower().Equals("return true;"))
        {
            return true;
        }

        object completionValue;
        // Holding the lock across both calls keeps another thread from replacing the completion
        // value between the run and the read.
        lock (_locker)
        {
            _completionValue = JsValue.Undefined;

            Execute(script, showError, false);

            completionValue = GetCompletionValue();
        }

        switch (completionValue)
        {
            case bool result:
                return result;
            case System.Dynamic.ExpandoObject expandoObject:
                return GetBoolResultFromComplex(expandoObject, defaultResult);
            default:
                return defaultResult;
        }
    }

    #endregion

    #region prepare to execute

    /// <inheritdoc />
    public void SetField(IJsFieldData fieldData)
    {
        lock (_locker)
        {
            if (fieldData is null)
            {
                return;
            }

            // The wrapper built here becomes the global `fieldData`, and a second global, `field`,
            // is pointed at it.
            var field = _fieldWrapperCreator.Create(fieldData);
            _engine = _engine.SetValue("fieldData", field);
            _engine = _engine.Execute("field = fieldData");
        }
    }

    /// <inheritdoc />
    public void SetCoId(int coId)
    {
        lock (_locker)
        {
            // Zero is treated as "no object" and leaves `ctx.currentUser.CoId` unchanged.
            if (coId == 0)
            {
                return;
            }
            _engine = _engine.Execute($@"ctx.currentUser.CoId = {coId};");
        }
    }

    /// <inheritdoc />
    public void SetInstance(int coId, int ciId)
    {
        lock (_locker)
        {
            if (coId < 0)
            {
                return;
            }
            // The two-argument builder makes a wrapper, and the `IJsInstanceWrapper` overload
            // copies its ids and fields into a fresh five-argument wrapper. That path then takes
            // the lock again.
            SetInstance(BuildJsInstanceWrapper(coId, ciId));
        }
    }

    /// <inheritdoc />
    public void RetargetCoId(int coId)
    {
        lock (_locker)
        {
            // Delegates the retarget to whatever callback was registered, under the engine lock.
            _retargetCoId?.Invoke(coId);
        }
    }

    /// <inheritdoc />
    public void SetActionRequestParams(InstanceActionExecution requestParams)
    {
        lock (_locker)
        {
            if (requestParams is null)
            {
                return;
            }
            
            _engine = _engine.SetValue("requestParams", requestParams);
            // Requires `plasticineData` to define `SetRequestParams`. Errors from this script are
            // not caught here and reach the caller.
            _engine = _engine.Execute("plasticineData.SetRequestParams(requestParams)");
        }
    }

    /// <inheritdoc />
    public void SetLoggingSilent(bool silent)
    {
        // Has no effect until `SetLogWrapper` has been called.
        if (_logWrapper is not null)
        {
            _logWrapper.IsSilent = silent;
        }
    }
    /// <inheritdoc />
    public void Dispose()
    {
        // Later calls to `Execute` log an error and return, and `GetValueFor` returns null.
        _engine = null;
        _completionValue = null;
    }

    public void SetInstance(IJsInstanceWrapper instance)
    {
        if (instance is null)
        {
            return;
        }
        // A null wrapper is ignored. Otherwise its properties are unpacked into the five-argument
        // overload.
        SetInstance(instance.objectId, instance.instanceId, instance.parentObjectId, instance.parentInstanceId, instance.fields);
    }
    
    public void SetInstance(int coId, int ciId, int parentCoId, int parentCiId, IJsFieldData[] fields)
    {
        lock (_locker)
        {
            if (coId < 0)
            {
                return;
            }
            var data = BuildJsInstanceWrapper(coId, ciId, parentCoId, parentCiId, fields);
            _engine = _engine.SetValue("instanceData", data);
            // Exposes the same wrapper as `ctx.instance` and passes it to
            // `plasticineData.SetInstance`.
            _engine = _engine.Execute("ctx.instance = instanceData; plasticineData.SetInstance(instanceData)");
            // An instance that is not yet persisted also sets the action to `"create"`, so
            // `ctx.action` and `p.action` both become `"create"`.
            if (!data.isPersisted())
            {
                SetActionWithoutLocker("create");
            }
        }
    }

    /// <inheritdoc />
    public void SetParent(int coId, int ciId)
    {
        lock (_locker)
        {
            if (coId < 0)
            {
                return;
            }
            _engine = _engine.SetValue("parentData", BuildJsInstanceWrapper(coId, ciId));
            // The two parent overloads differ only in how the wrapper is built; both set
            // `ctx.parent` and call `plasticineData.SetParent`.
            _engine = _engine.Execute("ctx.parent = parentData; plasticineData.SetParent(parentData);");
        }
    }

    /// <inheritdoc />
    public void SetParent(int coId, int ciId, int parentCoId, int parentCiId, IJsFieldData[] fields)
    {
        lock (_locker)
        {
            if (coId < 0)
            {
                return;
            }
            var parentInstanceWrapper = BuildJsInstanceWrapper(coId, ciId, parentCoId, parentCiId, fields);
            _engine = _engine.SetValue("parentData", parentInstanceWrapper);
            _engine = _engine.Execute("ctx.parent = parentData; plasticineData.SetParent(parentData);");
        }
    }

    /// <inheritdoc />
    public void SetFormMode(string mode)
    {
        lock (_locker)
        {
            if (mode is null)
            {
                return;
            }

            _engine = _engine.SetValue("formMode", mode);
            _engine = _engine.Execute("ctx.form_mode = formMode");
        }
    }

    /// <inheritdoc />
    public void SetAction(string action)
    {
        lock (_locker)
        {
            SetActionWithoutLocker(action);
        }
    }

    /// <inheritdoc />
    public void SetView(IJsViewWrapper view)
    {
        lock (_locker)
        {
            if (view is null)
            {
                return;
            }

            _engine = _engine.SetValue("viewData", view);
            _engine = _engine.Execute("ctx.view = viewData;");
        }
    }

    /// <inheritdoc />
    public void SetForm(IJsFormData formData)
    {
        lock (_locker)
        {
            if (formData is null)
            {
                return;
            }

            // Only defines the global `formData`; nothing is copied onto `ctx`.
            _engine = _engine.SetValue("formData", formData);
        }
    }

    /// <inheritdoc />
    public void OnlyLocally()
    {
        lock (_locker)
        {
            _engine = _engine.Execute("plasticineData.OnlyLocally()");
        }
    }

    /// <inheritdoc />
    public void ChangeValueFor(string name, object value)
    {
        lock (_locker)
        {
            if (value is null)
            {
                return;
            }

            // The value goes through a temporary global and is then assigned by script. For
            // example, `name = "p.ui_params"` runs `p.ui_params = temp_variable_<ticks>;`. The
            // temporary global stays defined afterwards.
            var key = $"temp_variable_{DateTime.Now.Ticks}";
            _engine = _engine.SetValue(key, value);
            _engine = _engine.Execute($"{name} = {key};");
        }
    }

    internal void SetLogWrapper(JsPlasticineLogWrapper logWrapper)
    {
        _logWrapper = logWrapper;
    }

    internal void SetRetargetCoIdCallback(Action<int> callback)
    {
        _retargetCoId = callback;
    }

    /// <inheritdoc />
    public void SetValue(string name, object obj)
    {
        lock (_locker)
        {
            _engine = _engine.SetValue(name, obj);
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Callers must already hold `_locker`; `SetInstance` calls this from inside its own lock.
    /// </summary>
    private void SetActionWithoutLocker(string action)
    {
        if (action is null)
        {
            return;
        }

        _engine = _engine.SetValue("actionData", action);
        _engine = _engine.Execute("ctx.action = actionData");

        // `ctx.action` keeps the exact text, while `p.action` is narrowed to two values. For
        // example, `"delete"` sets `p.action` to `'update'`.
        string action2 = "create" == action 
            ? "create" 
            : "update";

        _engine = _engine.Execute("p.action = '" + action2 + "'");
    }

    #region builders

    private IJsInstanceWrapper BuildJsInstanceWrapper(int coId, int ciId, int parentCoId, int parentCiId, IJsFieldData[] fields)
    {
        var data = _instanceWrapperCreator.Create();
        data.objectId = coId;
        data.instanceId = ciId;
        data.parentObjectId = parentCoId;
        data.parentInstanceId = parentCiId;
        data.fields = fields;

        return data;
    }

    private IJsInstanceWrapper BuildJsInstanceWrapper(int coId, int ciId)
    {
        return _instanceWrapperCreator.Create(coId, ciId);
    }

    #endregion
    
    #region boolean result

    private bool GetBoolResultFromComplex(System.Dynamic.ExpandoObject expandoObject, bool defaultResult)
    {
        // The `ExpandoObject` is copied into a dictionary so its keys can be looked up by name.
        // Without a bool `"result"` key the answer is `defaultResult`.
        var complexResult = new Dictionary<string, object>(expandoObject);
        if (!complexResult.TryGetValue("result", out var value) || value is not bool result)
        {
            return defaultResult;
        }

        // For example, `{result: true, ui_params: {...}}` returns true and also writes `ui_params`
        // to `p.ui_params` through `ChangeValueFor`.
        if (complexResult.TryGetValue("ui_params", out value)
            && value is System.Dynamic.ExpandoObject uiParams)
        {
            ChangeValueFor("p.ui_params", uiParams);
        }
        
        return result;

    }

    #endregion
    #endregion
}
