using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

/// <summary>
/// This class represents javascript field data model
/// </summary>
public class JsFieldData : IJsFieldData
{
    /// <summary>
    /// Get or sets the value.
    /// </summary>
    public object value { get; set; }

    /// <summary>
    /// Get or sets the visible value.
    /// </summary>
    public object visibleValue { get; set; }

    /// <summary>
    /// Get or sets the alias.
    /// </summary>
    public string alias { get; set; }
    /// <summary>
    /// Get or sets the id.
    /// </summary>
    public int id { get; set; }

    /// <summary>
    /// Get or sets the co identifier.
    /// </summary>
    public int coId { get; set; }

    /// <summary>
    /// Get or sets the ci identifier.
    /// </summary>
    public int ciId { get; set; }

    /// <summary>
    /// Get or sets the type.
    /// </summary>
    public CustomFieldType type { get; set; }

    /// <summary>
    /// Get or sets the sub type.
    /// </summary>
    public object subType { get; set; }

    /// <summary>
    /// Get or sets visibility.
    /// </summary>
    public bool isVisible { get; set; }

    /// <summary>
    /// Get or sets the visible script.
    /// </summary>
    public string visibleScript { get; set; }

    /// <summary>
    /// Get or sets whether the field is enabled.
    /// </summary>
    public bool isEnabled { get; set; }

    /// <summary>
    /// Get or sets the enabled script.
    /// </summary>
    public string enabledScript { get; set; }

    /// <summary>
    /// Holds the current required state; requiredScript holds the script that decides it, as with
    /// visibility and enabled state.
    /// </summary>
    public bool isRequired { get; set; }

    public string requiredScript { get; set; }

    /// <summary>
    /// Options are held both as wrapped items and as the raw fieldOptions string; setting one does
    /// not update the other.
    /// </summary>
    public IOptionItemWrapper[] options { get; set; }
    public string fieldOptions { get; set; }
    /// <summary>
    /// Holds attachment entries as strings; isAttachmentEnabled controls whether attaching is
    /// allowed, not whether this list is filled.
    /// </summary>
    public string[] attachments { get; set; }
    public string name { get; set; }
    public bool isAttachmentEnabled { get; set; }
    public bool isCommentEnabled { get; set; }
    /// <summary>
    /// Records that the attachments were changed, separate from the attachments list itself, so
    /// callers can tell a change from the initial value.
    /// </summary>
    public bool isAttachmentChanged { get; set; }
    /// <summary>
    /// Tells scripts whether value may hold several selected options rather than one.
    /// </summary>
    public bool multiselect { get; set; }
}
