/*
 * Exposes a record-centred API to scripts running in a Jint engine: the current record, its
 * parent, the current user, model lookups, record fetching, iteration helpers, translation and a
 * set of helper objects. The constructor stores every collaborator, then builds the record and
 * user wrappers and the log, utils, uiUtils and encryptor helpers. Three mutable fields are shared
 * by later calls. _onlyLocally and _requestParams are handed to the record, model and request
 * wrappers created after they are set. _coId is read when the user wrapper or a request is built.
 * getRecord looks for a record in local storage and syncs it when it is missing. It can also sync
 * the records that the found record references, and then converts the instance into a record
 * wrapper through a short-lived JS environment.
 */
using Jint;
using Jint.Native;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Services.Crypto;
using Zenralix.Interfaces.Components.TimeProviders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// One instance holds all collaborators, and the record, parent, user and object id can be
    /// swapped afterwards through the Set methods.
    /// </summary>
    public class JsPlasticineWrapper
    {
        /// <summary>
        /// Null when the wrapper last passed to SetInstance was null or empty; each SetInstance
        /// call replaces it with a new wrapper object.
        /// </summary>
        public JsPlasticineRecordWrapper record { get; private set; }
        public JsPlasticineRecordWrapper parentRecord { get; private set; }
        public JsPlasticineUserWrapper currentUser { get; private set; }
        public JsPlasticineLogWrapper log { get; }
        public object response { get; set; }
        /// <summary>
        /// Defaults to "update"; nothing in this class changes it, so any other value comes from
        /// the caller or the script.
        /// </summary>
        public string action { get; set; } = "update";
        public JsPlasticineActionsWrapper actions { get; }
        /// <summary>
        /// Assigning through this setter hands the instance wrapper creator to UI objects that
        /// implement IJsInstanceWrapperCreatorProvider; writing _this directly would skip that
        /// injection.
        /// </summary>
        public IJsUiObject @this
        {
            get => _this;
            set
            {
                _this = value;
                if (_this is IJsInstanceWrapperCreatorProvider creatorProvider)
                {
                    creatorProvider.SetInstanceWrapperCreator(_jsInstanceWrapperCreator);
                }
            }
        }
        private IJsUiObject _this = new JsUiObjectUndefined();
        public JsPlasticineUtilsWrapper utils { get; }
        public JsPlasticineUiUtilsWrapper uiUtils { get; }
        public JsPlasticineEncryptor encryptor { get; }
        /// <summary>
        /// Copied into every request wrapper that getRequest builds.
        /// </summary>
        public object ui_params;
        
        /// <summary>
        /// Option keys read from script-supplied ExpandoObjects: defaultValue by translate,
        /// force_load and load_extra_fields by getRecord.
        /// </summary>
        private const string DefaultValueKey = "defaultValue";
        private const string ForceLoadKey = "force_load";
        private const string LoadExtraFieldsKey = "load_extra_fields";

        private readonly IJsPermissionsLogic _permissionsLogic;
        private readonly JsModelWrapperCreator _jsModelWrapperCreator;
        private readonly IJsInstanceWrapperCreator _jsInstanceWrapperCreator;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomInstanceConditionFactory _instanceConditionFactory;
        private readonly ICustomObjectController _objectController;
        private readonly ICustomViewController _viewController;
        private readonly ICustomFilterController _filterController;
        private readonly ICustomFieldController _fieldController;
        private readonly FieldsCalculationHelper _fieldsCalculationHelper;
        private readonly ILocationProvider _locationProvider;
        private readonly IL10NProvider _l10NProvider;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IInstanceViewsLogic _instanceViewsLogic;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;

        /// <summary>
        /// Not readonly because SetCoId replaces it; only wrappers built after the change see the
        /// new value.
        /// </summary>
        private int _coId;
        private readonly int _viewId;
        /// <summary>
        /// One-way switch: OnlyLocally sets it and nothing here resets it.
        /// </summary>
        private bool _onlyLocally = false;
        /// <summary>
        /// Null until SetRequestParams is called, so wrappers built before that get null request
        /// params.
        /// </summary>
        private InstanceActionExecution _requestParams;
        
        /// <summary>
        /// Every field must be assigned before SetInstance and SetCurrentUser run, because both
        /// read _objectController, _onlyLocally, _coId and the other collaborators. At this point
        /// _onlyLocally is false and _requestParams is null, so the initial record gets neither.
        /// </summary>
        public JsPlasticineWrapper(IJsPermissionsLogic permissionsLogic, JsModelWrapperCreator jsModelWrapperCreator,
            IJsInstanceWrapperCreator jsInstanceWrapperCreator, ICustomInstanceController instanceController,
            ICustomInstanceConditionFactory instanceConditionFactory, ICustomObjectController objectController,
            ICustomViewController viewController, ICustomFilterController filterController,
            ICustomFieldController fieldController, FieldsCalculationHelper fieldsCalculationHelper,
            ILocationProvider locationProvider, IL10NProvider l10NProvider, 
            IInstanceViewsLogic instanceViewsLogic, IServerTimeProviderReadOnly serverTimeProvider,
            IJsInstanceWrapper instanceWrapper, JsCurrentUser currentUser, JsPlasticineResponseWrapper responseWrapper,
            JsPlasticineActionsWrapper actionsWrapper, int coId, int viewId, 
            Func<string, string> qrBarcodeScannerFunc, Func<int, int, bool> signatureFunc, 
            Func<double, double, string, IJsCoordinates> askActualCoordinatesFunc, 
            Action<string> requireScriptAction, Func<IList<ICustomFieldReferenceData>, IdsPair> openPickRecordDialogFunc,
            Func<string, string, IList<KeyValuePair<string, object>>, object> openListDialogFunc,
            Func<int, int, CustomInstance, CustomActionResult> openFormAndWaitResultFunc,
            ICryptoService cryptoService, IJsEnvironmentBuilder jsEnvironmentBuilder, IJsEnvironment js)
        {
            _permissionsLogic = permissionsLogic;
            _jsModelWrapperCreator = jsModelWrapperCreator;
            _jsInstanceWrapperCreator = jsInstanceWrapperCreator;
            _instanceController = instanceController;
            _instanceConditionFactory = instanceConditionFactory;
            _objectController = objectController;
            _viewController = viewController;
            _filterController = filterController;
            _fieldController = fieldController;
            _fieldsCalculationHelper = fieldsCalculationHelper;
            _locationProvider = locationProvider;
            _l10NProvider = l10NProvider;
            _instanceViewsLogic = instanceViewsLogic;
            _serverTimeProvider = serverTimeProvider;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _coId = coId;
            _viewId = viewId;

            SetInstance(instanceWrapper);
            SetCurrentUser(currentUser);


            // The log is created here, while the response and the actions wrapper come from the
            // caller.
            log = new JsPlasticineLogWrapper();
            response = responseWrapper;
            actions = actionsWrapper;
            // utils and uiUtils receive the same controllers as this class, plus the UI callbacks
            // (scanner, signature, dialogs, coordinates) that they invoke on the script's behalf.
            utils = new JsPlasticineUtilsWrapper(objectController, instanceController, fieldController, js,
                qrBarcodeScannerFunc, signatureFunc, requireScriptAction, openListDialogFunc);
            uiUtils = new JsPlasticineUiUtilsWrapper(js, l10NProvider, objectController, viewController, fieldController, 
                instanceController, permissionsLogic, jsInstanceWrapperCreator, fieldsCalculationHelper,
                askActualCoordinatesFunc, openPickRecordDialogFunc, openFormAndWaitResultFunc);
            encryptor = new JsPlasticineEncryptor(cryptoService);
        }

        /// <summary>
        /// Does not rebuild currentUser, which captured the old id; call SetCurrentUser afterwards
        /// if the user wrapper must use the new one.
        /// </summary>
        public void SetCoId(int coId)
        {
            _coId = coId;
        }

        /// <summary>
        /// An empty wrapper is treated like null. Reapplying the stored request params means a
        /// record replaced after SetRequestParams still carries them.
        /// </summary>
        public void SetInstance(IJsInstanceWrapper instanceWrapper)
        {
            record = instanceWrapper != null && !instanceWrapper.IsEmpty() ? 
                new JsPlasticineRecordWrapper(_objectController, instanceWrapper, _onlyLocally) : null;
            record?.SetRequestParamsIfNeed(_requestParams);
        }

        /// <summary>
        /// Unlike SetInstance, the parent record does not receive the stored request params.
        /// </summary>
        public void SetParent(IJsInstanceWrapper instanceWrapper)
        {
            parentRecord = instanceWrapper != null && !instanceWrapper.IsEmpty() ? 
                new JsPlasticineRecordWrapper(_objectController, instanceWrapper, _onlyLocally) : null;
        }

        /// <summary>
        /// Stores the given wrapper as is; neither the local-only mode nor the request params are
        /// applied to it.
        /// </summary>
        public void SetParent(JsPlasticineRecordWrapper parentRecord)
        {
            this.parentRecord = parentRecord;
        }
        
        /// <summary>
        /// A null user clears currentUser; otherwise the new wrapper captures _coId as it is at
        /// this call.
        /// </summary>
        public void SetCurrentUser(JsCurrentUser? user)
        {
            currentUser = user != null ? new JsPlasticineUserWrapper(_permissionsLogic, _objectController,
                _jsInstanceWrapperCreator, _locationProvider, user, _coId) : null;
        }

        /// <summary>
        /// Switches the current record immediately and every record or model wrapper created later.
        /// parentRecord and currentUser are left as they are.
        /// </summary>
        public void OnlyLocally()
        {
            _onlyLocally = true;
            record?.OnlyLocally();
        }
        
        /// <summary>
        /// Returns null when no object has this id; otherwise the model wrapper carries the current
        /// request params and user.
        /// </summary>
        public JsPlasticineModelWrapper getModel(int id)
        {
            var modelWrapper = GetModelBy(id);
            return modelWrapper != null ? WrapToJsPlasticine(modelWrapper) : null;
        }

        /// <summary>
        /// Passes currentUser and _onlyLocally as they are at this call, so a later SetCurrentUser
        /// or OnlyLocally does not reach models already handed out.
        /// </summary>
        private JsPlasticineModelWrapper WrapToJsPlasticine(JsModelWrapper modelWrapper)
        {
            return new JsPlasticineModelWrapper(modelWrapper, currentUser, _objectController, _instanceController,
                _instanceConditionFactory, _jsInstanceWrapperCreator, _fieldController, _fieldsCalculationHelper,
                _serverTimeProvider, _instanceViewsLogic, _onlyLocally);
        }

        public JsPlasticineModelWrapper getModel(string alias)
        {
            var modelWrapper = GetModelBy(alias);
            return modelWrapper != null ? WrapToJsPlasticine(modelWrapper) : null;
        }

        /// <summary>
        /// Builds a new request wrapper on each call, capturing record, parentRecord, _coId,
        /// ui_params and the request params at that moment.
        /// </summary>
        public JsPlasticineRequestWrapper getRequest()
        {
            return new JsPlasticineRequestWrapper(_objectController, _viewController, _fieldController, _filterController, 
                record, parentRecord, _coId, _viewId)
            {
                ui_params = ui_params,
                RequestParams =  _requestParams
            };
        }

        public object getResponse()
        {
            return response;
        }

        /// <summary>
        /// Calls func once per record in enumeration order; the values func returns are discarded.
        /// </summary>
        public void iterEach(IEnumerable<object> records, Func<object, object> func)
        {
            foreach (var record in records)
            {
                func(record);
            }
        }
        
        public void iterEach(IEnumerable<object> records, int batchSize, Func<object, object> func)
        {
            iterEach(records, func);
        }
        
        /// <summary>
        /// Runs the query once and iterates its result, cast to IEnumerable&lt;object&gt;.
        /// </summary>
        public void iterEach(JSPlasticineQuery query, Func<object, object> func)
        {
            var records = query.Run() as IEnumerable<object>;
            iterEach(records, func);
        }
        
        public void iterEach(JSPlasticineQuery query, int batchSize, Func<object, object> func)
        {
            iterEach(query, func);
        }
        
        /// <summary>
        /// ToArray runs func on every record before anything is returned, and the resulting array
        /// is converted to a JS value by JsEngineHelper.
        /// </summary>
        public JsValue iterMap(IEnumerable<object> records, Func<object, object> func)
        {
            return JsEngineHelper.JsValueFromObject(records.Select(func.Invoke).ToArray());
        }
        
        public JsValue iterMap(IEnumerable<object> records, int batchSize, Func<object, object> func)
        {
            return iterMap(records, func);
        }
        
        /// <summary>
        /// Runs the query once and maps its result exactly as the enumerable overload does.
        /// </summary>
        public JsValue iterMap(JSPlasticineQuery query, Func<object, object> func)
        {
            var records = query.Run() as IEnumerable<object>;
            return iterMap(records, func);
        }
        
        public JsValue iterMap(JSPlasticineQuery query, int batchSize, Func<object, object> func)
        {
            return iterMap(query, func);
        }

        public void SetRequestParams(InstanceActionExecution requestParams)
        {
            _requestParams = requestParams;
            record?.SetRequestParamsIfNeed(_requestParams);

            if (@this is JSUiFormObject formObject)
            {
                formObject.SetRelatedField(requestParams.RelatedField);
            }
        }

        /// <summary>
        /// Same as passing no options, so an untranslated key falls back to the key itself.
        /// </summary>
        public string translate(string key)
        {
            return translate(key, null);
        }

        /// <summary>
        /// Looks up the object aliased "static_translation". If it exists, the key is resolved
        /// against that object's id, falling back to defaultValue or the key. For example,
        /// translate("greeting", {defaultValue: "Hi"}) returns "Hi" when that object is absent, and
        /// translate("greeting") returns "greeting".
        /// </summary>
        public string translate(string key, ExpandoObject? options)
        {
            string? defaultValue = GetDefaultTranslationValueFrom(options);
            var staticTranslation = _objectController.GetCustomObjectBy("static_translation");
            if(staticTranslation != null)
                return _l10NProvider.GetStringFor(staticTranslation.Id, key, defaultValue ?? key);
            return defaultValue ?? key;
        }
        
        /// <summary>
        /// Always returns an empty dictionary converted to a JS value.
        /// </summary>
        public JsValue getParams()
        {
            return JsEngineHelper.JsValueFromObject(new Dictionary<string, object>());
        }
        
        public object getRecord(object model, int ciId)
        {
            return getRecord(model, ciId, new ExpandoObject());
        }

        /// <summary>
        /// model is first tried as an alias using its string form and then as a numeric id. For
        /// example, 12 is looked up as alias "12" before id 12. An unknown model returns undefined.
        /// </summary>
        public object getRecord(object model, int ciId, ExpandoObject options)
        {
            CustomObject? customObject = _objectController.GetCustomObjectBy($"{model}");
            customObject ??= _objectController.GetCustomObjectBy($"{model}".ToNumeric());
            if (customObject == null)
                return JsEngineHelper.JsUndefined;

            // The ExpandoObject is copied into a dictionary so the IsTrue extension can read the
            // option keys.
            var optionsAsDictionary = new Dictionary<string, object>(options);
            // force_load syncs this single instance before the local lookup, so the lookup reads a
            // freshly synced copy.
            if (optionsAsDictionary.IsTrue(ForceLoadKey))
            {
                _instanceController.SyncInstancesForSync(ciId.ToList(), customObject.Id, 1);
            }
            
            // A record missing locally triggers one sync of just that id followed by a second
            // lookup; with force_load this can mean two syncs.
            CustomInstance? customInstance = _instanceController.GetInstanceBy(customObject.Id, ciId);
            if (customInstance == null)
            {
                _instanceController.SyncInstancesForSync(ciId.ToList(), customObject.Id, 1);
                customInstance = _instanceController.GetInstanceBy(customObject.Id, ciId);
            }

            // A record still missing after the sync returns undefined, with or without force_load.
            if (customInstance == null)
                return JsEngineHelper.JsUndefined;

            // load_extra_fields only makes sure referenced records are present locally; it does
            // not change the fields of the returned wrapper.
            if (optionsAsDictionary.IsTrue(LoadExtraFieldsKey))
            {
                LoadExtraFields(customInstance);
            }
            // The returned record wrapper respects _onlyLocally, but no request params are set on
            // it here, unlike the record stored by SetInstance.
            var instanceWrapper = BuildJsInstanceWrapper(customInstance);
            return new JsPlasticineRecordWrapper(_objectController, instanceWrapper, _onlyLocally);
        }
        
        private JsModelWrapper? GetModelBy(string alias)
        {
            var customObject = _objectController.GetCustomObjectBy(alias);
            return customObject != null ? WrapToJs(customObject) : null;
        }

        /// <summary>
        /// Each call gets a fresh model wrapper from the creator and copies the alias, the id and
        /// the current request params into it.
        /// </summary>
        private JsModelWrapper WrapToJs(CustomObject co)
        {
            var modelWrapper = _jsModelWrapperCreator.Create();
            modelWrapper.alias = co.Alias;
            modelWrapper.id = co.Id;
            modelWrapper.SetRequestParams(_requestParams);
            return modelWrapper;
        }
        
        private JsModelWrapper? GetModelBy(int id)
        {
            var customObject = _objectController.GetCustomObjectBy(id);
            return customObject != null ? WrapToJs(customObject) : null;
        }
        
        /// <summary>
        /// Returns null without options or without a defaultValue key. A defaultValue of null
        /// formats to an empty string, which translate then uses as the fallback instead of the
        /// key.
        /// </summary>
        private string GetDefaultTranslationValueFrom(ExpandoObject? options)
        {
            if(options == null)
                return null;
            var optionsAsDictionary = new Dictionary<string, object>(options);
            if (optionsAsDictionary.TryGetValue(DefaultValueKey, out object value))
            {
                return $"{value}";
            }
            return null;
        }


        /// <summary>
        /// Keeps only reference, reference-to-list and global reference fields of the instance's
        /// object, and treats a null field list as empty. Each case checks both the interface and
        /// FieldType, so a field whose interface and type disagree is skipped.
        /// </summary>
        private void LoadExtraFields(CustomInstance instance)
        {
            var objectFields = _fieldController.GetModel().GetCustomFields(instance.CoId)
                ?.Where(x => x.FieldType == CustomFieldType.FieldTypeReference
                    || x.FieldType == CustomFieldType.FieldTypeReferenceToList
                    || x.FieldType == CustomFieldType.FieldTypeGlobalReference)?
                .ToList();
            if (objectFields == null)
                objectFields = new();

            foreach (ICustomField field in objectFields)
            {
                switch (field)
                {
                    case ICustomFieldReference refField 
                        when field.FieldType == CustomFieldType.FieldTypeReference:
                        LoadExtraFieldsFor(instance, refField);
                        break;
                    case ICustomFieldReferenceToList rtlField 
                        when field.FieldType == CustomFieldType.FieldTypeReferenceToList:
                        LoadExtraFieldsFor(instance, rtlField);
                        break;
                    case ICustomFieldGlobalReference globalReference 
                        when field.FieldType == CustomFieldType.FieldTypeGlobalReference:
                        LoadExtraFieldsFor(instance, globalReference);
                        break;
                }
            }
        }

        /// <summary>
        /// The target id comes from DefaultValue.Id first, then from Value parsed as a number, then
        /// 0. Only negative ids are skipped. For example, a Value of "15" with no default looks up
        /// instance 15 in ReferenceCoId and syncs it when it is absent.
        /// </summary>
        private void LoadExtraFieldsFor(CustomInstance instance, ICustomFieldReference refField)
        {
            var dynParam = instance.DynamicParams.FirstOrDefault(x => x.Id == refField.Id);
            int val = dynParam?.DefaultValue?.Id ?? 
                      dynParam?.Value?.ToNumeric() ?? 0;
            if (val < 0)
                return;
            var customInstance = _instanceController.GetInstanceBy(refField.ReferenceCoId, val);
            if (customInstance == null)
                _instanceController.SyncInstancesForSync(val.ToList(), refField.ReferenceCoId, 1);
        }

        /// <summary>
        /// Ids come from DefaultValues when present, otherwise from Value parsed as a numeric
        /// array. Zeros are dropped and only ids not found locally are synced, in one call. For
        /// example, ids [3, 0, 7] with 3 stored locally syncs [7] with a count of 1.
        /// </summary>
        private void LoadExtraFieldsFor(CustomInstance instance, ICustomFieldReferenceToList rtlField)
        {
            var dynParam = instance.DynamicParams.FirstOrDefault(x => x.Id == rtlField.Id);
            var allIds = (dynParam?.DefaultValues == null ? 
                    dynParam?.Value?.ToNumericArray()?.ToList() : 
                    dynParam?.DefaultValues?.Select(x => x.Id).ToList()) ?? 
                new List<int>();

            var ids = allIds.Where(y => y != 0).ToList();
            if (ids.Count > 0)
            {
                var foundedInstances = 
                    _instanceController.GetSpecifiedInstances(ids, rtlField.ReferenceCoId)?.ToList()
                        ?.Select(x => x.Id).ToList()
                    ?? new List<int>();
                // Except also removes duplicate ids, so a reference listed twice is requested only
                // once.
                var instancesIdsToLoad = ids.Except(foundedInstances).ToList();
                
                if(instancesIdsToLoad.Count > 0)
                    _instanceController.SyncInstancesForSync(instancesIdsToLoad, rtlField.ReferenceCoId, instancesIdsToLoad.Count);
            }
        }
        
        /// <summary>
        /// The target comes from DefaultValue's CoId and Id when set, otherwise from Value
        /// deserialized as JSON into a GlobalReferenceValue. Its Model is used as the object id for
        /// lookup and sync. No value or a negative Id stops here.
        /// </summary>
        private void LoadExtraFieldsFor(CustomInstance instance, ICustomFieldGlobalReference field)
        {
            var dynParam = instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
            GlobalReferenceValue? guid = null;
            if (dynParam?.DefaultValue != null)
            {
                guid = new GlobalReferenceValue(dynParam.DefaultValue.CoId, dynParam.DefaultValue.Id);
            }
            else if (!string.IsNullOrEmpty(dynParam?.Value))
            {
                guid = JsonConvert.DeserializeObject<GlobalReferenceValue>(dynParam.Value ?? string.Empty);
            }
            if (guid == null || guid.Id < 0)
                return;

            var foundedInstance = _instanceController.GetInstanceBy(guid.Model, guid.Id);
            if(foundedInstance == null)
                _instanceController.SyncInstancesForSync(guid.Id.ToList(), guid.Model, 1);
        }
        
        /// <summary>
        /// Copies the object, instance and parent ids, then computes fields inside a temporary
        /// environment built for the instance's object, which is disposed once the fields exist.
        /// </summary>
        private IJsInstanceWrapper BuildJsInstanceWrapper(CustomInstance localInstance)
        {
            var instanceWrapper = _jsInstanceWrapperCreator.Create();
            instanceWrapper.objectId = localInstance.CoId;
            instanceWrapper.instanceId = localInstance.Id;
            instanceWrapper.parentObjectId = localInstance.ParentCoId;
            instanceWrapper.parentInstanceId = localInstance.ParentCiId;
            var js = BuildTinyJsEnvironment(localInstance.CoId);
            instanceWrapper.fields = BuildFields(js, localInstance.CoId, localInstance.DynamicParams);
            js.Dispose();
            return instanceWrapper;
        }
        
        /// <summary>
        /// Builds a new environment on each call from an empty configuration that sets only the
        /// object id, used so field visibility, required and read-only rules can be evaluated for
        /// that object.
        /// </summary>
        private IJsEnvironment BuildTinyJsEnvironment(int coId)
        {
            return _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder
                .GetEmptyConfiguration().SetCustomObjectId(coId));
        }
                
        /// <summary>
        /// Produces one entry per field of the object, in the order the controller returns them,
        /// each matched by id to its dynamic param, or null when none matches. The required, hidden
        /// and read-only checks run against the given environment. The name is localized under
        /// "fields.{id}.name", so field 42 uses "fields.42.name" with the field's Name as fallback.
        /// multiselect is false for any field that is not an ICustomFieldArray.
        /// </summary>
        private IJsFieldData[] BuildFields(IJsEnvironment js, int coId, 
            IList<CustomDynamicParam> dynamicParams)
        {
            return (_fieldController.GetCustomFields(coId) ?? new List<ICustomField>())
                .Select(field => new
                {
                    field,
                    dynParam = dynamicParams?.FirstOrDefault(x => x.Id == field.Id)
                })
                .Select(a => new JsFieldData
                {
                    value = _fieldsCalculationHelper.CalculateValueStr(a.field, null, a.dynParam),
                    visibleValue = _fieldsCalculationHelper.CalculateVisibleValue(a.field, null, a.dynParam),
                    alias = a.field.Alias,
                    id = a.field.Id,
                    type = a.field.FieldType,
                    subType = _fieldsCalculationHelper.GetSubType(a.field),
                    isRequired = _fieldsCalculationHelper.CalculatesRequired(js, a.field),
                    isVisible = !_fieldsCalculationHelper.CalculatesHidden(js, a.field),
                    isEnabled = !_fieldsCalculationHelper.CalculatesReadOnly(js, a.field),
                    options = _fieldsCalculationHelper.ConstructOptions(a.field),
                    fieldOptions = a.field.FieldOptions,
                    multiselect = (a.field as ICustomFieldArray)?.Multiselect ?? false,
                    name = _l10NProvider.GetStringFor(coId, $"fields.{a.field.Id}.name", a.field.Name)
                }).Cast<IJsFieldData>().ToArray();
        }
    }
}
