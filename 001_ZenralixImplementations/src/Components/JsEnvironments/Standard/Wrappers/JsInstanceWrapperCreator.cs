/*
 * Builds the wrappers that expose custom-object instances to a JS environment. Each wrapper gets
 * this creator's shared services and callbacks, the creator itself and the current JS environment.
 * The parameterless Create makes a bare wrapper, and the other overloads fill in object, instance
 * and parent ids and the field data on top of it. OnClientBack, Alert and the environment are read
 * only when Create runs, so they must be set first, and later changes do not reach wrappers
 * already built.
 */
using System;
using System.Linq;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsInstanceWrapperCreator : IJsInstanceWrapperCreator
{
    private readonly ICustomObjectController _objectController;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICacheLogic _fieldCacheLogic;
    private readonly IFieldValueValidator _fieldValueValidator;
    private readonly IL10NProvider _l10NProvider;
    private readonly IRemoteSettingsController _remoteSettingController;
    private readonly IPresaveInstanceResource _presaveResource;
    private readonly JsFieldWrapperCreator _fieldWrapperCreator;
    private readonly ICustomUiRuleController _customUiRuleController;
    private readonly IInstanceViewsLogic _instanceViewsLogic;
    private readonly IPrepareJsHelper _prepareJsHelper;
    
    /// <summary>
    /// Stays null until SetJsEnvironment is called, so wrappers created before that call receive a
    /// null environment.
    /// </summary>
    private IJsEnvironment _js;

    public JsInstanceWrapperCreator(
        ICustomObjectController objectController, 
        ICustomInstanceController instanceController, 
        ICacheLogic fieldCacheLogic,
        IFieldValueValidator fieldValueValidator, 
        IL10NProvider l10NProvider, 
        IRemoteSettingsController remoteSettingController,
        IPresaveInstanceResource presaveResource, 
        JsFieldWrapperCreator fieldWrapperCreator, 
        ICustomUiRuleController customUiRuleController,
        IPrepareJsHelper prepareJsHelper, 
        IInstanceViewsLogic instanceViewsLogic,
        Action<int, int> onInstanceChanged,
        Func<int, Func<object, object, bool>> getChangeValueCallback
        )
    {
        _objectController = objectController;
        _instanceController = instanceController;
        _fieldCacheLogic = fieldCacheLogic;
        _fieldValueValidator = fieldValueValidator;
        _l10NProvider = l10NProvider;
        _remoteSettingController = remoteSettingController;
        _presaveResource = presaveResource;
        _fieldWrapperCreator = fieldWrapperCreator;
        _customUiRuleController = customUiRuleController;
        _instanceViewsLogic = instanceViewsLogic;
        _prepareJsHelper = prepareJsHelper;
        // Both callbacks are fixed for the creator's lifetime and handed unchanged to every
        // wrapper it builds.
        OnInstanceChanged = onInstanceChanged;
        GetChangeValueCallback = getChangeValueCallback;
    }
    
    /// <summary>
    /// Read at each Create call, so reassigning it affects only wrappers created afterwards.
    /// </summary>
    public Action OnClientBack { get; set; }
    private Action<int, int> OnInstanceChanged { get; }
    private Func<int, Func<object, object, bool>> GetChangeValueCallback { get; set; }
    public Action<string, Interfaces.Components.JsEnvironments.Beans.AlertType> Alert { get; set; }

    /// <summary>
    /// The ids are copied as given even when no stored instance matches. For example, Create(5, 0)
    /// with no instance 5/0 still yields objectId 5 and instanceId 0, with an empty fields array.
    /// </summary>
    public IJsInstanceWrapper Create(int coId, int ciId, int parentCoId = 0, int parentCiId = 0)
    {
        IJsInstanceWrapper result = Create();
        result.objectId = coId;
        result.instanceId = ciId;

        result.parentObjectId = parentCoId;
        result.parentInstanceId = parentCiId;
        result.fields = BuildFields(coId, ciId);
        return result;
    }

    /// <summary>
    /// Resolves the object named "user", then that object's instance for userId. It returns null if
    /// either lookup finds nothing, so callers must handle a missing user.
    /// </summary>
    public IJsInstanceWrapper Create(int userId)
    {
        var objectUser = _objectController.GetCustomObjectBy("user");
        if(objectUser == null)
            return null;

        var instance = _instanceController.GetInstanceBy(objectUser.Id, userId);
        if (instance != null)
            return Create(instance);
        
        return null;
    }

    /// <summary>
    /// The instance must not be null, because its ids are read before BuildFields checks it. Parent
    /// ids come from the instance itself rather than from arguments.
    /// </summary>
    public IJsInstanceWrapper Create(CustomInstance instance)
    {
        IJsInstanceWrapper result = Create();
        result.objectId = instance.CoId;
        result.instanceId = instance.CiId;

        result.parentObjectId = instance.ParentCoId;
        result.parentInstanceId = instance.ParentCiId;
        result.fields = BuildFields(instance);
        return result;
    }

    /// <summary>
    /// Passes the current OnClientBack, Alert and _js values along with the services, so the
    /// wrapper keeps whatever they held at this moment.
    /// </summary>
    public IJsInstanceWrapper Create()
    {
        return new JsInstanceWrapper(_objectController
            , _instanceController
            , _fieldCacheLogic
            , _fieldValueValidator
            , _l10NProvider
            , _remoteSettingController
            , _presaveResource
            , _fieldWrapperCreator
            , this
            , _customUiRuleController
            , _instanceViewsLogic
            , OnClientBack
            , OnInstanceChanged
            , GetChangeValueCallback
            , Alert
            , _js
        );
    }

    /// <summary>
    /// Call this before creating wrappers that must run script. Existing wrappers keep the
    /// environment they were built with.
    /// </summary>
    public void SetJsEnvironment(IJsEnvironment js)
    {
        _js = js;
    }

    /// <summary>
    /// Reloads the instance by its ids, then fetches that object's field definitions from the
    /// cache. CalculateJsData combines the two into the wrapper's field data, and an instance that
    /// is not found yields an empty array instead of null.
    /// </summary>
    private IJsFieldData[] BuildFields(int coId, int ciId)
    {
        var instance = _instanceController.GetInstanceBy(coId, ciId);
        return instance != null
            ? _prepareJsHelper.CalculateJsData(instance, _fieldCacheLogic.GetFieldsBy(instance.CoId)).ToArray()
            : [];
    }

    /// <summary>
    /// Same calculation as the id-based overload, but uses the given instance directly instead of
    /// reloading it.
    /// </summary>
    private IJsFieldData[] BuildFields(CustomInstance instance)
    {
        return instance != null
            ? _prepareJsHelper.CalculateJsData(instance, _fieldCacheLogic.GetFieldsBy(instance.CoId)).ToArray()
            : [];
    }
}
