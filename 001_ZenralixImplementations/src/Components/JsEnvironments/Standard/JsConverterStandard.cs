/*
 * Implements IJsConverter by passing both conversions, object to script value and delegate to
 * named function on a target, straight to JsEngineHelper.
 */
using System;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard;

public class JsConverterStandard : IJsConverter
{
    public object ToJsValue(object obj)
    {
        return JsEngineHelper.JsValueFromObject(obj);
    }

    public object AddFunction(object target, string funcName, Delegate func)
    {
        return JsEngineHelper.AddFunction(target, funcName, func);
    }
}
