/*
 * Builds a card cell that lays out a GridCellModel's fields as label "pills" in a grid, with thin
 * divider rows between field rows, and reuses the existing children when the grid's shape still
 * matches. Tapping a pill either swaps its Label for a shared Entry to edit in place, or hands the
 * field id and raw value to the model's FieldTapAction. A static reference to the cell being
 * edited lets a tap in another cell commit that edit first. A commit runs ValidateFieldValue and
 * then FieldTapAction with the new text. A separate icon plays a scale animation and then runs
 * OpenFormCommand.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Streamline.Presentation.UI.ViewModels.Beans;
using System.Linq;
using System.Threading.Tasks;
using Streamline.Presentation.Helpers;

namespace Streamline.Presentation.UI.Controls;

public partial class EditableGridCell : ContentView
{
    private const double PillCorner = 16;
    private const double PillPaddingH = 14;
    private const double PlainPaddingH = 2;
    private const double FieldPaddingV = 5;

    /// <summary>
    /// Shared by all instances: holds the one cell with an open inline editor, so a tap in any
    /// other cell can commit it first.
    /// </summary>
    private static EditableGridCell _activeEditingCell;
    /// <summary>
    /// Created lazily on first edit and reused for every later edit in this cell.
    /// </summary>
    private Entry _inlineEditor;
    private Border _editingPill;
    /// <summary>
    /// The Label that was swapped out of the pill, put back when the editor closes.
    /// </summary>
    private View _editingContent;
    private GridFieldModel _editingField;

    public EditableGridCell()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Closes any open edit without reporting it, so text typed for the previous model is never
        // sent to the new one.
        AbortInlineEdit();
        if (BindingContext is GridCellModel vm)
            BuildFieldsGrid(vm);
    }

    //  Grid de campos 

    private void BuildFieldsGrid(GridCellModel vm)
    {
        if (vm.Fields.Count == 0)
        {
            ClearFieldsGrid();
            return;
        }

        // Field rows alternate with 1-unit divider rows: with RowCount 3 the grid has 5 rows
        // (fields on 0, 2, 4; dividers on 1, 3), 2 dividers, and Fields.Count + 2 children.
        int dividerCount = vm.RowCount - 1;
        int expectedRows = vm.RowCount * 2 - 1;
        int expectedChildren = vm.Fields.Count + dividerCount;

        // The children are reused only when row, column and child counts all match the new model;
        // otherwise everything is rebuilt.
        bool compatible = FieldsGrid.RowDefinitions.Count == expectedRows
                       && FieldsGrid.ColumnDefinitions.Count == vm.ColumnCount
                       && FieldsGrid.Children.Count == expectedChildren;

        if (compatible)
        {
            // BoxView dividers are skipped and Border pills are paired with vm.Fields by position,
            // which depends on RebuildFieldsGrid adding pills in Fields order after the dividers.
            int childIndex = 0;
            foreach (var child in FieldsGrid.Children)
            {
                if (child is Border pill)
                {
                    var field = vm.Fields[childIndex++];
                    ApplyField(pill, field);
                    // Row, column and span are set again because a field at the same position in
                    // the list may now sit elsewhere.
                    Grid.SetRow(pill, field.Row * 2);
                    Grid.SetColumn(pill, field.Column);
                    Grid.SetColumnSpan(pill, field.Width);
                }
            }
        }
        else
        {
            RebuildFieldsGrid(vm);
        }
    }

    private void RebuildFieldsGrid(GridCellModel vm)
    {
        ClearFieldsGrid();

        for (int r = 0; r < vm.RowCount; r++)
        {
            FieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The last field row has no divider after it.
            if (r < vm.RowCount - 1)
                FieldsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
        }

        for (int c = 0; c < vm.ColumnCount; c++)
            FieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        for (int divider = 0; divider < vm.RowCount - 1; divider++)
        {
            var line = new BoxView
            {
                BackgroundColor = Color.FromArgb("#E0E0E0"),
                HeightRequest = 0.5
            };
            // Dividers sit on the odd rows and span every column.
            Grid.SetRow(line, divider * 2 + 1);
            Grid.SetColumnSpan(line, vm.ColumnCount);
            FieldsGrid.Add(line);
        }

        foreach (var field in vm.Fields)
        {
            var pill = new Border
            {
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = PillCorner },
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 2),
                Content = new Label { VerticalOptions = LayoutOptions.Center }
            };
            ApplyField(pill, field);
            // Model row r maps to grid row r * 2; the field's Width is its column span.
            Grid.SetRow(pill, field.Row * 2);
            Grid.SetColumn(pill, field.Column);
            Grid.SetColumnSpan(pill, field.Width);
            FieldsGrid.Add(pill);
        }
    }

    private void ApplyField(Border pill, GridFieldModel field)
    {
        // El contenido de la pastilla siempre es un Label (ver `RebuildFieldsGrid`).
        var label = (Label)pill.Content;
        label.Text = field.Label;
        label.TextColor = field.TextColor;
        label.FontFamily = field.FontFamily;
        label.FontSize = field.FontSize;
        label.TextDecorations = field.TextDecorations;
        label.MaxLines = field.MaxLines;
        label.LineBreakMode = field.LineBreakMode;
        // A field gets a visible pill only when its color has some alpha and differs from the
        // card's color; with no GridCellModel it is compared to Transparent.
        if (field.BgColor.Alpha > 0 && !field.BgColor.Equals((BindingContext as GridCellModel)?.CardBgColor ?? Colors.Transparent))
        {
            // Campo con color propio distinto al de la tarjeta: se dibuja como pastilla
            // con ese color y el texto centrado.
            pill.BackgroundColor = field.BgColor;
            pill.Padding = new Thickness(PillPaddingH, FieldPaddingV);
            pill.HorizontalOptions = ToHorizontalOptions(field.HorizontalTextAlignment);
            label.HorizontalTextAlignment = TextAlignment.Center;
        }
        else
        {
            // Campo sin dibujo (o del mismo color que la tarjeta): texto pelón dentro de
            // la celda, sin pastilla visible. Ocupa toda la zona disponible de la celda.
            pill.BackgroundColor = Colors.Transparent;
            pill.Padding = new Thickness(PlainPaddingH, FieldPaddingV);
            pill.HorizontalOptions = LayoutOptions.Fill;
            label.HorizontalTextAlignment = field.HorizontalTextAlignment;
        }

        // El toque por campo solo se gestiona cuando la tarjeta no abre el formulario
        // al tocarla; el recognizer se añade una única vez por pastilla.
        var shouldHandleTap = BindingContext is GridCellModel vm && !vm.OpensFormOnTap;
        if (shouldHandleTap)
        {
            if (pill.GestureRecognizers.Count == 0)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnFieldTapped;
                pill.GestureRecognizers.Add(tap);
            }
        }
        else if (pill.GestureRecognizers.Count > 0)
        {
            // Removes the tap when this model opens the form on tap, because pills are reused
            // across models.
            pill.GestureRecognizers.Clear();
        }
    }

    /// <summary>
    /// Start, Justify and any other value fall back to Start.
    /// </summary>
    private static LayoutOptions ToHorizontalOptions(TextAlignment alignment) => alignment switch
    {
        TextAlignment.Center => LayoutOptions.Center,
        TextAlignment.End => LayoutOptions.End,
        _ => LayoutOptions.Start,
    };

    private void ClearFieldsGrid()
    {
        FieldsGrid.Children.Clear();
        FieldsGrid.RowDefinitions.Clear();
        FieldsGrid.ColumnDefinitions.Clear();
    }

    //  Edición inline

    private void StartInlineEdit(Border pill, GridFieldModel field)
    {
        // Closes and reports any edit already open in this cell before the single Entry is pointed
        // at another field.
        CommitInlineEdit();

        _inlineEditor ??= CreateInlineEditor();
        _inlineEditor.Text = field.RawValue;
        _inlineEditor.Keyboard = field.FieldType == CustomFieldType.Text ? Keyboard.Default : Keyboard.Numeric;
        // A MaxLength of zero or less means no limit.
        _inlineEditor.MaxLength = field.MaxLength > 0 ? field.MaxLength : int.MaxValue;

        _editingContent = pill.Content;
        pill.Content = _inlineEditor;
        _editingPill = pill;
        _editingField = field;
        _activeEditingCell = this;

        _inlineEditor.Focus();
    }

    private Entry CreateInlineEditor()
    {
        var editor = new Entry
        {
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0)
        };
        // Both events commit; whichever fires second does nothing, because CloseInlineEditor
        // returns null once the state is cleared.
        editor.Completed += (_, _) => CommitInlineEdit();
        editor.Unfocused += (_, _) => CommitInlineEdit();
        return editor;
    }

    private void CommitInlineEdit()
    {
        // The state is cleared before callbacks run; the Entry keeps its text, so the new value is
        // read from it afterwards.
        var field = CloseInlineEditor();
        if (field == null)
            return;

        if (BindingContext is not GridCellModel vm)
            return;

        string newValue = _inlineEditor.Text ?? string.Empty;
        // Only a changed value that passes validation (or has no validator) is reported; otherwise
        // the edit is dropped and the pill shows its old label.
        if (newValue != field.RawValue &&
            (vm.ValidateFieldValue?.Invoke(field.FieldId, newValue) ?? true))
        {
            vm.FieldTapAction?.Invoke(field.FieldId, newValue);
        }
    }

    private void AbortInlineEdit()
    {
        CloseInlineEditor();
    }

    private GridFieldModel CloseInlineEditor()
    {
        // Returns null when no edit is open, so repeated closes do nothing.
        if (_editingPill == null || _editingField == null || _inlineEditor == null)
            return null;

        var field = _editingField;
        _editingPill.Content = _editingContent;
        _editingPill = null;
        _editingContent = null;
        _editingField = null;
        // The shared reference is cleared only if this cell owns it.
        if (_activeEditingCell == this)
            _activeEditingCell = null;
        return field;
    }

    //  Interacción del usuario

    private async void OnFieldTapped(object sender, TappedEventArgs e)
    {
        if (sender is not Border pill || BindingContext is not GridCellModel vm || vm.IsLocked)
            return;

        if (_activeEditingCell != null && _activeEditingCell != this)
        {
            _activeEditingCell.CommitInlineEdit();
            // Waits 250 ms after committing the other cell's edit before looking up this tapped
            // field.
            await Task.Delay(250);
        }

        // Undoes the row * 2 mapping: grid row 4 gives field row 2; the field is then matched on
        // that row and its start column.
        var row = Grid.GetRow(pill) / 2;
        var column = Grid.GetColumn(pill);
        var field = vm.Fields.FirstOrDefault(x => x.Row == row && x.Column == column);
        if (field == null)
            return;

        // Only fields that can be edited inline and are editable open the editor; all others
        // report their current raw value.
        if (field is { IsInlineEditType: true, IsEditable: true })
            StartInlineEdit(pill, field);
        else
            vm.FieldTapAction?.Invoke(field.FieldId, field.RawValue);
    }

    private async void OnOpenFormTapped(object sender, System.EventArgs e)
    {
        // The command runs only after the whole animation, about 500 ms, and is checked for lock
        // state and CanExecute after it ends.
        await RunScaleAnimation(OpenIcon);
        if (BindingContext is GridCellModel vm && !vm.IsLocked
            && vm.OpenFormCommand?.CanExecute(vm.OpenFormCommandParameter) == true)
        {
            vm.OpenFormCommand.Execute(vm.OpenFormCommandParameter);
        }
    }

    private async Task RunScaleAnimation(Microsoft.Maui.Controls.VisualElement view)
    {
        // Shrinks to 60% in 250 ms, then grows back to full size in another 250 ms.
        await view.ScaleTo(0.6, 250, Easing.CubicIn);
        await view.ScaleTo(1, 250, Easing.CubicOut);
    }
}
