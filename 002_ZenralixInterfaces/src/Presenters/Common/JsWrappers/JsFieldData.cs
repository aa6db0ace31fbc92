/*
 * A mutable field record exposed through IJsFieldData. The value setter runs each assignment
 * through CoTypeConverter using the field's current type and subType, so type and subType must be
 * set before value for the conversion to use them.
 */
using System.Dynamic;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.Common.JsWrappers;

public class JsFieldData : IJsFieldData
{
    private object? _value;

    /// <summary>
    /// Only subType is fixed at construction because the value converter depends on it. All other
    /// properties start at their defaults.
    /// </summary>
    public JsFieldData(object? subType)
    {
        this.subType = subType;
    }
    
    public object? value
    {
        get => _value;
        // The conversion uses whatever type holds at the moment of assignment. If type is changed
        // later, a value that is already stored is not converted again.
        set => _value = CoTypeConverter.ConvertBy(value, type, subType!, false);
    }

    public object? visibleValue { get; set; }
    public string alias { get; set; }
    public int id { get; set; }
    public int coId { get; set; }
    public int ciId { get; set; }
    public CustomFieldType type { get; set; }
    public object? subType { get; set; }
    public bool isVisible { get; set; }
    public bool isEnabled { get; set; }
    public bool isRequired { get; set; }
    public IOptionItemWrapper?[]? options { get; set; }
    public string? fieldOptions { get; set; }
    public string?[]? attachments { get; set; }
    public string name { get; set; }
    public bool isAttachmentEnabled { get; set; }
    public bool isCommentEnabled { get; set; }
    public bool isAttachmentChanged { get; set; }
    public bool multiselect { get; set; }
    public string visibleScript { get; set; }
    public string enabledScript { get; set; }
    public string requiredScript { get; set; }
}
