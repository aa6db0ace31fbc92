using System.Collections.Generic;

using Jint.Native;

using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// Implementation <see cref="IJsUiObject"/> contract.
    /// The class implementation the functionality for UI (form) attribute on the JS environment side.
    /// </summary>
    public partial class JSUiFormObject : IJsUiObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instanceController">The <see cref="ICustomInstanceController"/> contract instance for getting up to the instance entity.</param>
        /// <param name="viewController">The <see cref="ICustomViewController"/> contract instance for getting up to the view entity.</param>
        /// <param name="coId">Current CO instance identifier.</param>
        /// <param name="parentCoId">Parent CO instance identifier</param>
        /// <param name="parentCiId">Parent CI instance identifier</param>
        /// <param name="viewId">View instance identifier. The grid UI key.</param>
        /// <param name="formId">Form instance identifier. The form UI key.</param>
        public JSUiFormObject(
            ICustomInstanceController instanceController,
            ICustomViewController viewController,
            JsFieldWrapperCreator fieldWrapperCreator,
            int coId,
            int parentCoId,
            int parentCiId,
            int viewId,
            int formId)
        {
            // Fields are assigned before the parent is created, because Create reads them.
            _fieldWrapperCreator = fieldWrapperCreator;
            _coId = coId;
            _parentCoId = parentCoId;
            _parentCiId = parentCiId;
            _viewId = viewId;

            var creator = new JSUiParentObjectCreator(instanceController, viewController);
            // A view id of zero or less means no parent view, so the parent is resolved from the
            // parent instance alone.
            parent = creator.Create(_coId, _parentCoId, _parentCiId, _viewId <= 0 ? null : _viewId);
            // Attributes expose only the form id; it is not checked against any stored form.
            InitAttributes(formId);
        }

        public object attributes { get; private set; }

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
        /// Implements jsApi "getType" method. Default value: "form"
        /// </summary>
        public object getType()
        {
            // Fixed values here describe a form opened in full mode; execution type, action and
            // client type stay undefined.
            return "form";
        }

        /// <summary>
        /// Implements jsApi "getExecType" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getExecType()
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getMode" method. Default value: "full"
        /// </summary>
        public object getMode()
        {
            return "full";
        }

        /// <summary>
        /// Implements jsApi "getAction" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getAction()
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getClientType" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getClientType()
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getValue" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getValue(string key)
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Sets <see cref="IJsFieldData"/> contract instance which is exposed via jsApi "getRelatedField" method.
        /// </summary>
        /// <param name="relatedField">JS Engine field as the related field.</param>
        public void SetRelatedField(IJsFieldData relatedField)
        {
            _relatedField = relatedField;
        }

        /// <summary>
        /// Implements jsApi "getRelatedField" method.
        /// </summary>
        /// <remarks>
        /// Returns <see cref="IJsPlasticineFieldWrapper"/> contract instance or null.
        /// </remarks>
        public object? getRelatedField()
        {
            // Returns null rather than undefined when no related field was set; the cast also
            // yields null when the created wrapper is not a plasticine wrapper.
            return _relatedField == null ?
                null :
                _fieldWrapperCreator.Create(_relatedField) as IJsPlasticineFieldWrapper;
        }

        private void InitAttributes(int formId)
        {
            var data = new Dictionary<string, object>
            {
                { "id", formId },
            };
            // Converted to a JS value once at construction, so later changes to the form id are
            // not reflected.
            attributes = JsEngineHelper.JsValueFromObject(data);
        }

        private readonly JsFieldWrapperCreator _fieldWrapperCreator;

        private readonly int _coId;

        private readonly int _parentCoId;

        private readonly int _parentCiId;

        private readonly int _viewId;

        private IJsFieldData? _relatedField;
    }
}
