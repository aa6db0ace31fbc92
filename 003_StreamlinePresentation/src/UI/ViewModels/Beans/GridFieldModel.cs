/*
 * Describes one field inside a grid tile: its position and column span, its raw value, edit
 * options and text styling. ContentEquals compares layout and display members. GridGroupModel is a
 * separate header with an id, name, count text and tap command.
 */
using Microsoft.Maui.Graphics;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Microsoft.Maui;

namespace Streamline.Presentation.UI.ViewModels.Beans;

/// <summary>
/// A column within the grid that can be a text, data field etc.
/// </summary>
public class GridFieldModel
{
    public int FieldId { get; set; }
    public CustomFieldType FieldType { get; set; }
    public string RawValue { get; set; } = string.Empty;
    public bool IsEditable { get; set; }
    public int MaxLength { get; set; }
    public bool IsInlineEditType { get; set; }
    /// <summary>
    /// Row and Column are zero-based.
    /// </summary>
    public int Row { get; set; }
    public int Column { get; set; }
    /// <summary>
    /// This is the number of columns spanned; GridCellModel derives its column count as Column +
    /// Width.
    /// </summary>
    public int Width { get; set; } = 1;
    public string? Label { get; set; }
    public Color TextColor { get; set; } = Colors.Black;
    public double FontSize { get; set; } = 14;
    public string? FontFamily { get; set; }
    public TextDecorations TextDecorations { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public Color BgColor { get; set; } = Colors.Transparent;
    public int MaxLines { get; set; }
    public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.CharacterWrap;

    /// <summary>
    /// FieldId, FieldType, MaxLength and IsInlineEditType are not compared, so fields that differ
    /// only in these count as equal.
    /// </summary>
    public bool ContentEquals(GridFieldModel other) =>
        Row == other.Row &&
        Column == other.Column &&
        Width == other.Width &&
        Label == other.Label &&
        IsEditable == other.IsEditable &&
        RawValue == other.RawValue &&
        FontSize.Equals(other.FontSize) &&
        FontFamily == other.FontFamily &&
        MaxLines == other.MaxLines &&
        TextColor.Equals(other.TextColor) &&
        BgColor.Equals(other.BgColor) &&
        TextDecorations == other.TextDecorations &&
        HorizontalTextAlignment == other.HorizontalTextAlignment &&
        LineBreakMode == other.LineBreakMode;
}

/// <summary>
/// A column header used in the grid.
/// </summary>
public class GridGroupModel
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string CountText { get; init; } = string.Empty;
    public System.Windows.Input.ICommand? TapCommand { get; set; }
}
