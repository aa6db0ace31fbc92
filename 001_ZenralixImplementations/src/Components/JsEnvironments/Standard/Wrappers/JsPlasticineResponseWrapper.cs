/*
 * Lets scripts raise error alerts through a callback supplied at construction.
 */
using System;
using System.Dynamic;
using Zenralix.Interfaces.Components.Globals.Converters;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsPlasticineResponseWrapper
{
    // dependencies
    private readonly Action<string, AlertType> _alert;

    public JsPlasticineResponseWrapper(Action<string, AlertType> alert)
    {
        _alert = alert;
    }

    public void error(object message)
    {
        // An ExpandoObject is sent as its JSON text, any other value as its ToString result, and
        // null as the text "null".
        if (message is ExpandoObject)
            _alert.Invoke(JsonConvert.SerializeObject(message), AlertType.Error);
        else
            _alert.Invoke(message?.ToString() ?? "null", AlertType.Error);
    }
}
