/*
 * View-model for one tile in the grouped grid: it holds the field models, works out the grid's row
 * and column counts from their positions, and carries the tile's style, status and action buttons.
 * ContentEquals compares what is shown, position by position, and leaves out handlers.
 * TakeCallbacksFrom then copies the handlers over from a freshly built instance.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Streamline.Presentation.UI.ViewModels.Beans;

/// <summary>
/// A simple row or tile structure with a responsive layout grid containing the fields.
/// </summary>
public class GridCellModel : ObservableObject, IGroupItem
{
    public Color CardBgColor { get; set; } = Colors.Transparent;
    public IList<HotButtonModel> Actions { get; set; } = new List<HotButtonModel>();
    
    public GridCellModel(int instanceId)
    {
        InstanceId = instanceId;
    }

    public string GroupId { get; set; } = null!;
    public ICommand? ItemTapCommand { get; set; }

    public int InstanceId { get; }

    /// <summary>
    /// RowCount and ColumnCount are set only through the Fields setter and raise no change
    /// notification of their own.
    /// </summary>
    public int RowCount { get; private set; }

    public int ColumnCount { get; private set; }

    private IList<GridFieldModel> _fields = new List<GridFieldModel>();
    public IList<GridFieldModel> Fields
    {
        get => _fields;
        set
        {
            _fields = value;
            // The counts are recomputed before the change is raised, so a binding that reacts to
            // Fields reads the new sizes.
            ConfigureGrid();
            OnPropertyChanged();
        }
    }
    
    public bool HasOpenFormIcon { get; set; }
    public bool OpensFormOnTap { get; set; }
    /// <summary>
    /// The default Transparent colour has alpha 0, so the card background is off until an opaque
    /// colour is set.
    /// </summary>
    public bool HasCardBg => CardBgColor.Alpha > 0;
    public bool HasDivider { get; set; }
    public bool IsError { get; set; }
    public bool IsNoSync { get; set; }
    public bool HasStatusIcon => IsError || IsNoSync;

    /// <summary>
    /// When both flags are set, the error icon wins.
    /// </summary>
    public string? StatusIconSource => IsError ? "ic_error_sync.png" :
        IsNoSync ? "ic_no_sync.png" : null;
    private bool _isLocked;
    public bool IsLocked
    {
        get => _isLocked;
        // Only IsLocked, IsSubmitted and Fields notify bindings; the plain auto-properties do not.
        set => SetProperty(ref _isLocked, value);
    }
    public bool IsNotified { get; set; }
    private bool _isSubmitted;
    public bool IsSubmitted
    {
        get => _isSubmitted;
        set => SetProperty(ref _isSubmitted, value);
    }
    public bool HasActions => Actions.Count > 0;
    public ICommand? OpenFormCommand { get; set; }
    public object? OpenFormCommandParameter { get; set; }
    public Action<int, string>? FieldTapAction { get; set; }
    public Func<int, string, bool>? ValidateFieldValue { get; set; }

    /// <summary>
    /// Calculates the number of rows and columns based on the current fields.
    /// </summary>
    private void ConfigureGrid()
    {
        // Max throws on an empty sequence, so an empty list returns early and keeps the previous
        // counts.
        if (!_fields.Any()) return;
        RowCount = _fields.Max(x => x.Row) + 1;
        // Example: fields at (row 0, column 0, width 2) and (row 1, column 2, width 1) give
        // RowCount 2 and ColumnCount max(2, 3) = 3.
        ColumnCount = _fields.Max(x => x.Column + x.Width);
    }

    /// <summary>
    /// Helper to compare two lists using a specific element comparison logic.
    /// </summary>
    private static bool AllContentEquals<T>(IList<T> a, IList<T> b, Func<T, T, bool> contentEquals)
    {
        // Lists are compared by position, so the same elements in a different order are unequal.
        if (a.Count != b.Count) return false;
        for (var i = 0; i < a.Count; i++)
        {
            if (!contentEquals(a[i], b[i])) return false;
        }

        return true;
    }
    /// <summary>
    /// Commands, callbacks, GroupId and ItemTapCommand are not compared, so cells that differ only
    /// in handlers count as equal.
    /// </summary>
    public bool ContentEquals(GridCellModel other) =>
        InstanceId == other.InstanceId &&
        HasOpenFormIcon == other.HasOpenFormIcon &&
        OpensFormOnTap == other.OpensFormOnTap &&
        HasDivider == other.HasDivider &&
        IsError == other.IsError &&
        IsNoSync == other.IsNoSync &&
        IsLocked == other.IsLocked &&
        IsNotified == other.IsNotified &&
        IsSubmitted == other.IsSubmitted &&
        CardBgColor.Equals(other.CardBgColor) &&
        AllContentEquals(_fields, other._fields, (x, y) => x.ContentEquals(y)) &&
        AllContentEquals(Actions, other.Actions, (x, y) => x.ContentEquals(y));

    public void TakeCallbacksFrom(GridCellModel fresh)
    {
        OpenFormCommand = fresh.OpenFormCommand;
        OpenFormCommandParameter = fresh.OpenFormCommandParameter;
        FieldTapAction = fresh.FieldTapAction;
        ValidateFieldValue = fresh.ValidateFieldValue;
        // Actions is assigned by reference, so both cells then share the same list.
        Actions = fresh.Actions;
    }
}

public class HotButtonModel
{
    public string? Label { get; init; }
    public ImageSource? Icon { get; init; }
    public double Width { get; init; }
    public Color TextColor { get; init; } = Colors.DarkGray;
    public FontAttributes FontAttributes { get; init; }
    public ICommand? Command { get; init; }

    /// <summary>
    /// Icons are compared only by FontImageSource glyph; any other icon type yields null on both
    /// sides and counts as equal, and Command is ignored.
    /// </summary>
    public bool ContentEquals(HotButtonModel other) =>
        Label == other.Label &&
        Width.Equals(other.Width) &&
        TextColor.Equals(other.TextColor) &&
        FontAttributes == other.FontAttributes &&
        (Icon as FontImageSource)?.Glyph == (other.Icon as FontImageSource)?.Glyph;
}
