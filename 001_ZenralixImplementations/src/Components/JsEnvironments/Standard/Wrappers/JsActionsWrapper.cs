/*
 * Gives scripts a way to request navigation: each `redirectTo` call resolves its target through
 * the object, view and instance controllers, and stores the outcome as a `CustomActionResult`.
 * String targets are matched against three patterns in a fixed order: core event or report, then
 * view, then form. View and instance wrappers are resolved directly. A message can be attached
 * after the redirect, and the host reads the final result with `getCustomActionResult`. The result
 * lives in one field: each successful redirect replaces it, and it stays null until a redirect or
 * message sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsActionsWrapper
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsActionsWrapper>();

    /// <summary>
    /// Null until a redirect succeeds or a message is added.
    /// </summary>
    private CustomActionResult _actionResult;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomObjectController _objectController;
    private readonly ICustomViewController _viewController;

    public JsActionsWrapper(ICustomInstanceController instanceController, 
        ICustomObjectController objectController, ICustomViewController viewController)
    {
        _instanceController = instanceController;
        _objectController = objectController;
        _viewController = viewController;
    }

    public void redirectTo(object target)
    {
        redirectTo(target, null);
    }

    /// <summary>
    /// The method names are lower-case because scripts call them. A target of any other type is
    /// only logged.
    /// </summary>
    public void redirectTo(object target, object args)
    {
        switch (target)
        {
            case string strTarget:
                RedirectToStringTarget(strTarget, args);
                break;
            case IJsViewWrapper wrapper:
                RedirectToView(wrapper, Convert.ToString(args));
                break;
            case IJsInstanceWrapper instance:
                RedirectToInstance(instance, args);
                break;
            default:
                Logger.Error("Unknown target");
                break;
        }
    }

    public void redirectToMsg(object target, string message)
    {
        redirectToMsg(target, message, 0);
    }

    /// <summary>
    /// The redirect runs first, so the message is attached to its result. If no redirect result
    /// exists, a new result with only a message is created. `type` 1 means warning, 2 means error,
    /// and anything else means info.
    /// </summary>
    public void redirectToMsg(object target, string message, int type)
    {
        redirectTo(target);
        AddMessageToResult(message, type);
    }

    public CustomActionResult getCustomActionResult()
    {
        return _actionResult;
    }

    #region private methods
    
    #region redirect
    
    /// <summary>
    /// Each matcher returns true once its pattern matches, even when the lookup fails, so later
    /// patterns are not tried. For example, `"events/form/default/12"` stops at the core-event
    /// check and is only logged.
    /// </summary>
    private void RedirectToStringTarget(string target, object args)
    {
        if (TryRedirectToCoreEvent(target))
        {
            return;
        }
        if (TryRedirectToView(target, args))
        {
            return;
        }
        TryRedirectToForm(target, args);
    }
    
    private bool TryRedirectToCoreEvent(string target)
    {
        // Group 1 holds the table name and group 3 the record number. The pattern is not anchored,
        // so it can match anywhere inside the target.
        var result = Regex.Match(target, @"(events|reports)(/form/default/)(\d+)");
        if (result.Success)
        {
            Logger.Debug($"RedirectTo({target}) core table '{result.Groups[1].Value}', "
                + $"core table record '{result.Groups[3].Value.ToNumeric()}'");
            return true;
        }
        return false;
    }
    
    private bool TryRedirectToView(string target, object args)
    {
        // For example, `"orders/view/open"` gives the object alias `"orders"` and the view alias
        // `"open"`. Any target containing `"/view/"` is handled here, before the form pattern is
        // tried.
        var result = Regex.Match(target, "(.+)(/view/)(.+)");
        if (!result.Success)
        {
            return false;
        }

        var objectModel = _objectController.GetCustomObjectBy(result.Groups[1].Value);
        if (objectModel is null)
        {
            Logger.Error($"RedirectTo({target}) error: model is null");
            return true;
        }

        // The view is picked by alias among the object's entries. A null entry list is treated the
        // same as a missing view.
        var viewModel = _viewController.GetEntriesBy(objectModel.Id)
            ?.FirstOrDefault(x => Equals(x.Alias, result.Groups[3].Value));
        if (viewModel is null)
        {
            Logger.Error($"RedirectTo({target}) error: view is null");
            return true;
        }
        _actionResult = new CustomActionResult
        {
            Target = "view",
            CoId = objectModel.Id,
            ViewId = viewModel.Id
        };
        return true;
    }
    
    private bool TryRedirectToForm(string target, object args)
    {
        // For example, `"orders/form/default/42"` gives `"orders"` in group 1 and `"42"` in group
        // 5. Group 5 becomes the instance id, and group 3 is not used.
        var result = Regex.Match(target, "(.+)(/form/)(.+)(/)(.+)");
        if (!result.Success)
        {
            return false;
        }

        var objectModel = _objectController.GetCustomObjectBy(result.Groups[1].Value);
        if (objectModel is null)
        {
            Logger.Error($"RedirectTo({target}) error: model is null");
            return true;
        }

        var instanceId = result.Groups[5].Value.ToNumeric();

        var instanceModel = _instanceController.GetInstanceBy(objectModel.Id, instanceId);
        if (instanceModel is null)
        {
            Logger.Error($"RedirectTo({target}) error: instance is null");
            return true;
        }

        Logger.Debug($"RedirectTo({target}) model '{result.Groups[1].Value}', id '{result.Groups[5].Value}'");

        string field = null;
        // `args` can carry a `"field"` entry through any `IDictionary<string, object>`, such as an
        // `ExpandoObject`. A value that is not a string leaves `field` null.
        if (args is IDictionary<string, object> dictionary && dictionary.ContainsKey("field"))
        {
            field = dictionary["field"] as string;
        }

        _actionResult = new CustomActionResult
        {
            Target = "form",
            CoId = objectModel.Id,
            Instance = instanceModel,
            Field = field
        };
        return true;
    }
    
    private void RedirectToView(IJsViewWrapper wrapper, string args)
    {
        var model = _objectController.GetCustomObjectBy(wrapper.modelAlias);
        if (model is null)
        {
            Logger.Error($"RedirectTo({wrapper.modelAlias}, {wrapper.alias}) error: model is null");
            return;
        }

        var viewModel = _viewController.GetEntriesBy(model.Id)?.FirstOrDefault(x => Equals(x.Alias, wrapper.alias));
        if (viewModel is null)
        {
            Logger.Error($"RedirectTo({wrapper.modelAlias}, {wrapper.alias}) error: view is null");
            return;
        }

        Logger.Debug($"RedirectTo({wrapper.modelAlias}, {wrapper.alias})");
        _actionResult = new CustomActionResult
        {
            Target = "view",
            CoId = model.Id,
            ViewId = viewModel.Id
        };
    }

    /// <summary>
    /// The instance is looked up through the wrapper's value holder. `CoId` is taken from the
    /// wrapper itself, not from the lookup.
    /// </summary>
    private void RedirectToInstance(IJsInstanceWrapper wrapper, object args)
    {
        var holder = wrapper.ToCustomInstanceValueHolder();
        var instance = _instanceController.GetInstanceBy(holder);

        string field = null;
        if (args is IDictionary<string, object> dictionary && dictionary.ContainsKey("field"))
        {
            field = dictionary["field"] as string;
        }

        _actionResult = new CustomActionResult
        {
            Target = "form",
            CoId = wrapper.objectId,
            Instance = instance,
            Field = field
        };
    }
    
    #endregion
    
    private void AddMessageToResult(string message, int type)
    {
        // An empty or null message leaves the result unchanged.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        _actionResult ??= new CustomActionResult();
        _actionResult.Message = new CustomActionMessage
        {
            Value = message
        };
        switch (type)
        {
            case 1:
                _actionResult.Message.Type = "warning";
                break;
            case 2:
                _actionResult.Message.Type = "error";
                break;
            default:
                _actionResult.Message.Type = "info";
                break;
        }
    }

    #endregion
}
