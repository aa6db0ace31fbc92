/*
 * Builds script environments on the Jint engine, in which user JavaScript runs against host
 * services. Setup stores the injected services. Each Build call creates fresh field, instance and
 * model wrapper creators and registers host callbacks under names ending in "_c", plus data
 * objects such as user and instanceData. It then runs a bootstrap script, parsed once, that wraps
 * those callbacks into JavaScript globals like ctx, utils, dt, form and p, runs the active global
 * scripts not marked load-on-demand, and links the creators and permission logic back to the new
 * environment. Setup must come before GetEmptyConfiguration, Warmup and Build, because the
 * registered callbacks read the stored service fields whenever they run.
 */
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Common.Beans.EventsArgs;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Wrappers;
using Zenralix.Interfaces.Components.JsEnvironmentConstructors;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Crypto;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Users.Controllers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using JsCoordinatesWrapper = Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers.JsCoordinatesWrapper;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Users.Models.Beans;
using User = Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers.JsUser;
using Workgroup = Zenralix.Interfaces.Components.Users.Models.Beans.Workgroup;
using System.Linq;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard
{
    /// <summary>
    /// One builder serves many environments. It holds only the injected services and the
    /// OnInstanceChanged event; everything tied to a single environment is created inside Build and
    /// reached through closures over the config and the local wrappers.
    /// </summary>
    public class JsEnvironmentBuilderStandard : IJsEnvironmentBuilder, IJsEnvironmentBuilderConstructor
    {
        /// <summary>
        /// Build hands RaiseOnInstanceChanged to the instance and model wrapper creators of every
        /// environment it makes, so one subscription here hears changes from all of them. The args
        /// carry the object id and instance id as a pair.
        /// </summary>
        public event EventHandler<IdsPairArgs> OnInstanceChanged;

        /// <summary>
        /// Shared by static and instance helpers alike, including the nested Console class, which
        /// has no builder instance of its own.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsEnvironmentBuilderStandard>();

        /// <summary>
        /// ExecuteBootstrap runs this JavaScript once in each new environment. Its functions
        /// forward to the host callbacks that Build registers under "_c" names, so a callback
        /// renamed on one side only breaks the pair. While it is evaluated, the script reads the
        /// globals contentData, user, instanceData, fieldData, actionsData, plasticineData and
        /// BufferData, so Build must set them first; an unset one makes the script throw a
        /// ReferenceError. ctx.action and ctx.form_mode copy the strings at that moment, so
        /// assigning actionData or formMode later leaves ctx unchanged.
        /// </summary>
        private static readonly string _bootstrapSource = @"
                prompt = function(str, obj) {
                    return prompt_c(str, obj);
                }

                alert = function(args) {
                    var alertMessage;
                    if (typeof arguments[0] === 'object' && arguments[0] !== null) {
                        if (arguments[0] instanceof Date) {
                            alertMessage = arguments[0].toString();
                        } else {
                            alertMessage = JSON.stringify(arguments[0]);
                        }
                    } else {
                        alertMessage = String(arguments[0]);
                    }

                    alert_c(alertMessage);
                }

                confirm = function(str) {
                    return confirm_c(str);
                }

                getAccurateCoordinates = function() {
                    return getAccurateCoordinates_c();
                }

                getMapViewCoordinates = function() {
                    return getMapViewCoordinates_c();
                }

                getMapMode = function() {
                    return getMapMode_c();
                }

                setMapMode = function(mode) {
                    setMapMode_c(mode);
                }

                createOnView = function(json, str) {
                    createOnView_c(json, str);
                }

                openRecord = function(ci) {
                    if(ctx.form_mode == 'actions_only') {
                        openRecord_c(ci.this());
                    }
                }

                window = { }
                window.alert = alert
                window.prompt = prompt
                window.confirm = confirm

                dt = {
                    create: function(date) {
                        let milliseconds = getDate_c(date);
                        if (milliseconds > 0) {
                                return new Date(milliseconds);
                        }
                        return 'Invalid Date';
                    },
                    now: function() {
                        return new Date(getNowDate_c());
                    },
                    getDayStart: function(shift) {
                        return getDayStart_c(shift);
                    },
                    getDayEnd: function(shift) {
                        return getDayEnd_c(shift);
                    },
                    getWeekStart: function(shift) {
                        return getWeekStart_c(shift);
                    },
                    getWeekEnd: function(shift) {
                        return getWeekEnd_c(shift);
                    },
                    getMonthStart: function(shift) {
                        return getMonthStart_c(shift);
                    },
                    getMonthEnd: function(shift) {
                        return getMonthEnd_c(shift);
                    },
                    getQuarterStart: function(shift) {
                        return getQuarterStart_c(shift);
                    },
                    getQuarterEnd: function(shift) {
                        return getQuarterEnd_c(shift);
                    },
                    getYearStart: function(shift) {
                        return getYearStart_c(shift);
                    },
                    getYearEnd: function(shift) {
                        return getYearEnd_c(shift);
                    },
                    getHourStart: function(shift) {
                        return getHourStart_c(shift);
                    },
                    getHourEnd: function(shift) {
                        return getHourEnd_c(shift);
                    },
                    getMinuteStart: function(shift) {
                        return getMinuteStart_c(shift);
                    },
                    getMinuteEnd: function(shift) {
                        return getMinuteEnd_c(shift);
                    }
                }

                utils = {

                    isNumeric: function(n) {
                        return !isNaN(parseFloat(n)) && isFinite(n);
                    },

                    gzip: function(str) {
                        return gzip_c(str);
                    },

                    ungzip: function(str) {
                        return ungzip_c(str);
                    },

                    getAccurateCoordinates: function() {
                        return getAccurateCoordinates_c();
                    },

                    getActualCoordinates: function() {
                        return getActualCoordinates_c();
                    },

                    askActualCoordinates: function() {
                        var count = arguments.length;
                        var latitude = 0;
                        var longitude = 0;
                        var message = '';

                        if (count == 1 && typeof arguments[0] === 'string')
                        {
                            message = arguments[0];
                        }
                        else if (count == 2) 
                        {
                            latitude = arguments[0];
                            longitude = arguments[1];
                        }
                        else if (count == 3)
                        {
                            latitude = arguments[0];
                            longitude = arguments[1];
                            message = arguments[2];
                        }

                        var coordinates = askActualCoordinates_c(latitude, longitude, message);
                        if (coordinates == null) {
                            return undefined;
                        }

                        return coordinates;
                    },

                    getResultValues: function(records, alias) {
                        if (records.length < 1) {
                            return [];
                        }

                        var result = new Array();
                        for(var i = 0; i < records.length; i++) {
                            result[i] = records[i].getValueByField(alias);
                        }

                        return result;
                    },

                    isEmpty: function(args) {
                        try {
                            var args = arguments[0];
                            if (args !== null && typeof args === 'object') {
                                var objType = Object.prototype.toString.call(args).slice(8, -1);
                                if (objType === 'Object')
                                    return Object.keys(args).length === 0 || utils.isEmpty(String(args));
                                return args === undefined || utils.isEmpty(String(args));
                            }
                            if (typeof args === 'string')
                                return !args || !args.trim();
                            if (args === 0 || args === false)
                                return false;
                            return (!args || /^\\\\s*$/.test(args));
                        } catch (err) {
                            console.log(err);
                            return false;
                        }
                        return true;
                    },

                    addLogRecord: function(message, logLevel) {
                        addLogRecord_c(message, logLevel);    
                    },
                    
                    getHostUrl: function() {
                        return getHostUrl_c();
                    },
                
                    getHostName: function() {
                        return getHostName_c();
                    },

                    getSiteIdsByUser: function(userId) {
                        return getSiteIdsByUser_c(userId);
                    },
                    
                    getWorkGroupIdsByUser: function(userId) {
                        return getWorkGroupIdsByUser_c(userId);
                    },
                    
                    getUserById: function(userId) {
                        return getUserById_c(userId);
                    },

                    getLastUserPosition: function(userId) {
                        return getLastUserPosition_c(userId);
                    },

                    getSysLocale: function() {
                        return getSysLocale_c();
                    },

                    getUserLocalTime: function() {
                        let milliseconds = getUserLocalTime_c();
                        if (milliseconds > 0) {
                            return new Date(milliseconds);
                        }
                        return 'Invalid Date';
                    },

                    require_script: function(script_name) {
                        require_script_c(script_name);
                    },

                    isPlainObject: function(args) {
                        return typeof args === 'object' && !Array.isArray(args) && args !== null;
                    },

                    getClientType: function() {
                        return 'client';
                    },

                    isOnlineMode: function() {
                        return isOnlineMode_c();
                    },

                    JSONParseSafe: function(args) {
                        json = arguments[0];
                        if (json === null || json === undefined) return {};
                        if (typeof json === 'string') {
                            if (json === 'undefined' || json === '[object Object]')
                                return {};
                        }
                        if (utils.isPlainObject(json) || Array.isArray(json))
                            return json;
                        try {
                             return JSON.parse(json) || {};
                        } catch(error) {
                            return {};
                        }
                    }
                }

                JSON.stringify = function(args) {
                    if (args === undefined)
                        return 'undefined';
                    if (args === null)
                        return 'null';
                    return stringify_c(args);
                }

                Object.defineProperty(Object.prototype, 'Run', {                    
                    value: function Run() {
                        return this.valueOf();
                    },
                    enumerable: false // Make it non-enumerable
                });

                actionData = 'edit';
                formMode = 'form';

				var viewData = {
				    alias: """",
				    modelAlias: """"
				}

                restservice = {
                    host: """",
                    get: function(relativeUrl, requestContent, successFunc, failFunc) {
                        restservice_c.host = this.host;
                        result = restservice_c.get(relativeUrl, requestContent);
                        if (result.isSuccess) {
                            if (successFunc != null) {
                                successFunc();
                            }
                        } else {
                            if (failFunc != null) {
                                failFunc();
                            }
                        }
                        return result.response;
                    },

                    post: function(relativeUrl, requestContent, successFunc, failFunc) {
                        restservice_c.host = this.host;
                        result = restservice_c.post(relativeUrl, requestContent);
                        if (result.isSuccess) {
                            if (successFunc != null) {
                                successFunc();
                            }
                        } else {
                            if (failFunc != null) {
                                failFunc();
                            }
                        }
                    },

                    put: function(relativeUrl, requestContent, successFunc, failFunc) {
                        restservice_c.host = this.host;
                        result = restservice_c.put(relativeUrl, requestContent);
                        if (result.isSuccess) {
                            if (successFunc != null) {
                                successFunc();
                            }
                        } else {
                            if (failFunc != null) {
                                failFunc();
                            }
                        }
                    },

                    delete: function(relativeUrl, requestContent, successFunc, failFunc) {
                        restservice_c.host = this.host;
                        result = restservice_c.delete(relativeUrl, requestContent);
                        if (result.isSuccess) {
                            if (successFunc != null) {
                                successFunc();
                            }
                        } else {
                            if (failFunc != null) {
                                failFunc();
                            }
                        }
                    }
                }

                ctx = {
                    getClientType: function() {
                        return 'client';
                    },

                    clientBack: function() {
                        onClientBack_c();
                    },

                    getMapViewCoordinates: function() {
                        return getMapViewCoordinates_c();
                    },

                    getMapMode: function() {
                        return getMapMode_c();
                    },

                    isOnlineMode: function() {
                        return isOnlineMode_c();
                    },

                    setMapMode: function(mode) {
                        setMapMode_c(mode);
                    },

                    createOnView: function(json, str) {
                        createOnView_c(json, str);
                    },

                    openRecord: function(ci) {
                        if(ctx.form_mode == 'actions_only') {
                            openRecord_c(ci.this());
                        }
                    },

                    content: contentData,

                    action: actionData,

                    form_mode: formMode,

                    currentUser: user,

                    getCurrentUser: function() {
                        return user;
                    },

                    instance: instanceData,

                    view : viewData,

                    getViewAlias: function() {
                        if (viewData == null || viewData.alias == null) {
                            return null;
                        }

                        return viewData.alias;
                    },

                    cancelAction: function(message) {                        
                        cancelAction_c(message);
                    },

                    getUIType: function() {                        
                        return getUIType_c();
                    }
                }

				field = fieldData

				formData = null

				form = {
				    getFieldByAlias: function(alias) {
				        if (ctx.instance == null)
                            return null;
				        return ctx.instance.getFieldByAlias(alias);
				    },
                    getSectionByAlias: function(alias) {
                        return getSectionByAlias_c(alias, formData);
                    },
                    getColumnByAlias: function(alias) {
                        return getColumnByAlias_c(alias, formData);
                    },
                    isAttachmentChanged: function() {
                        return isAttachmentChanged_c(formData);
                    }
				}

                custom = {
                    getId: function(alias) {
                        return getModelId_c(alias);
                    },
                    getAlias: function(coId) {
                        return getAlias_c(coId);
                    },
                    getModelByID: function(coId) {
                        return getModelById_c(coId);
                    },
                    getModelByAlias: function(alias) {
                        return getModelByAlias_c(alias);
                    }
                }

                system = {
                    getModelByTable: function(alias) {
                        return getModelByTable_c(alias)
                    }
                }

                actions = actionsData

                p = plasticineData

                Buffer = BufferData

			";

        /// <summary>
        /// The field is static, so the script is parsed once per process and every Build reuses it.
        /// Before parsing, the "await " and "async " substrings are handed to RemoveSubstrings, and
        /// string.Replace turns every "const " into "var ", text inside string literals included.
        /// The bootstrap adds Object.prototype.Run as non-enumerable, which keeps it out of for-in
        /// loops and Object.keys; that is why utils.isEmpty({}) still sees zero keys and returns
        /// true.
        /// </summary>
        private static readonly Prepared<Script> _bootstrapScript = Engine.PrepareScript(_bootstrapSource.RemoveSubstrings("await ", "async ").Replace("const ", "var "));

        /// <summary>
        /// Every field stays null until Setup assigns it. Build reads the fields without checks,
        /// for example _userProfileController.UserProfile when it creates the rest service, so
        /// calling Build first throws a NullReferenceException.
        /// </summary>
        private IUserProfileController _userProfileController;
        private IUserController _userController;
        private ISettings _settings;
        private ITranslationSettings _translationSettings;
        private ICustomPrivilegeController _customPrivilegeController;
        private ICustomInstanceController _instanceController;
        private ICustomInstanceConditionFactory _instanceConditionFactory;
        private ICustomObjectController _customObjectController;

        private ICustomViewController _viewController;
        private ICustomFilterController _filterController;
        private ICustomFieldController _fieldController;
        private ICacheLogic _fieldCacheLogic;
        private ISlSiteController _siteController;
        private IInternetConnectionChecker _internetConnectionChecker;
        private IServerTimeProviderReadOnly _serverTimeProvider;
        private IRemoteSettingsController _remoteSettingController;
        private ILocationProvider _locationProvider;
        private IGlobalScriptsResource _globalScriptsResource;
        /// <summary>
        /// Not injected. Setup builds it from the instance controller, cache logic, remote settings
        /// and localisation provider, and this one instance is then shared by every environment the
        /// builder makes.
        /// </summary>
        private FieldsCalculationHelper _fieldsCalculationHelper;
        private IFieldValueValidator _fieldValueValidator;
        private IJsPermissionsLogicBuilder _permissionsLogicBuilder;
        private IAccessScriptChecker _accessScriptChecker;
        /// <summary>
        /// Setup assigns it the same objectController argument as _customObjectController. Build
        /// passes this field to the instance wrapper creator and the other one everywhere else.
        /// </summary>
        private ICustomObjectController _objectController;
        private IL10NProvider _l10NProvider;
        private ICustomUiRuleController _uiRuleController;
        private IPresaveInstanceResource _presaveInstanceResource;
        private IInstanceViewsLogic _instanceViewsLogic;
        private IPrepareJsHelper _prepareJsHelper;
        private ICryptoService _cryptoService;

        /// <summary>
        /// Leaves every service unset; Setup supplies them afterwards.
        /// </summary>
        public JsEnvironmentBuilderStandard()
        {

        }

        /// <summary>
        /// Apart from constructing the calculation helper, it only stores references. Calling it
        /// again replaces the services. Callbacks in environments built earlier that read these
        /// fields at call time, such as GetPrivilege or GetSites, then use the new services.
        /// Wrappers already built from the old references keep those.
        /// </summary>
        public void Setup(IUserProfileController userProfileController,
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
                          ICryptoService cryptoService)
        {
            _userProfileController = userProfileController;
            _userController = userController;
            _settings = settings;
            _translationSettings = translationSettings;
            _internetConnectionChecker = internetConnectionChecker;
            _customPrivilegeController = privilegeController;
            _instanceController = instanceController;
            _instanceConditionFactory = instanceConditionFactory;
            _customObjectController = objectController;
            _viewController = viewController;
            _filterController = filterController;
            _fieldController = fieldController;
            _fieldCacheLogic = fieldCacheLogic;
            _fieldValueValidator = fieldValueValidator;
            _siteController = siteController;
            _serverTimeProvider = serverTimeProvider;
            _remoteSettingController = remoteSettingController;
            _locationProvider = locationProvider;
            _globalScriptsResource = globalScriptsResource;
            _fieldsCalculationHelper =
                new FieldsCalculationHelper(instanceController, fieldCacheLogic, remoteSettingController, l10NProvider);
            _permissionsLogicBuilder = permissionsLogicBuilder;
            _accessScriptChecker = accessScriptChecker;
            _objectController = objectController;
            _l10NProvider = l10NProvider;
            _uiRuleController = uiRuleController;
            _presaveInstanceResource = presaveInstanceResource;
            _instanceViewsLogic = instanceViewsLogic;
            _prepareJsHelper = prepareJsHelper;
            _cryptoService = cryptoService;
        }

        /// <summary>
        /// Returns a new configuration on every call. The configuration holds its own field wrapper
        /// creator, separate from the one Build makes for the environment.
        /// </summary>
        public IJsEnvironmentBuilderConfiguration GetEmptyConfiguration()
        {
            // The lock covers only this method. It serializes concurrent configuration building on
            // one builder but does not guard Build.
            lock (this)
            {
                var jsFieldWrapperCreator = new JsFieldWrapperCreator(_instanceController,
                    _fieldController,
                    _fieldsCalculationHelper,
                    _fieldValueValidator);

                var jsEnvironmentBuilderConfiguration =
                    new JsEnvironmentBuilderConfigurationStandard(_instanceController,
                        _viewController,
                        jsFieldWrapperCreator
                    );

                return jsEnvironmentBuilderConfiguration;
            }
        }

        /// <summary>
        /// Starts a thread-pool task that builds and discards one environment with an empty
        /// configuration, and returns at once. The continuation runs only when that task faults; it
        /// logs the innermost exception message as a warning, so a failure never reaches the
        /// caller.
        /// </summary>
        public void Warmup()
        {
            Task.Run(() => Build(GetEmptyConfiguration()))
            .ContinueWith(t =>
            {
                // Because of the two null-conditional operators, a missing exception yields an
                // empty message instead of a throw.
                Logger.Warn($"Warmup failed: {t.Exception?.GetBaseException()?.Message}");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The steps run in a fixed order: creators first, then SetActions, then the host callbacks
        /// and data objects, then the bootstrap, then the global scripts, and last the
        /// SetJsEnvironment links and the retarget callback. The returned environment owns every
        /// object created here; nothing is cached on the builder.
        /// </summary>
        public IJsEnvironment Build(IJsEnvironmentBuilderConfiguration config)
        {
            // Created for this environment only and separate from any made by
            // GetEmptyConfiguration. SetActions below attaches its callbacks.
            var jsFieldWrapperCreator = new JsFieldWrapperCreator(_instanceController,
                _fieldController,
                _fieldsCalculationHelper,
                _fieldValueValidator);

            // Receives RaiseOnInstanceChanged, so instance edits in this environment fire the
            // builder's event. It also receives config.GetChangeValueCallback, the same callback
            // that SetActions hands to the field creator.
            var jsInstanceWrapperCreator = new JsInstanceWrapperCreator(_objectController,
                _instanceController,
                _fieldCacheLogic,
                _fieldValueValidator,
                _l10NProvider,
                _remoteSettingController,
                _presaveInstanceResource,
                jsFieldWrapperCreator,
                _uiRuleController,
                _prepareJsHelper,
                _instanceViewsLogic,
                RaiseOnInstanceChanged,
                config.GetChangeValueCallback);

            // Receives this environment's instance creator, so the model wrappers it makes produce
            // instances through the same creator. The builder itself is passed as the last
            // argument.
            var modelWrapperCreator = new JsModelWrapperCreator(jsInstanceWrapperCreator,
                _instanceController,
                _fieldCacheLogic,
                _l10NProvider,
                _remoteSettingController,
                _serverTimeProvider,
                RaiseOnInstanceChanged,
                this);

            // Runs before Create(null) builds fieldData and before the bootstrap, so the field
            // wrapper that scripts receive is created after these callbacks are installed.
            jsFieldWrapperCreator.SetActions(config.OnFieldChange, config.OnAddChangeValueCallback,
                config.GetChangeValueCallback, config.OnFieldAttachmentActiveChange, config.OnFieldCommentActiveChange);


            var context = new JsEnvironmentStandard(jsInstanceWrapperCreator, jsFieldWrapperCreator, config.Alert);

            // The JavaScript alert has already turned its argument into a string before it calls
            // this. Dates go through toString, other objects through the replaced JSON.stringify,
            // and everything else through String; for example, alert(5) arrives as "5". The lambda
            // passes that value and config.Alert to AlertWrapper.
            context.SetValue("alert_c", (Action<JsValue>)(msgObj => { AlertWrapper(msgObj, config.Alert); }));
            context.SetValue("prompt_c", config.Prompt);
            context.SetValue("getSysLocale_c", (Func<string>)GetActualLocale);
            // utils.getUserLocalTime compares this value with 0 and wraps it in a new JavaScript
            // Date.
            context.SetValue("getUserLocalTime_c", (Func<object>)GetUserLocalTime);
            context.SetValue("getAccurateCoordinates_c", config.GetAccurateCoordinates);
            // utils.askActualCoordinates maps its arguments before calling this. One string
            // becomes the message; two arguments are latitude and longitude; three add the
            // message; any other count sends 0, 0 and an empty message. For example,
            // askActualCoordinates(10, 20) calls this with 10, 20, ''. A null result becomes
            // undefined in the script.
            context.SetValue("askActualCoordinates_c", config.AskActualCoordinates);
            // Accepts a user object or a numeric id; only the logged-in user's id yields a real
            // position.
            context.SetValue("getLastUserPosition_c", (Func<object, IJsCoordinates>)GetLastUserPosition);
            context.SetValue("addLogRecord_c", (Action<string, int>)AddLogRecord);
            // Returns ids only for the logged-in user; any other id gets an empty array.
            context.SetValue("getSiteIdsByUser_c", (Func<int, int[]>)GetSiteIdsByUser);
            context.SetValue("getWorkGroupIdsByUser_c", (Func<int, int[]>)GetWorkGroupIdsByUser);
            context.SetValue("getUserById_c", (Func<int, User>)GetUserById);

            context.SetValue("getMapViewCoordinates_c", config.GetMapViewCoordinates);
            context.SetValue("setMapMode_c", config.SetMapMode);
            context.SetValue("getMapMode_c", config.GetMapMode);

            // The lambda reads config.CoId and config.CreatedViewId when it is invoked, not when
            // it is registered, so it follows later changes to those config values.
            context.SetValue("createOnView_c",
                (Action<JsValue, string>)((val, formMode) =>
                    CreateOnViewWrapper(val, formMode, config.CoId, config.CreatedViewId, config.CreateOnView)));
            // Reached only through the bootstrap's two openRecord functions, which call it only
            // when ctx.form_mode equals 'actions_only'. The bootstrap copies formMode 'form' into
            // ctx.form_mode, so openRecord does nothing until a script reassigns ctx.form_mode.
            context.SetValue("openRecord_c",
                (Action<IJsInstanceWrapper>)(wrapper =>
                    OpenRecordWrapper(wrapper, config.CreatedViewId, config.OpenRecord)));

            context.SetValue("confirm_c", config.Confirm);
            // Both sides use Base64 text. gzip turns a string into Base64 of gzip bytes and ungzip
            // reverses that; invalid Base64 makes the call throw into the script.
            context.SetValue("ungzip_c", (Func<string, string>)Ungzip);
            context.SetValue("gzip_c", (Func<string, string>)Gzip);

            // Searches a field data array linearly and returns the first field whose alias equals
            // the argument, or null when none does.
            context.SetValue("getFieldByAlias_c",
                (Func<string, IJsFieldData[], IJsFieldData>)GetFieldByAlias);
            context.SetValue("onClientBack_c", config.OnClientBack);
            context.SetValue("isOnlineMode_c", (Func<bool>)IsOnlineMode);

            // Exposed to scripts as console; the bootstrap's utils.isEmpty logs caught errors
            // through it.
            context.SetValue("console", new Console());

            // Receives the user profile as it stands at Build time. Before each request, the
            // bootstrap's restservice copies its own host onto this object. get returns
            // result.response, while post, put and delete return nothing. Depending on
            // result.isSuccess, the success or failure callback is called with no arguments.
            context.SetValue("restservice_c", new JsRestService(_userProfileController.UserProfile));
            // dt.now wraps these milliseconds in a JavaScript Date.
            context.SetValue("getNowDate_c", (Func<long>)GetNowUtcDateMilliseconds);
            // Returns 0 on any parse failure or format mismatch. dt.create turns every count that
            // is not above 0 into the string 'Invalid Date' instead of a Date.
            context.SetValue("getDate_c", (Func<string, long>)GetDate);
            // Each dt.getX(shift) passes shift through unchanged, so dt.getDayStart(-1) asks for
            // the start of the previous day relative to server time.
            context.SetValue("getDayStart_c", (Func<int, object>)GetDayStart);
            context.SetValue("getDayEnd_c", (Func<int, object>)GetDayEnd);
            context.SetValue("getWeekStart_c", (Func<int, object>)GetWeekStart);
            context.SetValue("getWeekEnd_c", (Func<int, object>)GetWeekEnd);
            context.SetValue("getMonthStart_c", (Func<int, object>)GetMonthStart);
            context.SetValue("getMonthEnd_c", (Func<int, object>)GetMonthEnd);
            context.SetValue("getQuarterStart_c", (Func<int, object>)GetQuarterStart);
            context.SetValue("getQuarterEnd_c", (Func<int, object>)GetQuarterEnd);
            context.SetValue("getYearStart_c", (Func<int, object>)GetYearStart);
            context.SetValue("getYearEnd_c", (Func<int, object>)GetYearEnd);
            context.SetValue("getHourStart_c", (Func<int, object>)GetHourStart);
            context.SetValue("getHourEnd_c", (Func<int, object>)GetHourEnd);
            context.SetValue("getMinuteStart_c", (Func<int, object>)GetMinuteStart);
            context.SetValue("getMinuteEnd_c", (Func<int, object>)GetMinuteEnd);
            // custom.getId gets -1, and custom.getAlias gets null, when no object matches.
            context.SetValue("getModelId_c", (Func<string, int>)GetModelId);
            context.SetValue("getAlias_c", (Func<int, string>)GetAlias);
            // These lambdas capture this environment's model creator, so the wrappers they return
            // come from it.
            context.SetValue("getModelById_c", (Func<int, object>)(id => GetModelById(id, modelWrapperCreator)));
            context.SetValue("getModelByAlias_c", (Func<string, object>)(alias => GetModelByAlias(alias, modelWrapperCreator)));
            context.SetValue("getModelByTable_c", (Func<string, object>)(alias => GetModelByTable(alias, modelWrapperCreator)));
            context.SetValue("getSectionByAlias_c", (Func<string, IJsFormData, IJsFormSection>)GetSectionByAlias);
            context.SetValue("getColumnByAlias_c", (Func<string, IJsFormData, IJsFormColumn>)GetColumnByAlias);
            context.SetValue("isAttachmentChanged_c", (Func<IJsFormData, bool>)IsAttachmentChanged);
            // The replaced JSON.stringify calls this only for values other than undefined and
            // null, which it turns into the strings 'undefined' and 'null' itself.
            // utils.JSONParseSafe returns {} for null, undefined, 'undefined' and '[object
            // Object]', and returns objects and arrays unchanged. Other input goes through
            // JSON.parse, and a falsy result or a parse error gives {}; for example, '0' parses to
            // 0 and so yields {}.
            context.SetValue("stringify_c", (Func<object, string>)Stringify);

            // This callback and the plasticine wrapper both call RequireScript with this same
            // environment.
            context.SetValue("require_script_c", new Action<string>((script_name) => RequireScript(context, script_name)));

            // CustomPrivilege, ActualLocation and ActualLocale are method groups, so they run each
            // time a script asks. SlSites is fetched once here and stays a snapshot. CoId starts
            // from the config, and the retarget callback changes it later.
            var currentUser = new JsCurrentUser
            {
                User = _userProfileController.UserProfile,
                Host = _settings.Host,
                CoId = config.CoId,
                CustomPrivilege = GetPrivilege,
                SlSites = GetSites(),
                ActualLocation = GetActualLocation,
                ActualLocale = GetActualLocale
            };

            // Set before the instance wrapper below is created and before any script runs.
            jsInstanceWrapperCreator.OnClientBack = config.OnClientBack;
            jsInstanceWrapperCreator.Alert = config.Alert;

            // This single wrapper becomes instanceData and therefore ctx.instance, which
            // form.getFieldByAlias searches. The same object is also handed to the plasticine
            // wrapper.
            var instanceWrapper = jsInstanceWrapperCreator.Create();
            context.SetValue("user", currentUser);
            context.SetValue("instanceData", instanceWrapper);
            // Becomes the global actions through the bootstrap.
            context.SetValue("actionsData",
                new JsActionsWrapper(_instanceController, _customObjectController, _viewController));

            // The wrapper created for a null argument becomes the global field through the
            // bootstrap.
            context.SetValue("fieldData", jsFieldWrapperCreator.Create(null));
            context.SetValue("getHostUrl_c", (Func<string>)GetHostUrl);
            context.SetValue("getHostName_c", (Func<string>)GetHostName);
            context.SetValue("getActualCoordinates_c", (Func<IJsCoordinates>)GetActualCoordinates);
            // ctx.cancelAction shows an alert and then throws, which ends the running script.
            context.SetValue("cancelAction_c", (Action<string>)(msg => CancelAction(msg, config.Alert)));
            // Reads config.UiType on each call.
            context.SetValue("getUIType_c", (Func<string>)(() => config.UiType));
            // Becomes ctx.content.
            context.SetValue("contentData", new JsContent());

            // The response wrapper and the actions wrapper report through config.Alert; the
            // actions wrapper also receives this environment.
            var plasticineResponseWrapper = new JsPlasticineResponseWrapper(config.Alert);
            var plasticineActionsWrapper = new JsPlasticineActionsWrapper(_customObjectController,
                _fieldController,
                _viewController,
                _fieldsCalculationHelper,
                _remoteSettingController,
                context,
                _accessScriptChecker,
                _instanceController,
                config.Alert);

            // Built fresh for each environment, but bound to it only after the bootstrap and
            // global scripts, at the SetJsEnvironment call below.
            IJsPermissionsLogic permissionsLogic = _permissionsLogicBuilder.Build();

            // Becomes the global p. Its require-script delegate shares RequireScript with
            // require_script_c. It receives currentUser and instanceWrapper, the same objects
            // scripts see as ctx.currentUser and ctx.instance.
            var plasticineWrapper = new JsPlasticineWrapper(
                permissionsLogic,
                modelWrapperCreator,
                jsInstanceWrapperCreator,
                _instanceController,
                _instanceConditionFactory,
                _customObjectController,
                _viewController,
                _filterController,
                _fieldController,
                _fieldsCalculationHelper,
                _locationProvider,
                _l10NProvider,
                _instanceViewsLogic,
                _serverTimeProvider,
                instanceWrapper,
                currentUser,
                plasticineResponseWrapper,
                plasticineActionsWrapper,
                config.CoId,
                config.CreatedViewId,
                config.QrBarcodeScannerFunc,
                config.SignatureFunc,
                config.AskActualCoordinates,
                scriptName => RequireScript(context, scriptName),
                config.OpenPickRecordDialogFunc,
                config.OpenListDialogFunc,
                config.OpenFormAndWaitResultFunc,
                _cryptoService,
                this,
                context
            );

            // Without a UI object, @this keeps whatever value the wrapper already holds.
            if (config.UiObject != null)
            {
                plasticineWrapper.@this = config.UiObject;
            }

            context.SetValue("plasticineData", plasticineWrapper);
            context.SetLogWrapper(plasticineWrapper.log);
            context.SetValue("BufferData", new JsBuffer());
            // Must follow every SetValue above whose name the bootstrap reads. The active global
            // scripts not marked load-on-demand then run in resource order. No exception handling
            // surrounds them, so a script that throws ends Build.
            context.ExecuteBootstrap(_bootstrapScript);

            // Выполнение всех глобальных скриптов
            foreach (var item in _globalScriptsResource.GetGlobalScripts().Where(x => x.Active && !x.LoadOnDemand))
                context.Execute(item.Script, false, true);

            // The creators and the permission logic are handed the environment only here, after
            // the bootstrap and the global scripts have run.
            jsInstanceWrapperCreator.SetJsEnvironment(context);
            modelWrapperCreator.SetJsEnvironment(context);
            permissionsLogic.SetJsEnvironment(context, config.CoId);

            // Switching the target object keeps three places in step: currentUser.CoId, the
            // plasticine wrapper and the permission logic. Config values, such as those read by
            // the createOnView_c closure, are not changed here.
            context.SetRetargetCoIdCallback(
                coId =>
                {
                    currentUser.CoId = coId;

                    plasticineWrapper.SetCoId(coId);
                    permissionsLogic.SetJsEnvironment(context, coId);
                });

            return context;
        }

        /// <summary>
        /// Builds the text of an alert. For an ExpandoObject it writes header plus a newline, then
        /// each list item with its own newline when list is an object array, then content; type
        /// chooses the alert kind and defaults to Info. For example, header "H", list ["a","b"],
        /// content "C" and type "warning" give "H\na\nb\nC" as Warning. An empty result is replaced
        /// by one space. Any other value is interpolated into a string and shown as Info.
        /// </summary>
        private static void AlertWrapper(object msgObj, Action<string, AlertType> alertAction)
        {
            if (msgObj is ExpandoObject expObj)
            {
                var alertRecord = new Dictionary<string, object>(expObj);

                var message = string.Empty;
                if (alertRecord.TryGetValue("header", out var val))
                {
                    message += $"{val}\n";
                }

                if (alertRecord.TryGetValue("list", out val))
                {
                    if (val is object[] list)
                    {
                        message = list.Aggregate(message, (current, item) => current + $"{item}\n");
                    }
                }

                if (alertRecord.TryGetValue("content", out val))
                {
                    message += $"{val}";
                }

                var type = alertRecord.TryGetValue("type", out val)
                    ? GetAlertTypeBy($"{val}")
                    : AlertType.Info;

                alertAction?.Invoke(string.IsNullOrEmpty(message) ? " " : message, type);
            }
            else
            {
                alertAction?.Invoke($"{msgObj}", AlertType.Info);
            }
        }

        /// <summary>
        /// Matching is case-sensitive. "success", "positive" and "info" give Info; "negative" and
        /// "error" give Error; "warning" gives Warning. Anything else, including "Warning" or an
        /// empty string, falls back to Error.
        /// </summary>
        private static AlertType GetAlertTypeBy(string typeStr)
        {
            return typeStr switch
            {
                "success" or "positive" or "info" => AlertType.Info,
                "negative" or "error" => AlertType.Error,
                "warning" => AlertType.Warning,
                _ => AlertType.Error,
            };
        }

        /// <summary>
        /// Exposed to scripts as console. Output goes to the process's standard output, not to the
        /// logger.
        /// </summary>
        private class Console
        {
            public void log(object msg)
            {
                System.Console.WriteLine(msg);
            }

            /// <summary>
            /// Uses .NET composite formatting, so placeholders look like {0}. When formatting
            /// fails, the error is logged at Debug and the message becomes the first argument, then
            /// ": ", then the format. For example, log("{1}", "x") has no argument at index 1, so
            /// it prints "x: {1}".
            /// </summary>
            public void log(object format, params object[] args)
            {
                string message;
                try
                {
                    message = string.Format(format.ToString(), args);
                }
                catch (FormatException ex)
                {
                    Logger.Debug("console.log(format, args) throw " + ex.Message + " " + ex.StackTrace, ex);
                    message = (args?[0]?.ToString() ?? "null") + ": " + format?.ToString();
                }
                System.Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Returns null for null, a case the JavaScript JSON.stringify never passes on because it
        /// handles null itself. Other values go to the Stringify extension.
        /// </summary>
        private static string Stringify(object arg)
        {
            return arg is null ? null : arg.Stringify();
        }

        /// <summary>
        /// Decodes Base64, gunzips, and reads the bytes as UTF-8. Bad Base64 throws FormatException
        /// and non-gzip bytes throw from the GZipStream; both exceptions reach the script.
        /// </summary>
        private static string Ungzip(string input)
        {
            var decompressed = Decompress(Convert.FromBase64String(input));
            return Encoding.UTF8.GetString(decompressed);
        }

        private static byte[] Decompress(byte[] input)
        {
            using (MemoryStream memoryStream = new MemoryStream(input))
            using (var decompressedStream = new GZipStream(memoryStream, CompressionMode.Decompress))
            using (var resultStream = new MemoryStream())
            {
                // CopyTo drains the whole decompressed stream. ToArray returns the full buffer
                // regardless of Position.
                decompressedStream.CopyTo(resultStream);
                resultStream.Position = 0;
                return resultStream.ToArray();
            }
        }

        /// <summary>
        /// The inverse of Ungzip: UTF-8 bytes, then gzip, then Base64.
        /// </summary>
        private string Gzip(string input)
        {
            var compressed = Compress(Encoding.UTF8.GetBytes(input));
            return Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// The inner using must close the GZipStream before ToArray, because disposing it writes
        /// the gzip trailer. MemoryStream.ToArray still works after the writer has closed that
        /// stream.
        /// </summary>
        private static byte[] Compress(byte[] input)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(input, 0, input.Length);
                    gzip.Flush();
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Takes the first global script whose Name equals the argument under object.Equals, an
        /// exact, case-sensitive match. An unknown name throws, with the name appended when it is
        /// not empty. A found script runs only when it is active and load-on-demand; active scripts
        /// without that flag already ran during Build, and inactive ones are skipped silently.
        /// Nothing records earlier loads, so every call runs the script again.
        /// </summary>
        private void RequireScript(IJsEnvironment js, string globalScriptName)
        {
            var item = _globalScriptsResource.GetGlobalScripts().FirstOrDefault(x => object.Equals(x.Name, globalScriptName));
            if (item == null)
            {
                throw new Exception("Failed to load global script" + (string.IsNullOrEmpty(globalScriptName) ? string.Empty : $" ({globalScriptName})"));
            }

            if (item.Active && item.LoadOnDemand)
            {
                js.Execute(item.Script, false, true);
            }
        }

        /// <summary>
        /// Wraps the object and instance ids in an IdsPair; with no subscribers nothing happens.
        /// </summary>
        private void RaiseOnInstanceChanged(int coId, int ciId)
        {
            OnInstanceChanged?.Invoke(this, new IdsPairArgs(new IdsPair(coId, ciId)));
        }

        /// <summary>
        /// When a user is logged in and the privilege list is null or empty, it first triggers a
        /// synchronous sync. The lookup by coId runs in every case, and a missing entry yields the
        /// enum's default value.
        /// </summary>
        private Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans.PrivilegeType GetPrivilege(int coId)
        {
            var privileges = _customPrivilegeController.GetCustomPrivileges();
            if (_userProfileController.IsUserLogged())
            {
                if ((privileges is null) || (privileges.Count == 0))
                {
                    Logger.Debug($"GetPrivilege->(privileges == null)");
                    _customPrivilegeController?.SyncCustomPrivilegesSync();
                }
            }

            var privilege = _customPrivilegeController?.GetCustomPrivilegeBy(coId)?.Privilege ?? default;
            return privilege;
        }

        /// <summary>
        /// Build stores one result in currentUser.SlSites, while GetSiteIdsByUser calls this again
        /// each time.
        /// </summary>
        private IList<SlSite> GetSites()
        {
            var sites = _siteController.GetSlSites();
            return sites;
        }

        private LocationPoint GetActualLocation()
        {
            return _locationProvider.GetActualLocationPoint();
        }

        /// <summary>
        /// Exposed both as utils.getSysLocale and as the current user's ActualLocale.
        /// </summary>
        private string GetActualLocale()
        {
            return _translationSettings.LanguageAcronym;
        }

        /// <summary>
        /// Uses the device's local clock, not server time, and converts it to UTC.
        /// </summary>
        private static object GetUserLocalTime()
        {
            var userDate = DateTime.Now;
            return userDate.ToUniversalTime();
        }

        /// <summary>
        /// Compares with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        private static IJsFieldData GetFieldByAlias(string alias, IJsFieldData[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].alias.Equals(alias))
                {
                    return fields[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A null message becomes empty. Level 0 logs Info, 1 logs Debug, and any other number, for
        /// example 2 or -1, logs Trace.
        /// </summary>
        private static void AddLogRecord(string message, int logLevel)
        {
            var msg = message ?? string.Empty;
            switch (logLevel)
            {
                case 0:
                    Logger.Info(msg);
                    break;

                case 1:
                    Logger.Debug(msg);
                    break;

                default:
                    Logger.Trace(msg);
                    break;
            }
        }

        /// <summary>
        /// The id is compared with the logged-in profile's id. Any other id gets an empty array,
        /// because the site controller call below takes no user argument.
        /// </summary>
        private int[] GetSiteIdsByUser(int userId)
        {
            if (_userProfileController.UserProfile.Id != userId)
            {
                return Array.Empty<int>();
            }

            var sites = GetSites();
            return sites.Select(x => x.Id).ToArray();
        }

        /// <summary>
        /// Unlike site ids, any user id is accepted. An unknown user, or a user without workgroups,
        /// gives an empty array.
        /// </summary>
        private int[] GetWorkGroupIdsByUser(int userId)
        {
            var user = _userController.GetUserBy(userId);

            return user?.WorkGroups?.Select(x => x.Id).ToArray()
                   ?? [];
        }

        /// <summary>
        /// Returns null for an unknown id, which scripts see as null.
        /// </summary>
        private User GetUserById(int userId)
        {
            var user = _userController.GetUserBy(userId);

            return user != null ? new User(user) : null;
        }

        /// <summary>
        /// ToObject turns a plain JavaScript object into an ExpandoObject, whose key-value pairs
        /// become the list. Passing anything else, such as a string, makes the cast throw
        /// InvalidCastException. The ids come from config at call time, and formMode may be null.
        /// </summary>
        private static void
            CreateOnViewWrapper(JsValue val, string formMode, int coId, int createdViewId,
                Action<int, int, IList<KeyValuePair<string, object>>, string> createOnViewAction)
        {
            var keyValuePairObj = val.ToObject();

            var list = ((ExpandoObject)keyValuePairObj).ToList();

            Logger.Debug($"CreateOnViewWrapper coId = {coId}, " +
                         $"viewId = {createdViewId}, formMode = {formMode ?? string.Empty}");

            createOnViewAction?.Invoke(coId, createdViewId, list, formMode);
        }

        /// <summary>
        /// A null wrapper is ignored. Otherwise the fields are copied as alias-value pairs in
        /// wrapper order and passed along with the object id, the instance id and the config's
        /// created view id.
        /// </summary>
        private static void OpenRecordWrapper(IJsInstanceWrapper wrapper, int createdViewId,
            Action<int, int, int, IList<KeyValuePair<string, object>>> openRecordAction)
        {
            if (wrapper == null)
            {
                return;
            }

            Logger.Debug($"OpenRecordWrapper coId = {wrapper.objectId}, ciId = {wrapper.instanceId}");
            openRecordAction?.Invoke(wrapper.objectId,
                wrapper.instanceId,
                createdViewId,
                wrapper
                    .fields
                    .Select(x => new KeyValuePair<string, object>(x.alias, x.value))
                    .ToList());
        }

        /// <summary>
        /// Asks the connectivity checker on every call; no result is cached.
        /// </summary>
        private bool IsOnlineMode()
        {
            return _internetConnectionChecker.IsReallyOnline();
        }

        /// <summary>
        /// Counts milliseconds from the epoch parsed from the fixed string to server time converted
        /// to UTC. Ticks are divided by 10,000 and truncated; for example, 15,004,999 ticks give
        /// 1500 ms.
        /// </summary>
        private long GetNowUtcDateMilliseconds()
        {
            var timeSpan = _serverTimeProvider.CurrentTime.ToUniversalTime() - DateTime.Parse("1970-01-01 00:00:00");
            return timeSpan.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Parsing counts as successful only if formatting the result with the remote
        /// CoDateTimeFormat under en-GB reproduces the input exactly. Input the format would render
        /// differently, such as a day written without the leading zero the format adds, returns 0.
        /// Any exception, including one from a null input, is logged as an error and also returns
        /// 0.
        /// </summary>
        private long GetDate(string dateStr)
        {
            DateTime date;
            TimeSpan timeSpan;
            try
            {
                date = dateStr.ToDateTime();

                var coDateTimeFormat = _remoteSettingController.GetRemoteSettings().CoDateTimeFormat;
                var dateTimeAsString = date.ToString(coDateTimeFormat, CultureInfo.GetCultureInfo("en-GB"));
                if (!dateStr.Equals(dateTimeAsString))
                    return 0;
            }
            catch (Exception e)
            {
                Logger.Error($"Can't create: [{dateStr}], {e.Message} {e.StackTrace}", e);
                return 0;
            }

            // Uses the same epoch arithmetic as GetNowUtcDateMilliseconds but without a UTC
            // conversion. A moment before the epoch gives a negative count, which dt.create
            // rejects.
            timeSpan = date - DateTime.Parse("1970-01-01 00:00:00");
            return timeSpan.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Every dt boundary helper follows one pattern: take server time in UTC, move it by shift
        /// units, then snap to the boundary with an extension method. Shift 0 means the current
        /// unit, 1 the next and -1 the previous.
        /// </summary>
        private object GetDayStart(int shift)
        {
            return GetNowUtcDateTime().AddDays(shift).StartOfDay();
        }

        private object GetDayEnd(int shift)
        {
            return GetNowUtcDateTime().AddDays(shift).EndOfDay();
        }

        /// <summary>
        /// Week helpers move 7 days per step before snapping with DayOfWeek.Monday; for example,
        /// shift 2 moves 14 days.
        /// </summary>
        private object GetWeekStart(int shift)
        {
            return GetNowUtcDateTime().AddDays(shift * 7).StartOfWeek(DayOfWeek.Monday);
        }

        private object GetWeekEnd(int shift)
        {
            return GetNowUtcDateTime().AddDays(shift * 7).EndOfWeek(DayOfWeek.Monday);
        }

        private object GetMonthStart(int shift)
        {
            return GetNowUtcDateTime().AddMonths(shift).StartOfMonth();
        }

        private object GetMonthEnd(int shift)
        {
            return GetNowUtcDateTime().AddMonths(shift).EndOfMonth();
        }

        /// <summary>
        /// Quarter helpers move 3 months per step; for example, shift -1 goes back 3 months before
        /// snapping.
        /// </summary>
        private object GetQuarterStart(int shift)
        {
            return GetNowUtcDateTime().AddMonths(shift * 3).StartOfQuarter();
        }

        private object GetQuarterEnd(int shift)
        {
            return GetNowUtcDateTime().AddMonths(shift * 3).EndOfQuarter();
        }

        private object GetYearStart(int shift)
        {
            return GetNowUtcDateTime().AddYears(shift).StartOfYear();
        }

        private object GetYearEnd(int shift)
        {
            return GetNowUtcDateTime().AddYears(shift).EndOfYear();
        }

        private object GetHourStart(int shift)
        {
            return GetNowUtcDateTime().AddHours(shift).StartOfHour();
        }

        private object GetHourEnd(int shift)
        {
            return GetNowUtcDateTime().AddHours(shift).EndOfHour();
        }

        private object GetMinuteStart(int shift)
        {
            return GetNowUtcDateTime().AddMinutes(shift).StartOfMinute();
        }

        private object GetMinuteEnd(int shift)
        {
            return GetNowUtcDateTime().AddMinutes(shift).EndOfMinute();
        }

        /// <summary>
        /// Round-trips through whole milliseconds, so every dt boundary starts from server time
        /// truncated to the millisecond.
        /// </summary>
        private DateTime GetNowUtcDateTime()
        {
            return GetNowUtcDateMilliseconds().FromUnixTimestamp();
        }

        /// <summary>
        /// -1 means no object has that alias.
        /// </summary>
        private int GetModelId(string coAlias)
        {
            return _customObjectController.GetCustomObjectBy(coAlias)?.Id ?? -1;
        }

        private string GetAlias(int coId)
        {
            return _customObjectController.GetCustomObjectBy(coId)?.Alias;
        }

        /// <summary>
        /// Each call creates a new model wrapper with the object's alias and id. A missing object
        /// gives null, and any exception is logged and also gives null, so scripts cannot tell the
        /// two cases apart.
        /// </summary>
        private JsModelWrapper GetModelById(int coId, JsModelWrapperCreator modelWrapperCreator)
        {
            try
            {
                var customObject = _customObjectController.GetCustomObjectBy(coId);
                // Checking for null
                if (customObject == null)
                {
                    return null;
                }

                var modelWrapper = modelWrapperCreator.Create();
                modelWrapper.alias = customObject.Alias;
                modelWrapper.id = customObject.Id;
                return modelWrapper;
            }
            catch (Exception e)
            {
                Logger.Error("GetModelById throw " + e.Message + " " + e.StackTrace, e);
                return null;
            }
        }

        /// <summary>
        /// Same as GetModelById, but the object is looked up by alias.
        /// </summary>
        private JsModelWrapper GetModelByAlias(string alias, JsModelWrapperCreator modelWrapperCreator)
        {
            try
            {
                var customObject = _customObjectController.GetCustomObjectBy(alias);
                // Checking for null
                if (customObject == null)
                {
                    return null;

                }

                var modelWrapper = modelWrapperCreator.Create();
                modelWrapper.alias = customObject.Alias;
                modelWrapper.id = customObject.Id;
                return modelWrapper;
            }
            catch (Exception e)
            {
                Logger.Error("GetModelByAlias throw " + e.Message + " " + e.StackTrace, e);
                return null;
            }
        }

        private JsModelWrapper GetModelByTable(string alias, JsModelWrapperCreator modelWrapperCreator)
        {
            try
            {
                // Table names are looked up as aliases wrapped in double underscores; for example,
                // "users" becomes "__users__".
                var tableAlias = "__" + alias + "__";
                var customObject = _customObjectController.GetCustomObjectBy(tableAlias);
                // Checking for null
                if (customObject == null)
                {
                    return null;
                }

                var modelWrapper = modelWrapperCreator.Create();
                modelWrapper.alias = customObject.Alias;
                modelWrapper.id = customObject.Id;
                return modelWrapper;
            }
            catch (Exception e)
            {
                Logger.Error("GetModelByTable throw " + e.Message + " " + e.StackTrace, e);
                return null;
            }
        }

        /// <summary>
        /// formData is the bootstrap global that starts as null, so form.getSectionByAlias returns
        /// null until something assigns it. Matching uses object.Equals, which is exact and
        /// case-sensitive.
        /// </summary>
        private static IJsFormSection GetSectionByAlias(string alias, IJsFormData formData)
        {
            if (formData == null)
                return null;

            return formData.Sections.FirstOrDefault(x => Equals(x.Alias, alias));
        }

        /// <summary>
        /// Scans sections in order and returns the first matching column of the first section that
        /// contains one.
        /// </summary>
        private static IJsFormColumn GetColumnByAlias(string alias, IJsFormData formData)
        {
            if (formData == null)
                return null;

            return formData.Sections.Select(section => section.Columns.FirstOrDefault(x => Equals(x.Alias, alias)))
                                    .FirstOrDefault(column => column != null);
        }

        /// <summary>
        /// A null form or a null wrapper reads as false; otherwise the wrapper's explicit bool
        /// conversion gives the value.
        /// </summary>
        private static bool IsAttachmentChanged(IJsFormData formData)
        {
            StructWrapper<bool> isAttachmentChanged = formData?.IsAttachmentChanged;
            if (isAttachmentChanged is null)
                return false;

            return (bool)isAttachmentChanged;
        }

        /// <summary>
        /// Always appends a slash to the configured host, even when the host already ends with one.
        /// </summary>
        private string GetHostUrl()
        {
            return $"{_settings.Host}/";
        }

        /// <summary>
        /// Uri.Authority is the host, plus the port when it is not the scheme's default. A Host
        /// that is not an absolute URI throws UriFormatException.
        /// </summary>
        private string GetHostName()
        {
            return new Uri(_settings.Host).Authority;
        }

        /// <summary>
        /// Wraps the provider's current point, longitude first, with the type fixed to "gps".
        /// </summary>
        private IJsCoordinates GetActualCoordinates()
        {
            var locationPoint = _locationProvider.GetActualLocationPoint();

            return new JsCoordinatesWrapper(locationPoint.Longitude,
                locationPoint.Latitude,
                locationPoint.Altitude,
                locationPoint.Accuracy,
                "gps",
                locationPoint.Rssi,
                locationPoint.Cell);
        }

        /// <summary>
        /// Shows the message as an error alert, then throws so the running script stops. A null
        /// message still goes to the alert, while the exception gets a fixed default text.
        /// </summary>
        private static void CancelAction(string message, Action<string, AlertType> alertAction)
        {
            alertAction?.Invoke(message, AlertType.Error);
            throw new CancelActionException(message ?? "ctx.cancelAction was called");
        }

        /// <summary>
        /// Holds zero coordinates and empty strings; it is returned when a position is requested
        /// for anyone other than the logged-in user.
        /// </summary>
        private class JsCoordinatesNullClass : IJsCoordinates
        {
            public double longitude { get; } = 0.0;
            public double latitude { get; } = 0.0;
            public double altitude { get; } = 0.0;
            public double accuracy { get; } = 0.0;
            public string type { get; } = "";
            public int rssi { get; } = 0;
            public string cellData { get; } = "";

            public double getLat() => latitude;

            public double getLong() => longitude;

            public double getAlt() => altitude;

            public int getRssi() => rssi;

            public string getCellData() => cellData;
        }

        /// <summary>
        /// Takes the id from a current-user wrapper, a user wrapper or a number. JavaScript numbers
        /// may arrive as double or int, and a double is truncated; for example, 5.9 becomes 5. Any
        /// other argument leaves -1. Only the logged-in user's id gets the provider's point; every
        /// other id gets the zero object.
        /// </summary>
        private IJsCoordinates GetLastUserPosition(object user)
        {
            var userId = -1;
            switch (user)
            {
                case JsCurrentUser currentUser:
                    userId = currentUser.getId();
                    break;
                case User jsUser:
                    userId = jsUser.getId();
                    break;
                case double idDouble:
                    userId = (int)idDouble;
                    break;
                case int idInt:
                    userId = idInt;
                    break;
            }

            if (_userProfileController.UserProfile.Id != userId)
            {
                return new JsCoordinatesNullClass();
            }

            var locationPoint = _locationProvider.GetActualLocationPoint();

            return new JsCoordinatesWrapper(locationPoint.Longitude,
                locationPoint.Latitude,
                locationPoint.Altitude,
                locationPoint.Accuracy,
                "gps",
                locationPoint.Rssi,
                locationPoint.Cell);
        }
    }
}
