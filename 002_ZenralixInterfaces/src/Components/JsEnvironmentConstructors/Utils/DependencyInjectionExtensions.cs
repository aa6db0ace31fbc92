/*
 * Wires up the JS environment builder: it fetches the builder from the container and, only if that
 * instance also implements IJsEnvironmentBuilderConstructor, passes it its collaborators in one
 * Setup call. Each collaborator comes from its own Get call. Because Setup is called with a
 * null-conditional, none of the argument Get calls run when the cast yields null, and the method
 * then does nothing. The services passed here must already be available from the container when
 * this runs.
 */
using Zenralix.Interfaces.DependencyInjection;

namespace Zenralix.Interfaces.Components.JsEnvironmentConstructors.Utils;

/// <summary>
/// Setup takes its services by position, so the order of these arguments must match its parameter
/// order, and a new dependency needs a matching Get in the same place.
/// </summary>
public static class DependencyInjectionExtensions
{
	/**
	 * <summary>
	 * Initializes the <see cref="JsEnvironments.IJsEnvironmentBuilder"/> instance from DI (Dependency Injection) if available.
	 * </summary>
	 * <param name="di">The DI (Dependency Injection) instance that is used.</param>
	 * <seealso cref="JsEnvironments.IJsEnvironmentBuilder"/>
	 */
	public static void ConstructJsEnvironmentBuilder(this IDependencyInjection di)
	{
		(di.Get<JsEnvironments.IJsEnvironmentBuilder>() as IJsEnvironmentBuilderConstructor)?.Setup(
			di.Get<UserProfiles.Controllers.IUserProfileController>(),
            di.Get<Users.Controllers.IUserController>(),
            di.Get<CommonComponents.ISettings>(),
            di.Get<CommonComponents.ITranslationSettings>(),
            di.Get<ApplicationSettings.Controllers.IRemoteSettingsController>(),
            di.Get<Custom.Privileges.Controllers.ICustomPrivilegeController>(),
            di.Get<Custom.Instances.Controllers.ICustomInstanceController>(),
            di.Get<Custom.Instances.Factories.ICustomInstanceConditionFactory>(),
            di.Get<Custom.Fields.Controllers.ICustomFieldController>(),
            di.Get<BusinessLogics.Cache.ICacheLogic>(),
            di.Get<Custom.Fields.Helpers.IFieldValueValidator>(),
            di.Get<Custom.Objects.Controllers.ICustomObjectController>(),
            di.Get<Custom.Views.Controllers.ICustomViewController>(),
            di.Get<Custom.Filters.Controllers.ICustomFilterController>(),
            di.Get<Custom.UIRules.Controllers.ICustomUiRuleController>(),
            di.Get<SlSites.Controllers.ISlSiteController>(),
            di.Get<Custom.Presavers.Resources.IPresaveInstanceResource>(),
            di.Get<CommonComponents.InternetConnectionChecker.IInternetConnectionChecker>(),
            di.Get<TimeProviders.IServerTimeProviderReadOnly>(),
            di.Get<CommonComponents.LocationsProvider.ILocationProvider>(),
            di.Get<CommonComponents.IL10NProviders.IL10NProvider>(),
            di.Get<Custom.GlobalScripts.Resources.IGlobalScriptsResource>(),
            di.Get<JsEnvironments.Logics.IJsPermissionsLogicBuilder>(),
            di.Get<BusinessLogics.InstanceViews.IInstanceViewsLogic>(),
            di.Get<JsEnvironments.Helpers.IAccessScriptChecker>(),
            di.Get<JsEnvironments.Helpers.IPrepareJsHelper>(),
            di.Get<Services.Crypto.ICryptoService>()
		);
	}
}
