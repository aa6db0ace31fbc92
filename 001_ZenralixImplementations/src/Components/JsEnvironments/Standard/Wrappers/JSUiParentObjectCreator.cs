/*
 * Resolves the parent of a JS UI object into either a JSUiParentObject or JsUndefined. Create
 * first looks up the parent instance by CO and CI ids, and when none is found it falls back to the
 * view id to pick a type. The JSUiParentObject it returns calls Create again for its own parent,
 * using the instance's parent ids and no view id. The chain therefore climbs until an id is not
 * positive or a lookup finds nothing.
 */
using Jint.Native;

using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JSUiParentObjectCreator : IJSUiParentObjectCreator
    {
        public JSUiParentObjectCreator(
            ICustomInstanceController instanceController,
            ICustomViewController viewController)
        {
            _instanceController = instanceController;
            _viewController = viewController;
        }

        public object Create(int coId, int parentCoId, int parentCiId, int? parentViewId)
        {
            var parentInstance = GetParentInstance(parentCoId, parentCiId);
            // With no parent instance and no view id there is nothing to describe, so Create(5,
            // -1, -1, null) yields JsUndefined instead of an object.
            if (parentInstance == null
                && !parentViewId.HasValue)
            {
                return JsEngineHelper.JsUndefined;
            }

            var parentType = GetParentType(parentInstance, coId, parentViewId);
            var parentExecType = JsEngineHelper.JsUndefined;
            var parentMode = GetParentMode(parentInstance);
            var parentClientType = JsEngineHelper.JsUndefined;
            return new JSUiParentObject(
                _instanceController,
                _viewController,
                parentType,
                parentExecType,
                parentMode,
                parentClientType,
                coId,
                parentInstance,
                parentViewId);
        }

        private CustomInstance? GetParentInstance(int parentCoId, int parentCiId)
        {
            // Ids of zero or below mean there is no parent, so the controller is not queried.
            // JSUiParentObject passes -1 when its own instance is missing.
            if (parentCoId <= 0)
            {
                return null;
            }

            return _instanceController.GetInstanceBy(parentCoId, parentCiId);
        }

        private object GetParentType(CustomInstance? parentInstance, int coId, int? parentViewId)
        {
            // A parent found as an instance is always a form; only when there is no instance does
            // the view decide the type.
            if (parentInstance == null)
            {
                return GetJsTypeFromView(coId, parentViewId);
            }

            return "form";
        }

        private object GetJsTypeFromView(int coId, int? parentViewId)
        {
            if (!parentViewId.HasValue)
            {
                return JsEngineHelper.JsUndefined;
            }

            var parentView = GetParentView(coId, parentViewId.Value);
            var viewType = parentView?.ViewType;
            return GetJsType(viewType);
        }

        private CustomView? GetParentView(int coId, int viewId)
        {
            var view = _viewController.GetEntryBy(coId, viewId);
            if (view != null)
            {
                return view;
            }

            // On a miss the views of this CO are synchronized and the lookup is repeated once. If
            // it still fails, null is returned and the type becomes undefined.
            _viewController.SyncForCoBySync(coId);
            view = _viewController.GetEntryBy(coId, viewId);
            return view;
        }

        private object GetJsType(CustomViewType? viewType)
        {
            if (viewType.HasValue)
            {
                switch (viewType.Value)
                {
                    case CustomViewType.Grid:
                        return "view_grid";

                    case CustomViewType.Map:
                    case CustomViewType.Workmap:
                        return "view_map";
                }
            }

            return JsEngineHelper.JsUndefined;
        }

        private object GetParentMode(CustomInstance? parentInstance)
        {
            // Mode is "full" only for a parent found as an instance; a parent known only by its
            // view id gets undefined.
            if (parentInstance == null)
            {
                return JsEngineHelper.JsUndefined;
            }

            return (JsValue)"full";
        }

        private readonly ICustomInstanceController _instanceController;

        private readonly ICustomViewController _viewController;
    }
}
