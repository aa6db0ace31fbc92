/*
 * Exposes one record instance to scripts run in the Jint engine, passing reads, writes,
 * validation, submission, saving and deletion on to the wrapped instance wrapper. The attributes
 * property and ToJson build the same shape: "__type" and "__inserted" keys plus each field value.
 * When the "id" field is empty they substitute the record Id, and they add "id" when no field has
 * that alias. The model is fetched from the object controller on first access and cached in
 * _model. Saving goes to local storage once the onlyLocally flag is set, either at construction or
 * later through OnlyLocally. Attachments become JsAttachment objects, optionally filtered by their
 * "version" field.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Jint;
using Jint.Native;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals.Converters;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsPlasticineRecordWrapper : IJsonSerializable
{
    /// <summary>
    /// One logger is shared by all instances and records fields that fail to copy in
    /// assignAttributes.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsPlasticineRecordWrapper>();

    // dependencies
    private readonly ICustomObjectController _objectController;

    // particular data
    private readonly IJsInstanceWrapper _instanceWrapper;

    // particular data
    private JsValue _model;

    // behaviors
    private bool _onlyLocally;


    /// <summary>
    /// -1 marks a record with no wrapped instance; ObjectId follows the same rule.
    /// </summary>
    public int Id => _instanceWrapper?.instanceId ?? -1;
    public int ObjectId => _instanceWrapper?.objectId ?? -1;

    public JsValue attributes
    {
        get
        {
            // Dictionary.Add throws ArgumentException if a field alias repeats a key already
            // present, including "__type" or "__inserted".
            var attributes = new Dictionary<string, object>
            {
                { "__type", _instanceWrapper.getModelAliasName() },
                { "__inserted", isPersisted() }
            };
            foreach (var fieldData in _instanceWrapper.fields ?? [])
            {
                // An "id" field whose value is null or "" interpolates to an empty string, so a
                // record with Id 42 exposes id 42 instead of a blank.
                var jsValue = fieldData.alias == "id" && string.IsNullOrEmpty($"{fieldData.value}")
                    ? (JsValue)Id
                    : ((object)fieldData.value).JsValueFromObject();
                attributes.Add(fieldData.alias, jsValue);
            }

            // Scripts therefore see an "id" key whether or not the instance has a field with that
            // alias.
            if (!attributes.ContainsKey("id")) attributes.Add("id", Id);
            return attributes.JsValueFromObject();
        }
    }

    /// <summary>
    /// Goes through GetModel, so the model is built once per wrapper.
    /// </summary>
    public JsValue model => GetModel();


    public JsPlasticineRecordWrapper(
        ICustomObjectController objectController,
        IJsInstanceWrapper instanceWrapper,
        bool onlyLocally)
    {
        _objectController = objectController;
        _instanceWrapper = instanceWrapper;
        _onlyLocally = onlyLocally;
    }


    public object getVisibleValue(string alias)
    {
        return _instanceWrapper?.getVisibleValueByField(alias);
    }

    public object getValue(string alias)
    {
        return _instanceWrapper?.getValueByField(alias);
    }

    public void setValue(string alias, JsValue value)
    {
        // The JS value is converted to a CLR object with ToObject before it reaches the object
        // overload.
        setValue(alias, value.ToObject());
    }

    public void setValue(string alias, object value)
    {
        // Does nothing when there is no wrapped instance.
        _instanceWrapper?.setValueToField(alias, value);
    }

    public object getPrevValue(string alias)
    {
        return _instanceWrapper.getOldValueByField(alias);
    }

    /// <summary>
    /// Each field of the source record is copied separately, so one failing field is logged and
    /// skipped while the rest are still copied; a null record or null field list copies nothing.
    /// </summary>
    public void assignAttributes(JsPlasticineRecordWrapper record)
    {
        if (record?._instanceWrapper?.fields == null) return;

        foreach (var field in record._instanceWrapper.fields)
            try
            {
                _instanceWrapper.setValueToField(field.alias, field.value);
            }
            catch (Exception e)
            {
                Logger.Error($"assignAttributes setValueToField({field.alias},{field.value})", e);
            }
    }

    public void assignAttributes(ExpandoObject param)
    {
        // ExpandoObject implements IDictionary<string, object>, so its members are copied into a
        // plain dictionary before iterating.
        var dict = new Dictionary<string, object>(param);
        foreach (var field in dict)
            try
            {
                _instanceWrapper.setValueToField(field.Key, field.Value);
            }
            catch (Exception e)
            {
                Logger.Error($"assignAttributes setValueToField({field.Key},{field.Value})", e);
            }
    }

    public IJsPlasticineFieldWrapper getField(string alias)
    {
        // Yields null when the field is not an IJsPlasticineFieldWrapper.
        return _instanceWrapper.getFieldByAlias(alias) as IJsPlasticineFieldWrapper;
    }

    /// <summary>
    /// Reports false when there is no wrapped instance; the alias overload behaves the same.
    /// </summary>
    public bool isChanged()
    {
        return _instanceWrapper?.isChanged() ?? false;
    }

    public bool isChanged(string alias)
    {
        return _instanceWrapper?.isChanged(alias) ?? false;
    }

    public bool isPersisted(object args)
    {
        // true - перманентная запись в базе, false - временная запись, для задач
        return _instanceWrapper.isPersisted();
    }

    public bool isPersisted()
    {
        // true - перманентная запись в базе, false - временная запись, для задач
        return _instanceWrapper.isPersisted();
    }

    public object validate()
    {
        // Returns whatever CheckFields reports, whereas submit gates on validateFields.
        return _instanceWrapper.CheckFields();
    }

    public bool submit()
    {
        return submit(true);
    }

    public bool submit(bool validate)
    {
        // With validate false submit runs without validation. Otherwise submit runs
        // only when validation passes.
        return (!validate || _instanceWrapper.validateFields()) && _instanceWrapper.submit();
    }

    public void save()
    {
        save(null);
    }

    /// <summary>
    /// The flag is read at call time, so a later OnlyLocally call redirects saves made after it.
    /// </summary>
    public void save(ExpandoObject param)
    {
        if (_onlyLocally)
        {
            _instanceWrapper.saveLocally();
            return;
        }

        _instanceWrapper.save();
    }

    public void SaveLocally()
    {
        _instanceWrapper.saveLocally();
    }

    /// <summary>
    /// The result wraps the instance returned by update with the same controller and flag; this
    /// wrapper stays bound to the old instance and keeps its own cached model.
    /// </summary>
    public JsPlasticineRecordWrapper update(ExpandoObject param)
    {
        var updatedInstance = _instanceWrapper.update(param);

        return new JsPlasticineRecordWrapper(
            _objectController,
            updatedInstance,
            _onlyLocally);
    }

    public void delete()
    {
        _instanceWrapper.delete();
    }

    public void OnlyLocally()
    {
        _onlyLocally = true;
    }

    /// <summary>
    /// Copies the parent link and view from the request; a missing ParentFieldId becomes 0 and a
    /// missing ViewId -1, and nothing changes when either side is null.
    /// </summary>
    internal void SetRequestParamsIfNeed(InstanceActionExecution requestParams)
    {
        if (requestParams == default || _instanceWrapper == default) return;
        _instanceWrapper.parentObjectId = requestParams.ParentCoId;
        _instanceWrapper.parentInstanceId = requestParams.ParentCiId;
        _instanceWrapper.parentFieldId = requestParams.ParentFieldId ?? 0;
        _instanceWrapper.viewId = requestParams.ViewId ?? -1;
    }

    public JsAttachment[] getAttachments()
    {
        // Returns an empty array when there is no wrapped instance.
        if (_instanceWrapper != default) return _instanceWrapper.getAttachments().Select(BuildJsAttachment).ToArray();
        return [];
    }

    public JsAttachment[] getAttachments(int version)
    {
        // Keeps only attachments whose "version" field matches the requested version, as decided
        // by IsSameVersion.
        if (_instanceWrapper != default)
            return _instanceWrapper.getAttachments().Where(x => IsSameVersion(x, version)).Select(BuildJsAttachment)
                .ToArray();
        return [];
    }


    // model
    public JsValue GetModel()
    {
        // JsValue.Undefined is a non-null value, so even a missing object is computed once and
        // then cached.
        return _model ?? (_model = CalculateModel());
    }

    private JsValue CalculateModel()
    {
        // Without a wrapped instance the lookup uses id -1, and a missing object yields Undefined.
        var customObject = _objectController.GetCustomObjectBy(_instanceWrapper?.objectId ?? -1);
        if (customObject == default) return JsValue.Undefined;
        // A JSON round trip turns the custom object into a plain string-keyed dictionary that
        // JsValueFromObject can convert.
        var serialized = JsonConvert.SerializeObject(customObject);
        var dynamic = JsonConvert.DeserializeObject<Dictionary<string, object>>(serialized);
        return dynamic.JsValueFromObject();
    }

    private static JsAttachment BuildJsAttachment(IJsInstanceWrapper instance)
    {
        // Each attachment gets its own new Engine.
        var jsInstance = new JsAttachment(new Engine());
        jsInstance.Set("id", ((object)instance.instanceId).JsValueFromObject());
        jsInstance.Set("__type", ((object)instance.getModelAliasName()).JsValueFromObject());
        jsInstance.Set("__inserted", ((object)instance.isPersisted()).JsValueFromObject());
        foreach (var field in instance.fields ?? [])
        {
            // "id" is skipped because it was already set from instanceId above.
            if (field.alias == "id") continue;
            jsInstance.Set(field.alias, ((object)field.value).JsValueFromObject());
        }

        return jsInstance;
    }

    private bool IsSameVersion(IJsInstanceWrapper instance, int version)
    {
        // An attachment with no version value never matches.
        var instanceVersion = instance.getValueByField("version");
        if (instanceVersion == null) return false;

        // The value's string form, for example "3", goes through ToNumeric and is compared with
        // the requested version.
        var numeric = $"{instanceVersion}".ToNumeric();
        return numeric == version;
    }

    /*
     * Преобразует состояние процесса CustomJs обратно в Json.
     */
    public object ToJson()
    {
        // Same shape as attributes, but with raw CLR values, so the result can be serialized as
        // JSON.
        var json = new Dictionary<string, object>
        {
            { "__type", _instanceWrapper.getModelAliasName() },
            { "__inserted", isPersisted() }
        };
        foreach (var field in _instanceWrapper.fields ?? [])
        {
            var value = field.alias == "id" && string.IsNullOrEmpty($"{field.value}")
                ? Id
                : field.value;
            json.Add(field.alias, value);
        }

        if (!json.ContainsKey("id")) json.Add("id", Id);
        return json;
    }
}
