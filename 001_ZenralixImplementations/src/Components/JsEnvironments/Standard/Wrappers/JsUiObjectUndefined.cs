using Jint.Native;

using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// Implementation <see cref="IJsUiObject"/> contract.
    /// The class implementation the default functionality for the JS environment UI attribute (form, view object).
    /// All of the contract methods return <see cref="JsEngineHelper.JsUndefined"/> 
    /// that equivalent to the 'undefined' identifier in the JS side.
    /// </summary>
    public class JsUiObjectUndefined : IJsUiObject
    {
        /// <summary>
        /// Left null, unlike the methods, which all return undefined.
        /// </summary>
        public object attributes { get; }

        public object parent { get; }

        public object getParent() => JsEngineHelper.JsUndefined;

        public object getType() => JsEngineHelper.JsUndefined;

        public object getExecType() => JsEngineHelper.JsUndefined;

        public object getMode() => JsEngineHelper.JsUndefined;

        public object getAction() => JsEngineHelper.JsUndefined;

        public object getClientType() => JsEngineHelper.JsUndefined;

        /// <summary>
        /// Extra member outside the other UI wrappers shown here; it answers undefined for any key.
        /// </summary>
        public object getValue(string key) => JsEngineHelper.JsUndefined;

        public JsUiObjectUndefined()
        {
        }
    }
}
