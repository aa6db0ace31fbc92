/*
 * Exposes one form field's state to scripts by wrapping an IJsFieldData object: flags for
 * visibility, enabled and required, the label, the option lists and the value. Value writes are
 * checked by IFieldValueValidator and then stored through FieldsCalculationHelper. Callbacks
 * supplied at construction tell the host about value changes and attachment or comment toggles.
 * Reference lookups read a field of another record through the instance and field controllers,
 * syncing and retrying once when a lookup misses. Most members return a default or do nothing when
 * the field data is null.
 */
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Models;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using System;
using System.Linq;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsFieldWrapper : IJsPlasticineFieldWrapper
{
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomFieldController _fieldController;

    private readonly FieldsCalculationHelper _fieldsCalculationHelper;

    private readonly IFieldValueValidator _fieldValueValidator;
    private readonly IJsFieldData _fieldData;

    /// <summary>
    /// Host callbacks keyed by field id, handed over by the creator; any of them may be null, so
    /// every call site uses the null-conditional invoke.
    /// </summary>
    private Action<int> OnChangeValue { get; }
    private Action<int, Func<object, object, bool>> OnAddChangeValueCallback { get; }
    /// <summary>
    /// Returns the handler registered for a field id through onChange. setValue calls it with the
    /// old and new value and discards its bool result.
    /// </summary>
    private Func<int, Func<object, object, bool>> GetChangeValueCallback { get; }
    private Action<int> OnAttachmentActiveChange { get; }
    private Action<int> OnCommentActiveChange { get; }

    public JsFieldWrapper(
        ICustomInstanceController instanceController,
        ICustomFieldController fieldController,
        FieldsCalculationHelper fieldsCalculationHelper,
        IFieldValueValidator fieldValueValidator,
        IJsFieldData fieldData,
        Action<int> onChangeValue,
        Action<int, Func<object, object, bool>> onAddChangeValueCallback,
        Func<int, Func<object, object, bool>> getChangeValueCallback,
        Action<int> onAttachmentActiveChange,
        Action<int> onCommentActiveChange
    )
    {
        _instanceController = instanceController;
        _fieldController = fieldController;
        _fieldsCalculationHelper = fieldsCalculationHelper;
        _fieldValueValidator = fieldValueValidator;
        _fieldData = fieldData;

        OnChangeValue = onChangeValue;
        OnAddChangeValueCallback = onAddChangeValueCallback;
        GetChangeValueCallback = getChangeValueCallback;
        OnAttachmentActiveChange = onAttachmentActiveChange;
        OnCommentActiveChange = onCommentActiveChange;
    }
    
    /// <summary>
    /// One logger shared by all wrappers; getRefValue logs each failure here before returning the
    /// error text.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsFieldWrapper>();

    public string enabledScript => _fieldData.enabledScript;

    public string requiredScript => _fieldData.requiredScript;

    public string visibleScript => _fieldData.visibleScript;

    public bool isVisible() => _fieldData?.isVisible ?? false;

    public void setVisible(bool val)
    {
        if (_fieldData is null)
            return;

        _fieldData.isVisible = val;
        // Rewrites the stored script as a literal so it agrees with the flag: setVisible(false)
        // leaves isVisible false and visibleScript "false". The same pattern is used in setEnabled
        // and setRequired.
        _fieldData.visibleScript = val ? "true" : "false";
    }

    public bool isEnabled() => _fieldData?.isEnabled ?? false;

    public void setEnabled(bool val)
    {
        if (_fieldData is null)
            return;

        _fieldData.isEnabled = val;
        _fieldData.enabledScript = val ? "true" : "false";
    }

    public bool isRequired() => _fieldData?.isRequired ?? false;

    public void setRequired(bool val)
    {
        if (_fieldData is null)
            return;

        _fieldData.isRequired = val;
        _fieldData.requiredScript = val ? "true" : "false";
    }

    /// <summary>
    /// With null data the whole chain short-circuits to null; otherwise the enum's description is
    /// lowercased.
    /// </summary>
    public string getType() => _fieldData?.type.GetDescription().ToLower();

    public string getAlias() => _fieldData?.alias;

    /// <summary>
    /// Still runs the per-field change handler inside setValue. It only skips the OnChangeValue
    /// notification that changeValue adds.
    /// </summary>
    public void setValueSilent(object val)
    {
        setValue(val);
    }

    public object getValue()
    {
        // The returned value is computed by the helper from the object id, the field id and the
        // raw stored value, not read directly from the field data.
        return _fieldData != null ? _fieldsCalculationHelper.CalculateValueObj(
            _fieldData.coId,
            _fieldData.id,
            _fieldData.value,
            _fieldData
        ) : null;
    }

    public void setValue(object val)
    {
        // Writes to ButtonAdd fields are dropped without an error.
        if (_fieldData is null || _fieldData.type == CustomFieldType.ButtonAdd) return;

        // A null value becomes the empty string, which CheckValue accepts without any type check.
        string strVal = val?.ToString() ?? string.Empty;
        var res = CheckValue(strVal);
        if (!res.Item1)
        {
            // Validation failure throws before anything is stored, so the field keeps its previous
            // value.
            throw new ArgumentException(res.Item2);
        }

        // The old value is captured before SetValue replaces it, so the handler receives the pair
        // (old, new).
        var oldValue = _fieldData.value;

        _fieldsCalculationHelper.SetValue(_fieldData.coId, _fieldData, val, false);
        GetChangeValueCallback?.Invoke(_fieldData.id)?.Invoke(oldValue, _fieldData.value);
    }

    public void changeValue(object val)
    {
        if (_fieldData is null)
            return;
        
        setValue(val);
        // Runs only if setValue did not throw, so a rejected value produces no change
        // notification.
        OnChangeValue?.Invoke(_fieldData.id);
    }

    /// <summary>
    /// Every failure returns the error text instead of throwing, so a script sees a string where it
    /// expected a value. The method dereferences _fieldData directly, so the field data must be
    /// non-null here.
    /// </summary>
    public object getRefValue(string refFieldAlias)
    {
        if (_fieldData.type != CustomFieldType.Reference)
        {
            var error = $"getRefValue({refFieldAlias}) is not reference type";
            Logger.Error(error);
            return error;
        }

        // A result of 0 means the live value gave no usable id. The code then falls back to the
        // saved record of the current instance.
        var refInstanceId = $"{_fieldData.value}".ToNumeric();

        if (refInstanceId == 0)
        {
            var customInstance = GetCustomInstanceBy(_fieldData.coId, _fieldData.ciId);

            if (customInstance is null)
            {
                var error = $"Such record coId: {_fieldData.coId} ciId: {_fieldData.ciId} not found";
                Logger.Error(error);
                return error;
            }

            var fieldParam = customInstance
                .DynamicParams
                .FirstOrDefault(x => x.Id == _fieldData.id);

            // Prefers a non-zero DefaultValue.Id. Otherwise it parses Value, for example "42"
            // gives 42, and a failed parse leaves 0.
            if (fieldParam?.DefaultValue is { Id: not 0 })
            {
                refInstanceId = fieldParam.DefaultValue.Id;
            }
            else if (fieldParam is { })
            {
                int.TryParse(fieldParam.Value, out refInstanceId);
            }
        }

        if (refInstanceId == 0)
        {
            var error = "Reference instance id is zero or not found";
            Logger.Error(error);
            return error;
        }

        // The field's own definition, which must be a reference column, supplies ReferenceCoId,
        // the object that the id points into.
        var field = GetCustomFieldBy(_fieldData.alias, _fieldData.coId);

        if (field is not ICustomFieldReference refColumn)
        {
            var error = $"Such field coId: {_fieldData.coId} alias: {_fieldData.alias} not found";
            Logger.Error(error);
            return error;
        }

        var refInstance = GetCustomInstanceBy(refColumn.ReferenceCoId, refInstanceId);

        if (refInstance is null)
        {
            var error = $"Such instance coId: {refColumn.ReferenceCoId} ciId: {refInstanceId} not found";
            Logger.Error(error);
            return error;
        }

        // The alias is resolved in the target object's definitions. The value is then found in the
        // target instance's DynamicParams by that definition's id.
        var refInstanceField = GetCustomFieldBy(refFieldAlias, refColumn.ReferenceCoId);

        if (refInstanceField is null)
        {
            var error = $"Such field coId: {refColumn.ReferenceCoId} ciId: {refInstanceId} fieldAlias: {refFieldAlias} not found";
            Logger.Error(error);
            return error;
        }

        var fieldData = refInstance.DynamicParams
            .FirstOrDefault(x => x.Id == refInstanceField.Id);

        if (fieldData is null)
        {
            var error = $"Such field coId: {refColumn.ReferenceCoId} ciId: {refInstanceId} fieldAlias: {refFieldAlias} value not found";
            Logger.Error(error);
            return error;
        }

        // Uses the default value's id as text when non-zero, otherwise the stored Value. It
        // converts by field type and subtype, and the multiselect flag is false for non-array
        // fields.
        var val = CoTypeConverter.ConvertBy(
            fieldData.DefaultValue is { Id: not 0 } ? $"{fieldData.DefaultValue.Id}" : fieldData.Value,
            refInstanceField.FieldType,
            _fieldsCalculationHelper.GetSubType(refInstanceField),
            (refInstanceField as ICustomFieldArray)?.Multiselect ?? false);

        // Only single-value array results are wrapped into a script engine value; every other type
        // is returned as converted.
        if (refInstanceField.FieldType == CustomFieldType.Array
            && _fieldsCalculationHelper.GetSubType(refInstanceField) is CustomFieldArrayType { } refInstanceType
            && refInstanceType == CustomFieldArrayType.OneValue)
        {
            return JsEngineHelper.JsValueFromObject(val);
        }

        return val;
    }

    /// <summary>
    /// Hides the listed options and shows all others.
    /// </summary>
    public void removeOptions(object[] fieldOptions)
    {
        SetSelectedOptionsVisibility(fieldOptions, false);
    }

    /// <summary>
    /// Shows only the listed options and hides all others.
    /// </summary>
    public void setOptions(object[] fieldOptions)
    {
        SetSelectedOptionsVisibility(fieldOptions, true);
    }

    /// <summary>
    /// Makes every option visible but leaves the current value alone, even if it was cleared
    /// earlier.
    /// </summary>
    public void restoreOptions()
    {
        var fieldOptions = _fieldData?.options ?? [];
        foreach (var fieldOption in fieldOptions)
        {
            fieldOption.IsVisible = true;
        }
    }

    public bool Is(string fieldAlias)
    {
        // Static object equality, so a wrapper with null data matches a null alias.
        return Equals(_fieldData?.alias, fieldAlias);
    }

    public void setLabel(string name)
    {
        if (_fieldData != null) _fieldData.name = name;
    }

    public bool isAttachmentEnabled() => _fieldData?.isAttachmentEnabled ?? false;

    public void setAttachmentEnabled(bool value)
    {
        if (_fieldData != null)
        {
            _fieldData.isAttachmentEnabled = value;

            OnAttachmentActiveChange?.Invoke(_fieldData.id);
        }
    }

    public bool isCommentEnabled() => _fieldData?.isCommentEnabled ?? false;

    public void setCommentEnabled(bool value)
    {
        if (_fieldData != null)
        {
            _fieldData.isCommentEnabled = value;
            OnCommentActiveChange?.Invoke(_fieldData.id);
        }
    }

    public void setFieldOptionsEnabled(bool value)
    {
        // Each setter fires its own callback, so the host receives two notifications.
        setAttachmentEnabled(value);
        setCommentEnabled(value);
    }

    public bool isAttachmentChanged() => _fieldData?.isAttachmentChanged ?? false;

    public void onChange(Func<object, object, bool> func)
    {
        // The handler is stored by the host under this field's id; the field data must be
        // non-null.
        OnAddChangeValueCallback?.Invoke(_fieldData.id, func);
    }

    public void setArrayValues(object[] ids) => setOptions(ids);

    /// <summary>
    /// Accepts either an array or a single id, wrapping the latter into a one-element array; null
    /// is ignored.
    /// </summary>
    public void removeArrayValues(object ids)
    {
        if (ids is object[] idArray)
        {
            removeOptions(idArray);
        }
        else if (ids is not null)
        {
            removeOptions([ids]);
        }
    }

    public void restoreArrayValues() => restoreOptions();

    /// <summary>
    /// Stores arbitrary options as JSON text, separate from the option list. A call with an
    /// object[] argument binds to the array overload instead.
    /// </summary>
    public void setOptions(object fieldOptions)
    {
        if (_fieldData is not null)
            _fieldData.fieldOptions = JsonConvert.SerializeObject(fieldOptions);
    }

    public object getOptions()
    {
        // Null or empty text returns null without attempting to parse.
        if (string.IsNullOrEmpty(_fieldData?.fieldOptions))
            return null;

        // Malformed JSON, or JSON that is not an object, makes deserialization throw; that case
        // returns null.
        try
        {
            var dict = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(_fieldData.fieldOptions);
            return dict is not null ? JsEngineHelper.JsValueFromObject(dict) : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// On a miss, asks the controller to sync this one instance and looks it up once more. The
    /// result can still be null.
    /// </summary>
    private CustomInstance? GetCustomInstanceBy(int coId, int ciId)
    {
        var instance = _instanceController.GetInstanceBy(coId, ciId);
        if (instance is not null)
            return instance;

        _instanceController.SyncInstancesForSync(ciId.ToList(), coId, 1);
        return _instanceController.GetInstanceBy(coId, ciId);
    }

    /// <summary>
    /// On a miss, syncs all fields of the object and retries once. The result can still be null.
    /// </summary>
    private ICustomField? GetCustomFieldBy(string alias, int coId)
    {
        var field = _fieldController.GetModel().GetCustomFieldBy(coId, alias);
        if (field is not null)
            return field;

        _fieldController.SyncFieldsForSync(coId);
        return _fieldController.GetModel().GetCustomFieldBy(coId, alias);
    }

    /// <summary>
    /// First sets every option to the opposite visibility, then sets the listed ones. With options
    /// A, B, C, setOptions([B]) shows only B, and removeOptions([B]) shows A and C. Items are
    /// matched by ToString against Value.
    /// </summary>
    private void SetSelectedOptionsVisibility(object[] array, bool visibility)
    {
        for (var i = 0; i < _fieldData?.options?.Length; i++)
        {
#pragma warning disable S2933
            _fieldData.options[i].IsVisible = !visibility;
#pragma warning restore S2933
        }

        for (var i = 0; i < array?.Length; i++)
        {
            for (var j = 0; j < _fieldData?.options?.Length; j++)
            {
                if (_fieldData.options[j].Value == array[i].ToString())
                {
#pragma warning disable S2933
                    _fieldData.options[j].IsVisible = visibility;
#pragma warning restore S2933
                }
            }
        }

        ResetValueIfSelectedOptionRemove();
    }

    private void ResetValueIfSelectedOptionRemove()
    {
        // Looks for the option whose Value equals the current value as text.
        var currentOption = _fieldData?.options?.ToList().FirstOrDefault(x => Equals(x.Value, $"{_fieldData?.value}"));
        
        // The value is cleared when that option is hidden, and also when no option matches at all,
        // including when options is null.
        if (currentOption?.IsVisible == true || _fieldData is null)
            return;

        _fieldData.value = null;
        _fieldData.visibleValue = null;
    }

    /// <summary>
    /// Returns (ok, message). Empty input always passes. Text is checked against max length, and
    /// Float and Number against min, max and subtype. Other types, or a field definition that
    /// cannot be found, pass unchecked.
    /// </summary>
    private System.Tuple<bool, string> CheckValue(string value)
    {
        if (string.IsNullOrEmpty(value)) return System.Tuple.Create(true, string.Empty);

        switch (_fieldData.type)
        {
            case CustomFieldType.Text:
                if (GetCustomFieldBy(_fieldData.alias, _fieldData.coId) is { } tt)
                {
                    return _fieldValueValidator.CheckTextValue(value, tt.GetMaxLength());
                }

                break;

            case CustomFieldType.Float:
                if (GetCustomFieldBy(_fieldData.alias, _fieldData.coId) is { } ff)
                {
                    return _fieldValueValidator.CheckFloatValue(value, ff.GetMinValue(), ff.GetMaxValue(), GetFloatSubType(_fieldData.subType));
                }

                break;

            case CustomFieldType.Number:
                if (GetCustomFieldBy(_fieldData.alias, _fieldData.coId) is { } nn)
                {
                    return _fieldValueValidator.CheckIntegerValue(value, nn.GetMinValue(), nn.GetMaxValue(), GetIntSubtype(_fieldData.subType));
                }

                break;
        }

        return System.Tuple.Create(true, string.Empty);
    }

    /// <summary>
    /// A subtype that is not of the expected enum falls back to FloatNumber here and to TypeString
    /// for integers.
    /// </summary>
    private static CustomFieldFloatType GetFloatSubType(object subtypeObj)
        => subtypeObj is CustomFieldFloatType sub ? sub : CustomFieldFloatType.FloatNumber;

    private static CustomFieldIntegerType GetIntSubtype(object subtypeObj)
        => subtypeObj is CustomFieldIntegerType sub ? sub : CustomFieldIntegerType.TypeString;
}
