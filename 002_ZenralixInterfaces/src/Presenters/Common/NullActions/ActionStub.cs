/*
 * No-op handlers whose only effect is to write a trace line that names their arguments. Each
 * overload has a different parameter list, and a caller's argument types pick which one runs. The
 * NullFunc variants return a fixed result: false, or null for the two-argument form.
 */
using System;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Interfaces.Presenters.Common.NullActions;

public class ActionStub
{
    /// <summary>
    /// A single static logger created when the type is first used, with ActionStub as its category.
    /// Every overload writes through it.
    /// </summary>
    public static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ActionStub>();

    public static void NullAction(int param)
    {
        Logger.Trace($"Null Action with param: {param}");
    }

    public static void NullAction(string param)
    {
        // String concatenation treats a null param as empty, so a null argument logs nothing after
        // the colon.
        Logger.Trace("Null Action with param: " + param);
    }

    public static void NullAction(DateTime param)
    {
        // The date is formatted with the current culture, so the log text varies between locales.
        Logger.Trace($"Null Action with DateTime param: {param}");
    }

    public static void NullAction()
    {
        Logger.Trace("Null Action without params");
    }

    public static void NullAction(int param1, int param2)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]");
    }

    public static void NullAction(string param1, string param2)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]");
    }

    public static void NullAction(string param1, string param2, bool param3)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}]");
    }

    public static void NullAction(int param1, int param2, int param3)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}]");
    }

    public static void NullAction(int param1, int param2, int param3, int param4)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}] and [{param4}]");
    }

    public static void NullAction(int param1, int param2, int param3, int param4, int param5)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}] and [{param4}] and [{param5}]");
    }
    
    /// <summary>
    /// The long in the fourth position separates this overload from the all-int one. A call whose
    /// fourth argument is an int resolves to the all-int version.
    /// </summary>
    public static void NullAction(int param1, int param2, int param3, long param4, int param5)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}] and [{param4}] and [{param5}]");
    }

    public static void NullAction(int param1, int param2, string param3)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}]");
    }

    public static void NullAction(int param1, int param2, string param3, string param4)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}] and [{param4}]");
    }

    public static void NullAction(int param1, int param2, string param3, string param4, string param5)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}] and [{param4}] and [{param5}]");
    }

    public static void NullAction(int param1, int param2, string param3, string param4, string param5, int param6)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]" +
                     $" and [{param3}] and [{param4}] and [{param5}] " +
                     $"and [{param6}]");
    }

    /// <summary>
    /// The delegate is neither invoked nor logged; only a fixed message is written.
    /// </summary>
    public static void NullAction(Action<string> param)
    {
        Logger.Trace("Null Action with params Action");
    }

    public static void NullAction(string param1, long param2)
    {
        Logger.Trace($"Null Action with params: [{param1}] and [{param2}]");
    }

    public static bool NullFunc()
    {
        Logger.Trace("NullFunc without params");
        // False is the fixed result, so a caller that branches on it always takes the "not done"
        // path.
        return false;
    }

    public static bool NullFunc(string param)
    {
        Logger.Trace("NullFunc with param: " + param);
        return false;
    }

    public static object NullFunc(string param1, object param2)
    {
        Logger.Trace($"NullFunc with params: [{param1}] and [{param2}]");
        // The fixed result is null. param2 is logged through its ToString.
        return null;
    }
}
