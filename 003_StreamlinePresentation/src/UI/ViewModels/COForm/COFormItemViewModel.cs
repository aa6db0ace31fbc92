using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.ViewModels.Beans;
using Streamline.Presentation.UI.Views.DataTemplates.COFormFields;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Streamline.Presentation.UI.ViewModels.COForm;

/// <summary>
/// One field row of a form section, over the presenter's form item: its title, the value as the
/// row draws it (text, a FontAwesome icon, a colour swatch or, for a short single choice, the
/// options to tap), a status icon (a required field left empty, a read-only field) and the row's
/// action (the field's own action, else its comment and attachment menu). A tap on the row edits
/// the field through the form (ItemTapCommand); the action goes through TouchFieldActionCommand,
/// which gets the row as its parameter.
/// </summary>
public partial class COFormItemViewModel : ObservableObject, IGroupItem
{
    /// <summary>
    /// At most this many options of a single choice are drawn in the row to tap; more open a list.
    /// </summary>
    private const int MaxRadioOptions = 3;

    private const string RequiredIcon = "\uF06A"; // circle-exclamation
    private const string ReadOnlyIcon = "\uF023"; // lock
    private const string MenuIcon = "\uF142"; // ellipsis-vertical

    public COFormItemViewModel(CustomObjectFormItem item)
    {
        Item = item;
        OptionsValue = IsRadioGroupType
            ? item.Options.Where(o => o?.IsVisible == true)
                .Select(o => new FieldOptionItem
                {
                    Name = o.Name,
                    Value = o.Value,
                    IsSelected = o.Value == item.FieldValue,
                    SelectSelfCommand = new Command(() => OptionSelected?.Invoke(this, o.Value))
                })
                .ToList()
            : [];
    }

    /// <summary>
    /// The form's command for the row's action (set by the form's view model).
    /// </summary>
    public ICommand TouchFieldActionCommand { get; set; }

    /// <summary>
    /// Raised with the value of the option tapped in the row.
    /// </summary>
    public event EventHandler<string> OptionSelected;

    public CustomObjectFormItem Item { get; }

    public int FieldId => Item.FieldId;

    public string Title => Item.IsRequired ? $"{Item.FieldName} *" : Item.FieldName;

    public Color TitleColor => IsMissing ? Color.FromArgb("#D32F2F") : Color.FromArgb("#757575");

    /// <summary>
    /// A required field whose value is still empty.
    /// </summary>
    public bool IsMissing => Item.IsRequired && string.IsNullOrEmpty(Item.FieldValue);

    public bool IsReadOnly => !Item.IsEnabled;

    public bool IsFileType => Item.FieldType == CustomFieldType.File;

    public bool IsColorType => Item.FieldType == CustomFieldType.Color && ColorValue != null;

    public Color ColorValue => Color.TryParse(Item.FieldValue, out var color) ? color : null;

    public string ValueFaIconChar => Item.FieldType == CustomFieldType.FaIcon && !string.IsNullOrEmpty(Item.FieldValue)
        ? FontAwesomeService.GetIconUnicode(Item.FieldValue)
        : null;

    public bool HasValueFaIcon => !string.IsNullOrEmpty(ValueFaIconChar);

    /// <summary>
    /// The value as text, for every row not drawn as an icon, a colour or options; an icon the
    /// catalogue does not know is shown by its name.
    /// </summary>
    public bool IsStringType => !IsRadioGroupType && !IsColorType && !HasValueFaIcon;

    public string StringValue => Item.FieldType == CustomFieldType.FaIcon ? Item.FieldValue : Item.FieldVisibleValue;

    public Color StringValueColor => IsReadOnly ? Color.FromArgb("#9E9E9E") : Color.FromArgb("#212121");

    public FontAttributes StringValueFontAttributes => FontAttributes.None;

    public string StringValueFontFamily => null;

    /// <summary>
    /// A single choice with a few options, editable: its options are drawn in the row.
    /// </summary>
    public bool IsRadioGroupType => Item.FieldType == CustomFieldType.Options && !Item.Multiselect && Item.IsEnabled &&
                                    Item.Options?.Count(o => o?.IsVisible == true) is > 0 and <= MaxRadioOptions;

    public IList<FieldOptionItem> OptionsValue { get; }

    public string StatusFaIconChar => IsMissing ? RequiredIcon : IsReadOnly ? ReadOnlyIcon : null;

    public Color StatusFaIconColor => IsMissing ? Color.FromArgb("#D32F2F") : Color.FromArgb("#9E9E9E");

    public bool HasStatusFaIcon => StatusFaIconChar != null;

    /// <summary>
    /// The field's own action: its name when it has one, "Actions" when it has several.
    /// </summary>
    public string ActionText => Item.FieldActions?.Count switch
    {
        1 => Item.FieldActions[0].Name,
        > 1 => "Actions",
        _ => null
    };

    public bool ShowActionText => ActionText != null;

    /// <summary>
    /// Without a field action, the menu of the field's comments and attachments.
    /// </summary>
    public bool ShowActionFaIcon => !ShowActionText && (Item.IsCommentEnabled || Item.IsAttachmentEnabled) &&
                                    Item.FieldType != CustomFieldType.Blank;

    public string ActionFaIconChar => MenuIcon;

    public Color ActionFaIconColor => Color.FromArgb("#4C70A9");

    public bool IsLast { get; set; }

    public string GroupId { get; set; }

    public ICommand ItemTapCommand { get; set; }
}
