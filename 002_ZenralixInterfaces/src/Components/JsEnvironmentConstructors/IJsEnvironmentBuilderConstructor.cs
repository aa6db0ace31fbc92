using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.Services.Crypto;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Users.Controllers;

namespace Zenralix.Interfaces.Components.JsEnvironmentConstructors;

/// <summary>
/// Second-stage setup of the script environment builder. The builder is created empty and gets its
/// dependencies here, after the container can resolve them (see
/// Utils.DependencyInjectionExtensions.ConstructJsEnvironmentBuilder).
/// </summary>
public interface IJsEnvironmentBuilderConstructor
{
	/// <summary>
	/// Every dependency arrives in this one call, and the builder has none until it is made. Adding
	/// or removing a parameter changes every implementation and the call in
	/// ConstructJsEnvironmentBuilder together. Each parameter has its own interface type, so
	/// passing two arguments in the wrong order fails to compile rather than wiring the wrong
	/// service. The time provider comes as the read-only interface, and the cache logic is passed
	/// under the name fieldCacheLogic.
	/// </summary>
	void Setup(IUserProfileController userProfileController,
		IUserController userController,
		ISettings settings,
		ITranslationSettings translationSettings,
		IRemoteSettingsController remoteSettingController,
		ICustomPrivilegeController privilegeController,
		ICustomInstanceController instanceController,
		ICustomInstanceConditionFactory instanceConditionFactory,
		ICustomFieldController fieldController,
		ICacheLogic fieldCacheLogic,
		IFieldValueValidator fieldValueValidator,
		ICustomObjectController objectController,
		ICustomViewController viewController,
		ICustomFilterController filterController,
		ICustomUiRuleController uiRuleController,
		ISlSiteController siteController,
		IPresaveInstanceResource presaveInstanceResource,
		IInternetConnectionChecker internetConnectionChecker,
		IServerTimeProviderReadOnly serverTimeProvider,
		ILocationProvider locationProvider,
		IL10NProvider l10NProvider,
		IGlobalScriptsResource globalScriptsResource,
		IJsPermissionsLogicBuilder permissionsLogicBuilder,
		IInstanceViewsLogic instanceViewsLogic,
		IAccessScriptChecker accessScriptChecker,
		IPrepareJsHelper prepareJsHelper,
		ICryptoService cryptoService);
}
