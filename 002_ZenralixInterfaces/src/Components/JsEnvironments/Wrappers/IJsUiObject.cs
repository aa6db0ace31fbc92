/*
 * Exposes a UI object to script code: the attributes, the parent, the type, the mode, the action
 * and keyed values, with every member returning an untyped object.
 */
namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
    public interface IJsUiObject
    {
        object attributes { get; }
        object parent { get; }
        object getParent();
        object getType();
        object getExecType();
        object getMode();
        object getAction();
        object getClientType();
        object getValue(string key);
    }
}
