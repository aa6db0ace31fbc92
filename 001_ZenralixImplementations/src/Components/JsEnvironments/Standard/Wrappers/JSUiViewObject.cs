using System;
using System.Collections.Generic;

using Jint.Native;

using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// Implementation <see cref="IJsUiObject"/> contract.
    /// The class implementation the functionality for UI (view object) attribute on the JS environment side.
    /// </summary>
    public partial class JSUiViewObject : IJsUiObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instanceController">The <see cref="ICustomInstanceController"/> contract instance for getting up to the instance entity.</param>
        /// <param name="viewController">The <see cref="ICustomViewController"/> contract instance for getting up to the view entity.</param>
        /// <param name="coId">Current CO instance identifier.</param>
        /// <param name="parentCoId">Parent CO instance identifier</param>
        /// <param name="parentCiId">Parent CI instance identifier</param>
        /// <param name="viewId">View instance identifier.</param>
        /// <param name="actionViewMode">The corresponded to the view <see cref="CustomActionViewMode"/> enum value.</param>
        public JSUiViewObject(
            ICustomInstanceController instanceController,
            ICustomViewController viewController,
            JsFieldWrapperCreator fieldWrapperCreator,
            int coId,
            int parentCoId,
            int parentCiId,
            int viewId,
            CustomActionViewMode actionViewMode)
        {
            // The view controller is kept because GetView runs after construction of the parent.
            _viewController = viewController;
            _fieldWrapperCreator = fieldWrapperCreator;
            _coId = coId;
            _parentCoId = parentCoId;
            _parentCiId = parentCiId;
            _viewId = viewId;
            _actionViewMode = actionViewMode;

            var creator = new JSUiParentObjectCreator(instanceController, _viewController);
            // A view id of zero or less is passed as no view, so the parent comes from the parent
            // instance alone.
            parent = creator.Create(_coId, _parentCoId, _parentCiId, _viewId <= 0 ? null : _viewId);
            // The view must be loaded before InitAttributes, which reads it.
            _view = GetView();
            InitAttributes();
        }

        /// <summary>
        /// Implements jsApi "attributes" proeprty.
        /// </summary>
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
        /// Implements jsApi "getType" method.
        /// E.g. "view_grid", "view_map", etc. The corresponding to the <see cref="CustomViewType"/> enum value. 
        /// </summary>
        public object getType()
        {
            // A missing view falls to the default branch and gives undefined.
            switch (_view?.ViewType)
            {
                case CustomViewType.Grid:
                    return "view_grid";

                case CustomViewType.Map:
                case CustomViewType.Workmap:
                    return "view_map";

                case CustomViewType.Undefined:
                case CustomViewType.Different:
                default:
                    return JsEngineHelper.JsUndefined;
            }
        }

        /// <summary>
        /// Implements jsApi "getExecType" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getExecType()
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getMode" method.
        /// </summary>
        public object getMode()
        {
            // An enum name is never empty, so this always returns the mode name; a value without a
            // name gives its number as text.
            return (!string.IsNullOrEmpty(_actionViewMode.ToString()))
                ? (JsValue)_actionViewMode.ToString()
                : JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getClientType" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getClientType()
        {
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Implements jsApi "getAction" method. Default value: <see cref="JsEngineHelper.JsUndefined"/>
        /// </summary>
        public object getAction()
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
            // Returns null rather than undefined when no related field was set.
            return _relatedField == null ?
                null :
                _fieldWrapperCreator.Create(_relatedField) as IJsPlasticineFieldWrapper;
        }

        private CustomView? GetView()
        {
            var view = _viewController.GetEntryBy(_coId, _viewId);
            if (view != null)
            {
                return view;
            }

            // A miss triggers a blocking sync for this object, then one more lookup; the view may
            // still be null.
            _viewController.SyncForCoBySync(_coId);
            view = _viewController.GetEntryBy(_coId, _viewId);
            return view;
        }

        private void InitAttributes()
        {
            // Without a view the attributes are an empty object, so every attribute reads as
            // undefined in scripts.
            var data = _view != null ?
                new Dictionary<string, object>
                {
                    { "id", _view.Id },
                    { "name", _view.Name },
                    { "type", _view.ViewType.GetDescription().ToLower() },
                    { "alias", _view.Alias },
                    { "order", _view.Order }
                }
                : new Dictionary<string, object>();

            attributes = JsEngineHelper.JsValueFromObject(data);
        }

        private readonly JsFieldWrapperCreator _fieldWrapperCreator;

        private readonly ICustomViewController _viewController;

        private readonly int _coId;

        private readonly int _parentCoId;

        private readonly int _parentCiId;

        private readonly int _viewId;

        private readonly CustomActionViewMode _actionViewMode;

        private readonly CustomView? _view;

        private IJsFieldData? _relatedField;
    }
}
