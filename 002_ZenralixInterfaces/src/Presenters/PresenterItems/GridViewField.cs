/*
 * Represents one field cell of a grid row and exposes it to script code through IJsFieldData. The
 * field constructor takes id, alias, type, subtype, options, reference and dependency data, and
 * scripts from an ICustomField. It localizes the name and enum option names through an
 * IL10NProvider for the given object id. PascalCase properties hold the data, and the lower-case
 * IJsFieldData members mostly forward to them, converting Value through CoTypeConverter. The
 * display name keeps its first non-empty value, so the script-facing name can fall back to it.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems;

using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Newtonsoft.Json;

[Serializable]
public class GridViewField
     : IJsFieldData
{
    #region === ctor and data ===

    /// <summary>
    /// Leaves DependentFields and DependentFrom null and Options empty; only the field constructor
    /// fills them.
    /// </summary>
    public GridViewField()
    {
    }

    /// <summary>
    /// A null field gives id 0, an empty alias and empty scripts, type None and no options. The
    /// coId default of -1 is what localization lookups receive when no object id is given.
    /// </summary>
    public GridViewField(ICustomField? field, int coId = -1, IL10NProvider? l10NProvider = null)
    {
        FieldId = field?.Id ?? 0;
        FieldAlias = field?.Alias ?? "";
        // FieldType must be set before GetRefCoId and GetDisplayFormat run, because both switch on
        // this property rather than on the field itself.
        FieldType = field?.FieldType ?? CustomFieldType.None;
        FieldSubType = CalculateSubType(field);
        Options = ConstructOptions(field, coId, l10NProvider);
        FieldOptions = field?.FieldOptions ?? string.Empty;
        Multiselect = (field as ICustomFieldArray)?.Multiselect ?? false;
        // True only for a DateTime field that also implements ICustomFieldDateTime with OnlyDate
        // set.
        IsOnlyDate = field?.FieldType == CustomFieldType.DateTime
                     && field is ICustomFieldDateTime fieldDate
                     && fieldDate.OnlyDate;
        RefCoId = GetRefCoId(field);
        DependentFields = GetDependentFields(field);
        DependentFrom = GetDependentFrom(field);
        DisplayFormat = GetDisplayFormat(field);
        // For field id 7 the lookup key is "fields.7.name", with the field's own name as the
        // default. Without a provider the raw name is used. Assigning through the FieldName setter
        // also records the initial name.
        FieldName = l10NProvider?.GetStringFor(coId, $"fields.{field?.Id}.name", field?.Name) ?? field?.Name ?? "";
        ReadOnlyScript = field?.ReadOnlyScript ?? string.Empty;
        CellEditScript = field?.CellEditScript ?? string.Empty;
        // Integer and Float fields get numeric keyboards; every other type gets Text.
        KeyboardType = GetKeyboardType(FieldType);
    }

    private KeyboardTypes GetKeyboardType(CustomFieldType fieldType)
    {
        return fieldType switch
               {
                   CustomFieldType.Integer => KeyboardTypes.Integer,
                   CustomFieldType.Float => KeyboardTypes.Float,
                   _ => KeyboardTypes.Text
               };
    }

    #endregion

    #region === props ===

    public FontSize FontSize { get; set; }
    public FontAlign TextAlign { get; set; }
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }
    public bool IsLineThrough { get; set; }
    public AppearanceRuleTransformation Transformation { get; set; }
    public bool IsWrap { get; set; }
    public string? ItemColor { get; set; }

    public string? BgColor { get; set; }
    public string? Title { get; set; }
    public string? VisibleValue { get; set; }
    public string? Value { get; set; }
    public string? MinValue { get; set; }
    public string? MaxValue { get; set; }
    public int MaxLength { get; set; }
    public string? Placeholder { get; set; }
    public int Row { get; set; }
    public int Column { get; set; }
    public int Width { get; set; }
    public string? Type { get; set; }
    public int FieldId { get; set; }
    public string FieldAlias { get; set; }

    private string? _fieldName;

    public string FieldName
    {
        get => _fieldName;
        set
        {
            _fieldName = value;

            // The first non-empty name is kept in _initialName and is not overwritten by later
            // assignments, so name can restore it.
            if (string.IsNullOrEmpty(_initialName))
            {
                _initialName = _fieldName;
            }
        }
    }

    public string ReadOnlyScript { get; set; }
    public string CellEditScript { get; set; }
    public CustomFieldType FieldType { get; set; }
    public object? FieldSubType { get; set; }
    public bool IsOnlyDate { get; set; }
    public string FieldOptions { get; set; }
    public bool Multiselect { get; set; }
    public int RefCoId { get; set; }
    /// <summary>
    /// Null after the parameterless constructor; the field constructor always sets it to a list.
    /// </summary>
    public IList<int> DependentFields { get; set; } = null!;
    public IList<int> DependentFrom { get; set; } = null!;
    public string? DisplayFormat { get; set; }
    public IList<OptionItem> Options { get; set; } = new List<OptionItem>();
    public bool isVisible { get; set; } = true;
    public string? visibleScript { get; set; }

    /// <summary>
    /// Enum, Integer and Float fields report their SubType, and Boolean fields report their
    /// DisplayType. Other types, a null field, or a field that does not implement the matching
    /// interface give null.
    /// </summary>
    private static object? CalculateSubType(ICustomField? field)
    {
        switch (field?.FieldType)
        {
            case CustomFieldType.Enum:
                return (field as ICustomFieldArray)?.SubType;

            case CustomFieldType.Integer:
                return (field as ICustomFieldInteger)?.SubType;

            case CustomFieldType.Float:
                return (field as ICustomFieldFloat)?.SubType;

            case CustomFieldType.Boolean:
                return (field as ICustomFieldBoolean)?.DisplayType;
        }

        return null;
    }

    /// <summary>
    /// Only Enum fields get options. Translations are fetched once and shared by every option, and
    /// any other type yields an empty list.
    /// </summary>
    private static IList<OptionItem> ConstructOptions(ICustomField? field,
                                                      int coId,
                                                      IL10NProvider? l10NProvider)
    {
        var optionItems = new List<OptionItem>();

        if (field?.FieldType == CustomFieldType.Enum)
        {
            var options = GetTranslatedOptions(field.Id, coId, l10NProvider);

            (field as ICustomFieldArray)?.Options?
                                        .ToList()
                                        .ForEach(item =>
             {
                 optionItems.Add(new OptionItem(item, field, options));
             });
        }

        return optionItems;
    }

    /// <summary>
    /// Reads "fields.{fieldId}.values" as a JSON object that maps option ids to translated names;
    /// for fieldId 4 the key is "fields.4.values". A missing provider or an empty string yields an
    /// empty dictionary.
    /// </summary>
    private static Dictionary<string, string?> GetTranslatedOptions(int fieldId, int coId, IL10NProvider? l10NProvider)
    {
        var jsonString = l10NProvider?.GetStringFor(coId, $"fields.{fieldId}.values", null);

        if (!string.IsNullOrEmpty(jsonString))
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string?>>(jsonString);
        }

        return [];
    }

    /// <summary>
    /// Only Instance and Collection fields carry a referenced object id. Every other type gives 0,
    /// and so does a field that is not an ICustomFieldReferenceBase.
    /// </summary>
    private int GetRefCoId(ICustomField? field)
    {
        switch (FieldType)
        {
            case CustomFieldType.Instance:
            case CustomFieldType.Collection:
                return (field as ICustomFieldReferenceBase)?.ReferenceCoId ?? 0;
        }

        return 0;
    }

    /// <summary>
    /// Returns the reference field's own list when there is one, otherwise a new empty list.
    /// GetDependentFrom follows the same rule.
    /// </summary>
    private IList<int> GetDependentFields(ICustomField? field)
    {
        return (field as ICustomFieldReferenceBase)?.DependentFields ?? new List<int>();
    }

    private IList<int> GetDependentFrom(ICustomField? field)
    {
        return (field as ICustomFieldReferenceBase)?.DependentFrom ?? new List<int>();
    }

    /// <summary>
    /// Follows the same rule as GetRefCoId: a display format only for Instance and Collection
    /// reference fields, otherwise an empty string.
    /// </summary>
    private string GetDisplayFormat(ICustomField? field)
    {
        switch (FieldType)
        {
            case CustomFieldType.Instance:
            case CustomFieldType.Collection:
                return (field as ICustomFieldReferenceBase)?.DisplayFormat ?? string.Empty;
        }

        return string.Empty;
    }

    #endregion


    #region === IJsFieldData ===

    public object? visibleValue
    {
        get => VisibleValue;
        // Null becomes an empty string and other values go through ToString, so 5 is stored as
        // "5".
        set => VisibleValue = (value ?? string.Empty).ToString();
    }

    public string? enabledScript { get; set; }

    public int id
    {
        get => FieldId;
        set => FieldId = value;
    }

    public bool isRequired { get; set; }
    public string? requiredScript { get; set; }
    public bool isSignature { get; set; }
    /// <summary>
    /// Always an empty array.
    /// </summary>
    public string[] attachments => [];

    /// <summary>
    /// Written only by the FieldName setter; the name setter reads it but never writes it.
    /// </summary>
    private string _initialName;
    public string name
    {
        get => _fieldName;
        // Assigning null restores the first name set through FieldName: "Price" after name was
        // changed to "Cost". This setter writes _fieldName directly and skips the _initialName
        // capture.
        set => _fieldName = value ?? _initialName;
    }

    /// <summary>
    /// Value is stored as a string. Reads convert it by field type, subtype and multiselect flag,
    /// and writes turn it back into a string by type and subtype, both through CoTypeConverter.
    /// </summary>
    public object? value
    {
        get => CoTypeConverter.ConvertBy(Value, type, FieldSubType, Multiselect);
        set => Value = CoTypeConverter.Stringify(type, value, FieldSubType);
    }

    /// <summary>
    /// Mirrors IsEditable, so scripts and the grid share one flag.
    /// </summary>
    public bool isEnabled
    {
        get => IsEditable;
        set => IsEditable = value;
    }

    public string @alias
    {
        get => FieldAlias;
        set => FieldAlias = value;
    }

    public IOptionItemWrapper[] options
    {
        // Each read builds an array from the current Options.
        get => Options.Cast<IOptionItemWrapper>().ToArray();
        set { }
    }

    public string fieldOptions
    {
        get => FieldOptions;
        set => FieldOptions = value;
    }

    /// <summary>
    /// Independent of the constructor's coId argument, which does not set it.
    /// </summary>
    public int coId { get; set; }
    public int ciId { get; set; }
    public CustomFieldType type
    {
        get => FieldType;
        set => FieldType = value;
    }
    public object? subType
    {
        get => FieldSubType;
        set => FieldSubType = value;
    }
    public bool isAttachmentEnabled { get; set; }
    public bool isCommentEnabled { get; set; }
    public bool isAttachmentChanged { get; set; }

    public bool multiselect
    {
        get => Multiselect;
        set { }
    }

    #endregion


    #region === manual input ===

    private bool _displayEditIconBase;
    /// <summary>
    /// Setting the base value also resets DisplayEditIcon to match. DisplayEditIcon can then be
    /// changed on its own without touching the base.
    /// </summary>
    public bool DisplayEditIconBase
    {
        get => _displayEditIconBase;
        set
        {
            _displayEditIconBase = value;
            DisplayEditIcon = value;
        }
    }

    public bool DisplayEditIcon { get; set; }
    public bool IsEditable { get; set; }
    public bool IsInlineEditing { get; set; }

    public KeyboardTypes KeyboardType { get; set; }

    #endregion
}
