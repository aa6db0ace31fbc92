/*
 * Exposes one custom object, chosen by id, to scripts as a model with lowercase members for
 * building, creating, finding, bulk creating, updating and deleting its instances, and for reading
 * field names. Single-instance creation first runs PrepareJs, which builds a fresh JS environment
 * for the object in the create action. It then runs Build, which makes a local instance, writes
 * one value holder per cached field, re-reads the instance and wraps it. Parameters passed to
 * SetRequestParams supply the parent and view ids that Build copies onto the wrapper. Mass
 * operations call the instance controller item by item, collect failure messages into a MassResult
 * and report touched instances through the optional callback.
 */
using Zenralix.Implementations.Components.JsEnvironments.Standard.Beans;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.TimeProviders;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsModelWrapper
    {
        /// <summary>
        /// Used when a caller passes a null locale, and as the locale of the fallback lookup in
        /// getFieldName and getFieldNameById.
        /// </summary>
        private const string DefaultLocale = "en";

        private readonly ICustomInstanceController _instanceController;
        private readonly ICacheLogic _fieldCacheLogic;
        private readonly IL10NProvider _l10NProvider;
        private readonly IJsInstanceWrapperCreator _instanceWrapperCreator;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly FieldsCalculationHelper _fieldsCalculationHelper;
        private readonly IJsEnvironmentBuilder _jsBuilder;
        /// <summary>
        /// Stays null until build, create or createLocally runs PrepareJs; find then reuses
        /// whatever environment the last PrepareJs left, or none.
        /// </summary>
        private IJsEnvironment? _js;
        /// <summary>
        /// Supplies parent object, parent instance, parent field and view ids to Build; any of them
        /// becomes 0 while this is null.
        /// </summary>
        private InstanceActionExecution? _requestParams;

        /// <summary>
        /// Called with (object id, instance id) after an instance is created, deleted or saved.
        /// </summary>
        private Action<int, int>? OnInstanceChanged { get; set; }

        #region For usage inside JS environment

        /// <summary>
        /// Object id that every field-cache lookup and controller call in this class is scoped to,
        /// so it has to be set before any other member is used.
        /// </summary>
        public int id { get; set; }
        
        public string? @alias { get; set; }

        /// <summary>
        /// Passes saveToDb false, so the instance is only built and wrapped; the create overloads
        /// and createLocally pass true and so behave the same way.
        /// </summary>
        public IJsInstanceWrapper build(ExpandoObject param)
        {
            PrepareJs();
            return Build(param, false);
        }

        public IJsInstanceWrapper create(ExpandoObject param)
        {
            PrepareJs();
            return Build(param, true);
        }

        public IJsInstanceWrapper create(IDictionary<string, object> param)
        {
            PrepareJs();
            return Build(param, true);
        }

        public IJsInstanceWrapper createLocally(ExpandoObject param)
        {
            PrepareJs();
            return Build(param, true);
        }

        /// <summary>
        /// Returns null when no cached field of this object has the given id.
        /// </summary>
        public string? getFieldAliasById(int fieldId)
        {
            return _fieldCacheLogic
                      .GetFieldsBy(id)
                      .FirstOrDefault(x => x.Id == fieldId)?
                      .Alias;
        }

        /// <summary>
        /// Expects "fields" as a list of aliases and "values" as rows matched to them by position.
        /// For example, fields ["a","b"] with values [["1","2"],["3"]] makes two instances, and the
        /// second one gets only a = "3".
        /// </summary>
        public MassResult massCreate(ExpandoObject param)
        {
            var time1 = _serverTimeProvider.CurrentTime;

            // ExpandoObject implements IDictionary<string, object?>, so its members can be copied
            // into a dictionary for lookup by key.
            var paramsDict = new Dictionary<string, object?>(param);

            if (!IsMassArgsValid(paramsDict))
            {
                return MassResult.Error("invalid arguments");
            }

            var aliases = ParseFieldAliases(paramsDict);
            var arrOfValues = ParseFieldValues(paramsDict);
            var exceptions = new List<string>();

            // Each row is handled on its own, so a failed row doesn't stop the rows after it.
            foreach (var values in arrOfValues)
            {
                var instance = _instanceController
                            .CreateLocalInstance(id, 0, 0, 0, true);

                var holders = CreateFields(aliases, values);

                _instanceController
                            .SetCustomFieldsValues(id, instance.CiId, holders);

                // Re-read so that CreateInstanceSync receives the instance with the values that
                // were just set.
                instance = _instanceController
                            .GetInstanceBy(id, instance.Id);

                var result = _instanceController
                            .CreateInstanceSync(instance);

                // Fires before the status check, so failed rows are reported as changed as well.
                OnInstanceChanged?.Invoke(id, instance.Id);

                // A server-not-available status is not counted as an error.
                if (result.Status != ResourceAccess.StatusSuccess && result.Status != ResourceAccess.StatusServerNotAvailable)
                {
                    var err = string.IsNullOrEmpty(result.ErrorMessage) ? "Unknown error" : result.ErrorMessage;
                    exceptions.Add(err);
                }
            }

            var time2 = _serverTimeProvider.CurrentTime;
            // The elapsed time is reported only when every item succeeded; otherwise it is -1.
            var totalTime = exceptions.Count == 0 ? (float)(time2 - time1).TotalMilliseconds : -1;

            return new MassResult(exceptions.Count == 0, exceptions.Count > 0 ? string.Join("\n", exceptions) : null, totalTime);
        }

        public IJsInstanceWrapper[] find()
        {
            return find(new ExpandoObject());
        }

        public IJsInstanceWrapper[] find(ExpandoObject param)
        {
            var paramsDict = new Dictionary<string, object?>(param);

            // Throws on the first key that is not a field alias, before any query runs; an empty
            // parameter set passes this check.
            CheckSearchParams(paramsDict);

            return _instanceController
                    .Find(id, paramsDict)
                    .Select(x => BuildJsInstanceWrapper(x))
                    .ToArray();
        }

        public MassResult massDelete()
        {
            return massDelete(new ExpandoObject());
        }

        /// <summary>
        /// Unlike find, the filter keys are not checked against field aliases here.
        /// </summary>
        public MassResult massDelete(ExpandoObject param)
        {
            var time1 = _serverTimeProvider.CurrentTime;

            var paramsDict = new Dictionary<string, object?>(param);

            var instances = _instanceController
                            .Find(id, paramsDict);

            // ToList forces every delete to run at this point, so the timing below covers all of
            // them.
            var exceptions = instances.Select(instance => _instanceController
                                                               .DeleteInstanceSync(instance))
                                      .Where(result => result.Status != ResourceAccess.StatusSuccess &&
                                                       result.Status != ResourceAccess.StatusServerNotAvailable)
                                      .Select(result => string.IsNullOrEmpty(result.ErrorMessage) ? "Unknown error" : result.ErrorMessage)
                                      .ToList();

            var time2 = _serverTimeProvider.CurrentTime;
            var totalTime = exceptions.Count == 0 ? (float)(time2 - time1).TotalMilliseconds : -1;

            // Notifies every instance that was found, including those whose delete failed.
            foreach (var instance in instances)
            {
                OnInstanceChanged?.Invoke(id, instance.Id);
            }

            return new MassResult(exceptions.Count == 0, exceptions.Count > 0 ? string.Join("\n", exceptions) : null, totalTime);
        }

        public void massUpdate(ExpandoObject param)
        {
            massUpdate(param, new ExpandoObject());
        }

        /// <summary>
        /// Returns nothing and ignores update results. Each instance's holders come from its own
        /// stored params, and any entry in param whose key matches a field alias replaces that
        /// field's value.
        /// </summary>
        public void massUpdate(ExpandoObject param, ExpandoObject condition)
        {
            var paramsDict = new Dictionary<string, object?>(param);
            var conditionParamsDict = new Dictionary<string, object?>(condition);

            var instances = _instanceController.Find(id, conditionParamsDict);
            
            foreach (var instance in instances)
            {
                _instanceController.UpdateInstanceSync(instance.Id
                                                       , id
                                                       , BuildFieldHolders(instance.DynamicParams, paramsDict));
            }
        }

        public string? getFieldName(string fieldAlias, string locale)
        {
            var field = _fieldCacheLogic.GetFieldsBy(id).FirstOrDefault(x => Equals(x.Alias, fieldAlias));

            // Looks up the translation for the requested locale and falls back to the
            // default-locale translation, then to field.Name. For example, with "de" missing and
            // "en" present, the "en" text is returned. The fallback lookup is evaluated on every
            // call.
            return field == null ? null : _l10NProvider.GetStringFor(id, $"fields.{field.Id}.name", locale ?? DefaultLocale, _l10NProvider.GetStringFor(id, $"fields.{field.Id}.name", DefaultLocale, field.Name));
        }

        public string? getFieldName(string fieldAlias)
        {
            return getFieldName(fieldAlias, DefaultLocale);
        }

        public string? getFieldNameById(int fieldId, string locale)
        {
            var field = _fieldCacheLogic.GetFieldsBy(id).FirstOrDefault(x => x.Id == fieldId);

            return field == null ? null : _l10NProvider.GetStringFor(id, $"fields.{field.Id}.name", locale ?? DefaultLocale, _l10NProvider.GetStringFor(id, $"fields.{field.Id}.name", DefaultLocale, field.Name));
        }

        public string? getFieldNameById(int fieldId)
        {
            return getFieldNameById(fieldId, DefaultLocale);
        }

        #endregion

        #region For usage outside JS environment

        /// <summary>
        /// Has to be called before build or create for the parent and view ids to reach the new
        /// wrapper.
        /// </summary>
        internal void SetRequestParams(InstanceActionExecution? requestParams)
        {
            _requestParams = requestParams;
        }

        /// <summary>
        /// Создает новый инстанс в js с целью дальнейшего выполнения
        /// пользовательского action
        /// </summary>
        private void PrepareJs()
        {
            var builderConfiguration = _jsBuilder.GetEmptyConfiguration()
                                                 .SetCustomObjectId(id);
            // Replaces any earlier environment; BuildJsInstanceWrapper and BuildFields then use
            // this one for SetInstance and for the required, hidden and read-only checks.
            _js = _jsBuilder.Build(builderConfiguration);
            _js.SetAction("create");
        }

        #endregion

        /// <summary>
        /// Leaves every injected dependency null, and readonly fields can't be assigned later, so
        /// only id and alias hold meaningful state on such an object.
        /// </summary>
        public JsModelWrapper()
        {
        }

        public JsModelWrapper(
            IJsInstanceWrapperCreator? instanceWrapperCreator,
            ICustomInstanceController? instanceController,
            ICacheLogic? fieldCacheLogic,
            IL10NProvider? l10NProvider,
            IRemoteSettingsController? remoteSettingsController,
            IServerTimeProviderReadOnly? serverTimeProvider,
            Action<int, int>? onInstanceChanged,
            IJsEnvironmentBuilder jsBuilder)
        {
            _instanceWrapperCreator = instanceWrapperCreator;
            _instanceController = instanceController;
            _fieldCacheLogic = fieldCacheLogic;
            _l10NProvider = l10NProvider;
            _serverTimeProvider = serverTimeProvider;
            OnInstanceChanged = onInstanceChanged;
            _jsBuilder = jsBuilder;

            // The settings controller is passed only to this helper and is not kept by the wrapper
            // itself.
            _fieldsCalculationHelper = new FieldsCalculationHelper(instanceController, fieldCacheLogic, remoteSettingsController, l10NProvider);
        }

        private IJsInstanceWrapper BuildJsInstanceWrapper(CustomInstance localInstance)
        {
            var result = _instanceWrapperCreator.Create();
            result.objectId = localInstance.CoId;
            result.instanceId = localInstance.Id;
            result.parentObjectId = localInstance.ParentCoId;
            result.parentInstanceId = localInstance.ParentCiId;
            // Registered on the environment before BuildFields, so the required, hidden and
            // read-only checks that receive _js run with this wrapper already set.
            _js?.SetInstance(result);
            result.fields = BuildFields(localInstance);
            return result;
        }

        /// <summary>
        /// Produces one entry per cached field of the object, in cache order, whether or not the
        /// instance has a stored param for it.
        /// </summary>
        private IJsFieldData[] BuildFields(CustomInstance? instance)
        {
            return _fieldCacheLogic
                                .GetFieldsBy(id)
                                .Select(field => new { field, dynParam = instance?.DynamicParams?.FirstOrDefault(x => x.Id == field.Id) })!
                                .Select((a) => new JsFieldData
                                {
                                    coId = id,
                                    ciId = instance?.CiId ?? 0,
                                    value = _fieldsCalculationHelper.CalculateValueStr(a.field, null, a.dynParam),
                                    visibleValue = _fieldsCalculationHelper.CalculateVisibleValue(a.field, null, a.dynParam, false),
                                    alias = a.field.Alias,
                                    id = a.field.Id,
                                    type = a.field.FieldType,
                                    subType = _fieldsCalculationHelper.GetSubType(a.field),
                                    isRequired = _fieldsCalculationHelper.CalculatesRequired(_js, a.field),
                                    isVisible = !_fieldsCalculationHelper.CalculatesHidden(_js, a.field),
                                    isEnabled = !_fieldsCalculationHelper.CalculatesReadOnly(_js, a.field),
                                    options = _fieldsCalculationHelper.ConstructOptions(a.field),
                                    fieldOptions = a.field.FieldOptions,
                                    multiselect = (a.field as ICustomFieldArray)?.Multiselect ?? false,
                                    name = _l10NProvider.GetStringFor(id, $"fields.{a.field.Id}.name", a.field.Name)
                                })
                                .Cast<IJsFieldData>()
                                .ToArray();
        }

        private bool IsMassArgsValid(IDictionary<string, object?> args)
        {
            // Both keys must be present; the parsers below index them directly and would throw on
            // a missing key.
            if (args.Count == 0 || !args.ContainsKey("fields") || !args.ContainsKey("values"))
            {
                return false;
            }

            var fieldAliases = ParseFieldAliases(args);
            if (fieldAliases == null || fieldAliases.Length == 0)
            {
                return false;
            }

            // A row that is not an object array throws an InvalidCastException while parsing
            // instead of making the arguments invalid.
            var fieldValues = ParseFieldValues(args);
            if (fieldValues == null || IsEmpty(fieldValues))
            {
                return false;
            }

            return true;
        }

        private string[]? ParseFieldAliases(IDictionary<string, object?>? args)
        {
            var values = (System.Collections.IEnumerable?)args?["fields"];

            // Each alias is converted with ToString, so non-string entries become their text form.
            return values?.Cast<object>().Select(x => x.ToString()!).ToArray();
        }

        private string?[][]? ParseFieldValues(IDictionary<string, object?>? args)
        {
            var enumerable = (System.Collections.IEnumerable?)args?["values"];

            // The interpolation turns null into an empty string and any other value into its
            // ToString text.
            return enumerable?.Cast<object[]>().Select(x => x.Select(y => $"{y}").ToArray()).ToArray();
        }

        private bool IsEmpty(string?[][] array)
        {
            // True when every row is empty and also when there are no rows, because All on an
            // empty sequence returns true.
            return array.All(x => x!.Length == 0);
        }

        /// <summary>
        /// Value and visible value are both set to the raw text. Values past the last alias are
        /// ignored, and a repeated alias adds one holder for each occurrence.
        /// </summary>
        private IList<CustomFieldValueHolder> CreateFields(string[] aliases, string?[] values)
        {
            var result = new List<CustomFieldValueHolder>();

            var fields = _fieldCacheLogic.GetFieldsBy(id);

            // Values are taken by alias position; aliases beyond the end of a shorter row are
            // skipped.
            for (int i = 0; i < aliases.Length; ++i)
            {
                // Alias matching is exact and case-sensitive; an unknown alias is skipped without
                // an error.
                var field = fields.FirstOrDefault(x => Equals(x.Alias, aliases[i]));
                if (field != null && i < values.Length)
                {
                    result.Add(new CustomFieldValueHolder
                    {
                        DynParamId = field.Id,
                        FieldAlias = field.Alias,
                        FieldType = field.FieldType,
                        FieldValue = values[i],
                        FieldVisibleValue = values[i]!
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Yields one holder per cached field, so every field of the instance is written. Input
        /// keys that match no alias are ignored.
        /// </summary>
        private IList<CustomFieldValueHolder> BuildFieldHolders(IList<CustomDynamicParam>? dynamicParams, IDictionary<string, object?> inputParams)
        {
            return _fieldCacheLogic
                                .GetFieldsBy(id)
                                .Select(field => new { field, dynParam = dynamicParams?.FirstOrDefault(x => x.Id == field.Id) })!
                                .Select(a => new
                                    {
                                        a.field,
                                        a.dynParam,
                                        item = inputParams?.FirstOrDefault(x => x.Key.Equals(a.field.Alias))
                                    })!
                                .Select(a => new CustomFieldValueHolder()
                                {
                                    FieldValue = _fieldsCalculationHelper.CalculateValueStr(a.field, a.item?.Value, a.dynParam),
                                    FieldVisibleValue = _fieldsCalculationHelper.CalculateVisibleValue(a.field, a.item?.Value, a.dynParam, false),
                                    FieldAlias = a.field.Alias,
                                    DynParamId = a.field.Id,
                                    FieldType = a.field.FieldType
                                })
                                .ToList();
        }

        private IJsInstanceWrapper Build(ExpandoObject? param, bool saveToDb)
        {
            // A null param is treated as an empty set of inputs.
            var paramsDict = param == null ? new Dictionary<string, object?>() : new Dictionary<string, object?>(param);
            return Build(paramsDict, saveToDb);
        }

        private IJsInstanceWrapper Build(IDictionary<string, object?> inputParams, bool saveToDb)
        {
            // Parent ids come from the request parameters and are also passed to
            // CreateLocalInstance, so the new instance is created under that parent.
            var parentCoId = _requestParams?.ParentCoId ?? 0;
            var parentCiId = _requestParams?.ParentCiId ?? 0;
            var instanceLocal = _instanceController
                                                    .CreateLocalInstance(id, 0, parentCoId, parentCiId, false);

            var holders = BuildFieldHolders(instanceLocal.DynamicParams, inputParams);

            _instanceController.SetCustomFieldsValues(id, instanceLocal.CiId, holders);

            // Re-read by CiId so that the wrapper's fields reflect the values just written.
            instanceLocal = _instanceController.GetInstanceBy(id, instanceLocal.CiId);

            var result = BuildJsInstanceWrapper(instanceLocal);

            // Fills the parent ids from the request only when the stored instance has none, that
            // is, when they are 0.
            if (result.parentObjectId == 0)
            {
                result.parentObjectId = parentCoId;
            }

            if (result.parentInstanceId == 0)
            {
                result.parentInstanceId = parentCiId;
            }

            if (result.parentFieldId == 0)
            {
                result.parentFieldId = _requestParams?.ParentFieldId ?? 0;
            }
            
            // Always overwritten, unlike the parent ids above.
            result.viewId = _requestParams?.ViewId ?? 0;

            // The change callback fires only when saving reports no errors.
            if (saveToDb)
            {
                result.saveLocally(true);
                if (result.getErrors() == null)
                {
                    OnInstanceChanged?.Invoke(result.objectId, result.instanceId);
                }
            }

            return result;
        }

        /// <summary>
        /// Passes an empty dictionary and throws a plain Exception that names the first unmatched
        /// key.
        /// </summary>
        private void CheckSearchParams(Dictionary<string, object?> searchParams)
        {
            var fieldsAliases = _fieldCacheLogic.GetFieldsBy(id);

            foreach (var key in searchParams.Keys)
            {
                var field = fieldsAliases.FirstOrDefault(x => Equals(x.Alias, key));
                if (field == null)
                {
                    throw new Exception("Cannot find field by alias '" + key + "'");
                }
            }
        }
    }
}
