using System.Collections.Generic;

using Jint.Native;

using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// Implementation <see cref="IJsUiObject"/> contract.
    /// The class implementation the functionality for UI (view object) attribute on the JS environment side.
    /// </summary>
    public partial class JSUiParentObject : IJsUiObject
    {
        /// <summary>
        /// Describes the parent of a form or view; type, mode and the other values are precomputed
        /// by the creator and only returned here.
        /// </summary>
        public JSUiParentObject(
            ICustomInstanceController instanceController,
            ICustomViewController viewController,
            object type,
            object execType,
            object mode,
            object clientType,
            int coId,
            CustomInstance parentInstance,
            int? parentViewId)
        {
            _type = type;
            _execType = execType;
            _mode = mode;
            _clientType = clientType;
            _coId = coId;
            _parentInstance = parentInstance;
            _parentViewId = parentViewId;
            _parentCreator = new JSUiParentObjectCreator(instanceController, viewController);

            // Builds the grandparent recursively from the parent instance's own parent ids; -1
            // stops the chain when there is no parent instance, since the creator ignores ids of
            // zero or less.
            parent = _parentCreator.Create(
                _coId,
                _parentInstance?.ParentCoId ?? -1,
                _parentInstance?.ParentCiId ?? -1,
                null);
            //The view object hasn't real id in the most of cases because we need real view data to get up to it.
            var data = new Dictionary<string, object>
            {
                { "id", parentViewId ?? -1 },
            };
            // The id is -1 when there is no parent view id, so scripts cannot take it for a real
            // view.
            attributes = JsEngineHelper.JsValueFromObject(data);
        }

        public object attributes { get; }

        /// <summary>
        /// Implements jsApi "parent" property.
        /// </summary>
        public object parent { get; }

        /// <summary>
        /// Implements jsApi "getParent" method.
        /// </summary>
        public object getParent()
        {
            return parent;
        }

        /// <summary>
        /// Implements jsApi "getType" method.
        /// </summary>
        public object getType()
        {
            return _type;
        }

        /// <summary>
        /// Implements jsApi "getExecType" method.
        /// </summary>
        public object getExecType()
        {
            return _execType;
        }

        /// <summary>
        /// Implements jsApi "getMode" method.
        /// </summary>
        public object getMode()
        {
            return _mode;
        }

        /// <summary>
        /// Implements jsApi "getAction" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getAction()
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getClientType" method.
        /// </summary>
        public object getClientType()
        {
            return _clientType;
        }

        /// <summary>
        /// Implements jsApi "getValue" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getValue(string key)
        {
            return JsEngineHelper.JsUndefined;
        }

        private readonly object _type;

        private readonly object _execType;

        private readonly object _mode;

        private readonly object _clientType;

        private readonly int _coId;

        private readonly CustomInstance? _parentInstance;

        private readonly int? _parentViewId;

        private readonly IJSUiParentObjectCreator _parentCreator;
    }
}
