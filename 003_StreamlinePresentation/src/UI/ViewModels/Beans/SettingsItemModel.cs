/*
 * Settings row for the grouped list: it turns a raw value into a switch state and a display
 * string, and uses value equality so that Group.UpdateItems replaces only rows whose content
 * changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;

namespace Streamline.Presentation.UI.ViewModels.Beans;

public partial class SettingsItemModel : ObservableObject, IGroupItem, IEquatable<SettingsItemModel>
{
    public string GroupId { get; set; } = null!;
    public ICommand? ItemTapCommand { get; set; }
    
    public string Id { get; set; }
    public string Title { get; set; }
    public string? TextColor { get; set; }
    public bool IsSwitch { get; set; }
    public bool HasDivider { get; set; }
    
    [ObservableProperty] 
    private bool _boolValue;
    [ObservableProperty] 
    private string _displayValue;

    public SettingsItemModel(string id, object? value)
    {
        Id = id;
        BoolValue = GetBoolValue(value);
        // Example: "True" gives BoolValue true and DisplayValue "True"; null gives false and "".
        DisplayValue = value?.ToString() ?? string.Empty;
    }

    public bool Equals(SettingsItemModel? other)
    {
        if (other is null) return false;
        return Id == other.Id
               && Title == other.Title
               && TextColor == other.TextColor
               && IsSwitch == other.IsSwitch
               && HasDivider == other.HasDivider
               && BoolValue == other.BoolValue
               && DisplayValue == other.DisplayValue;
    }

    public override bool Equals(object? obj) => Equals(obj as SettingsItemModel);

    /// <summary>
    /// The hash is built from the same members as Equals; these are mutable, so it changes when
    /// they do.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id, Title, TextColor, IsSwitch, HasDivider, BoolValue, DisplayValue);

    /// <summary>
    /// Only a bool, or a string that bool.TryParse accepts, can yield true; any other value, such
    /// as "yes" or 1, gives false.
    /// </summary>
    private bool GetBoolValue(object? value) => value switch
    {
        bool b => b,
        string s when bool.TryParse(s, out var b) => b,
        _ => false
    };
}
