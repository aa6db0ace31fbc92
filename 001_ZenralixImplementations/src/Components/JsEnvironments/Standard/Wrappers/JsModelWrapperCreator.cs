/*
 * Holds one set of services and an instance-change callback and hands them all to every
 * JsModelWrapper it builds, so each call to Create yields a fresh wrapper that shares the same
 * collaborators. The callback is read when Create runs, so replacing it affects only wrappers
 * created afterwards.
 */
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsModelWrapperCreator
{
    private readonly IJsInstanceWrapperCreator _instanceWrapperCreator;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICacheLogic _fieldCacheLogic;
    private readonly IL10NProvider _l10NProvider;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly IJsEnvironmentBuilder _jsBuilder;
    /// <summary>
    /// Settable after construction. Create reads its current value, so wrappers built earlier keep
    /// the delegate they were given.
    /// </summary>
    public Action<int, int> OnInstanceChanged { get; set; }

    public JsModelWrapperCreator(IJsInstanceWrapperCreator instanceWrapperCreator,
        ICustomInstanceController instanceController,
        ICacheLogic fieldCacheLogic,
        IL10NProvider l10NProvider,
        IRemoteSettingsController remoteSettingsController,
        IServerTimeProviderReadOnly serverTimeProvider,
        Action<int, int> onInstanceChanged,
        IJsEnvironmentBuilder jsBuilder) {
        _instanceWrapperCreator = instanceWrapperCreator;
        _instanceController = instanceController;
        _fieldCacheLogic = fieldCacheLogic;
        _l10NProvider = l10NProvider;
        _remoteSettingsController = remoteSettingsController;
        _serverTimeProvider = serverTimeProvider;
        OnInstanceChanged = onInstanceChanged;
        _jsBuilder = jsBuilder;
    }

    /// <summary>
    /// Builds a new wrapper on each call with nothing cached, forwarding the stored collaborators
    /// and the current callback.
    /// </summary>
    public JsModelWrapper Create() {
        return new JsModelWrapper(_instanceWrapperCreator,
            _instanceController,
            _fieldCacheLogic,
            _l10NProvider,
            _remoteSettingsController,
            _serverTimeProvider,
            OnInstanceChanged,
            _jsBuilder);
    }

    /// <summary>
    /// Accepts an environment but stores nothing. Wrappers from Create get their builder from the
    /// constructor instead.
    /// </summary>
    public void SetJsEnvironment(IJsEnvironment js) {
    }
}
