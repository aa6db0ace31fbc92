/*
 * Wraps a Jint JavaScript engine that evaluates scripts one at a time under a lock and keeps the
 * last result for GetCompletionValue. On construction it runs a setup script that defines a global
 * ctx object whose currentUser location functions return '0.0' strings, so later scripts can call
 * them.
 */
using Jint;
using Jint.Native;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers.JsEnvironments;

public class JsEnvironmentStandard
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsEnvironmentStandard>();
    private readonly Engine _engine;
    private readonly object _locker;
    /// <summary>
    /// Holds the result of the most recent Execute call and is reset to undefined at the start of
    /// each call.
    /// </summary>
    private JsValue? _completionValue = JsValue.Undefined;

    public JsEnvironmentStandard()
    {
        _engine = new Engine();
        _locker = new object();

        SetUpInitialScript();
    }

    public virtual void Execute(string script)
    {
        lock (_locker)
        {
            if (_engine == null)
            {
                Logger.Error($"Can't execute script {script}, because engine is null");
                return;
            }

            // A null script is evaluated as "true", so the completion value becomes true.
            script ??= "true";
            _completionValue = JsValue.Undefined;

            try
            {
                // The await and async keywords are stripped and const becomes var before
                // evaluation, so such scripts run as plain synchronous code and can declare the
                // same name again.
                _completionValue = _engine.Evaluate(script.RemoveSubstrings("await ", "async ").Replace("const ", "var "));
            }
            catch (Exception exp)
            {
                // On failure, _completionValue stays undefined, not the previous script's result.
                Logger.Error($"Script [{script}] throw {exp.Message} {exp.StackTrace}", exp);
            }
        }
    }

    public virtual object? GetCompletionValue()
    {
        // Converts the stored JsValue to a CLR object, reading the field without taking the lock.
        return _completionValue?.ToObject();
    }

    private void SetUpInitialScript()
    {
        Execute(
            """

                            ctx = {

                                currentUser: {
                                    getActualLatitude: function() {
                                        return '0.0';
                                    },

                                    getActualLongitude: function() {
                                        return '0.0';
                                    },

                                    getActualAltitude: function() {
                                        return '0.0';
                                    }
                                }

                            }

            		
            """
        );
    }
}
