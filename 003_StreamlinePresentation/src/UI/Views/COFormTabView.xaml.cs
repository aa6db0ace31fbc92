/*
 * Builds a form tab's view in code: a grouped list with single selection, whose rows come from two
 * templates that a template selector picks for each item, one for form fields and one for related
 * lists. Each row binds to its own item view model. The field template lays out title, value and
 * action in a four-column grid, and boolean properties on the item show or hide its cells.
 * Selection serves only as a tap signal: the handler clears it at once and runs the item's tap
 * command. Converter and style lookups check the view's own resources before the application's.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Streamline.Presentation.UI.ViewModels.Beans;
using Streamline.Presentation.UI.ViewModels.COForm;
using Streamline.Presentation.UI.Views.DataTemplates.COFormFields;

namespace Streamline.Presentation.UI.Views;

/// <summary>
/// A form tab's content (its binding context is the tab's view model): the tab's sections as
/// groups under their headers, field rows and related-list rows by the template selector. A tap on
/// a row selects it, which hands the row to its group's tap command and clears the selection.
/// </summary>
public partial class COFormTabView : ContentView
{
    public COFormTabView()
    {
        // Each template is created once here, but its factory lambda runs for every row that is
        // realised, so the resource lookups inside the factories repeat per row.
        var list = new CollectionView
        {
            IsGrouped = true,
            SelectionMode = SelectionMode.Single,
            GroupHeaderTemplate = new DataTemplate(() => new SectionHeader()),
            ItemTemplate = new COFormFieldTemplateSelector
            {
                FieldTemplate = CreateFormItemTemplate(),
                RelatedTemplate = CreateRelatedItemTemplate()
            }
        };
        // Bound by name to the inherited binding context, so the list stays empty until the tab
        // view model is set. Each section is one group, drawn under a SectionHeader.
        list.SetBinding(ItemsView.ItemsSourceProperty, nameof(COFormTabViewModel.Sections));
        list.SelectionChanged += (_, args) =>
        {
            // Items that are not IGroupItem are ignored. This also ends the handler when the reset
            // below raises the event again with an empty selection.
            if (args.CurrentSelection.FirstOrDefault() is not IGroupItem item)
                return;
            // Cleared before the command runs, so tapping the same row again is a new selection
            // change. Without the reset, a second tap on an already selected row would raise
            // nothing.
            list.SelectedItem = null;
            // The item is passed as its own command parameter, and a null command makes the tap do
            // nothing.
            item.ItemTapCommand?.Execute(item);
        };
        Content = list;
    }

    /// <summary>
    /// Runs only when the garbage collector finalizes the view, so the debug line shows that an
    /// instance was collected.
    /// </summary>
    ~COFormTabView()
    {
        System.Diagnostics.Debug.WriteLine("Destructor Has been Called");
    }

    /// <summary>
    /// Looks in this view's Resources first and falls back to the application's dictionary, so a
    /// key defined in both resolves to the view's value.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        // Returns null when neither dictionary has the key or there is no current application, and
        // callers cast the result directly.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    private DataTemplate CreateFormItemTemplate()
    {
        return new DataTemplate(() =>
        {
            // Looked up inside the factory, so each new row resolves the converter again.
            var invertedBoolConverter = (IValueConverter)FindResource("InvertedBoolConverter");

            // Columns are icon, title (takes the remaining width), spare, and icon. Rows are
            // header, a one-unit row for the separator, value or action, and bottom divider.
            var grid = new Grid
            {
                BackgroundColor = Colors.White,
                Padding = new Thickness(12, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(1)),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                }
            };

            // Row 0: file icon, title and status icon
            var fileIconLabel = new Label
            {
                Text = "\uF030",
                FontFamily = "FontAwesomeSolid",
                FontSize = 16,
                TextColor = Color.FromArgb("#757575"),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 6, 0)
            };
            // Shown only for fields whose item reports a file type.
            fileIconLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.IsFileType));
            grid.Add(fileIconLabel, 0, 0);

            var titleLabel = new Label
            {
                Style = (Style)FindResource("FieldLabelStyle")
            };
            titleLabel.SetBinding(Label.TextProperty, nameof(COFormItemViewModel.Title));
            titleLabel.SetBinding(Label.TextColorProperty, nameof(COFormItemViewModel.TitleColor));
            grid.Add(titleLabel, 1, 0);
            // Spanning columns 1 and 2 leaves column 3 to the status icon, so a long title stops
            // before it.
            Grid.SetColumnSpan(titleLabel, 2);

            var statusIconLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20
            };
            statusIconLabel.SetBinding(Label.TextProperty, nameof(COFormItemViewModel.StatusFaIconChar));
            statusIconLabel.SetBinding(Label.TextColorProperty, nameof(COFormItemViewModel.StatusFaIconColor));
            // The glyph, its colour and its visibility all come from the item, so a field with no
            // status shows an empty fixed 20-wide slot only when HasStatusFaIcon is true.
            statusIconLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.HasStatusFaIcon));
            grid.Add(statusIconLabel, 3, 0);

            // Row 1: separator
            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromArgb("#66F5F2F2")
            };
            grid.Add(separator, 0, 1);
            // Spans all four columns so the line runs under the whole header row.
            Grid.SetColumnSpan(separator, 4);

            // Row 2: value (text, icon or colour)
            var valueGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                MinimumHeightRequest = 20
            };
            // This grid and the options layout below share columns 0–1 of row 2. The inverted
            // binding here and the direct binding there on IsRadioGroupType make exactly one of
            // them visible.
            valueGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(COFormItemViewModel.IsRadioGroupType), converter: invertedBoolConverter));

            var stringValueLabel = new Label
            {
                FontSize = 15,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            stringValueLabel.SetBinding(Label.TextProperty, nameof(COFormItemViewModel.StringValue));
            stringValueLabel.SetBinding(Label.TextColorProperty, nameof(COFormItemViewModel.StringValueColor));
            stringValueLabel.SetBinding(Label.FontAttributesProperty, nameof(COFormItemViewModel.StringValueFontAttributes));
            stringValueLabel.SetBinding(Label.FontFamilyProperty, nameof(COFormItemViewModel.StringValueFontFamily));
            stringValueLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.IsStringType));
            // The string label, value icon and colour swatch are stacked in the same cell of
            // valueGrid. Each has its own visibility flag, so the item's type flags decide which
            // of them shows.
            valueGrid.Children.Add(stringValueLabel);

            var valueIconLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                FontSize = 15,
                TextColor = Color.FromArgb("#4A5565"),
                VerticalOptions = LayoutOptions.Center
            };
            valueIconLabel.SetBinding(Label.TextProperty, nameof(COFormItemViewModel.ValueFaIconChar));
            valueIconLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.HasValueFaIcon));
            valueGrid.Children.Add(valueIconLabel);

            var colorBorder = new Border
            {
                WidthRequest = 24,
                HeightRequest = 24,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) }
            };
            colorBorder.SetBinding(VisualElement.BackgroundColorProperty, nameof(COFormItemViewModel.ColorValue));
            colorBorder.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.IsColorType));
            // The swatch's fill is the item's ColorValue itself, drawn as a 24×24 rounded square
            // without a stroke.
            valueGrid.Children.Add(colorBorder);

            grid.Add(valueGrid, 0, 2);
            Grid.SetColumnSpan(valueGrid, 2);

            // Row 2: radio group options
            var optionsLayout = new HorizontalStackLayout
            {
                Spacing = 12,
                HorizontalOptions = LayoutOptions.Start
            };
            // One child is built per entry of OptionsValue, each bound to that option item rather
            // than to the field.
            optionsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(COFormItemViewModel.OptionsValue));
            optionsLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.IsRadioGroupType));
            // Uses the option template, so every option gets its own mark, name and tap.
            BindableLayout.SetItemTemplate(optionsLayout, CreateFieldOptionTemplate());
            grid.Add(optionsLayout, 0, 2);
            Grid.SetColumnSpan(optionsLayout, 2);

            // Row 2: action text and action icon
            var actionTextLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                FontSize = 12,
                MaximumWidthRequest = 150,
                TextColor = Color.FromArgb("#0084FF")
            };
            actionTextLabel.SetBinding(Label.TextProperty, nameof(COFormItemViewModel.ActionText));
            actionTextLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.ShowActionText));
            var actionTextTap = new TapGestureRecognizer();
            actionTextTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(COFormItemViewModel.TouchFieldActionCommand));
            // "." passes the row's view model as the parameter, so the shared command knows which
            // field was touched. The icon tap below binds the same command and parameter.
            actionTextTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            actionTextLabel.GestureRecognizers.Add(actionTextTap);
            grid.Add(actionTextLabel, 2, 2);
            // Spans columns 2–3 and is capped at 150 wide with tail truncation, so long action
            // text is cut with an ellipsis instead of pushing the value aside.
            Grid.SetColumnSpan(actionTextLabel, 2);

            var actionIconLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                FontSize = 18,
                WidthRequest = 24,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            actionIconLabel.SetBinding(Label.TextProperty, nameof(COFormItemViewModel.ActionFaIconChar));
            actionIconLabel.SetBinding(Label.TextColorProperty, nameof(COFormItemViewModel.ActionFaIconColor));
            actionIconLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(COFormItemViewModel.ShowActionFaIcon));
            var actionIconTap = new TapGestureRecognizer();
            actionIconTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(COFormItemViewModel.TouchFieldActionCommand));
            actionIconTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            actionIconLabel.GestureRecognizers.Add(actionIconTap);
            // Placed in column 3, inside the span of the action text; the two have separate
            // visibility flags.
            grid.Add(actionIconLabel, 3, 2);

            // Row 3: bottom divider, hidden for the last item
            var bottomDivider = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromArgb("#E2E8F0")
            };
            bottomDivider.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(COFormItemViewModel.IsLast), converter: invertedBoolConverter));
            grid.Add(bottomDivider, 0, 3);
            Grid.SetColumnSpan(bottomDivider, 4);

            return grid;
        });
    }

    /// <summary>
    /// One option of a row drawn as a radio group: its mark (filled when selected) and its name;
    /// a tap selects it.
    /// </summary>
    private static DataTemplate CreateFieldOptionTemplate()
    {
        return new DataTemplate(() =>
        {
            var mark = new Label
            {
                Text = "\uF111",
                FontFamily = "FontAwesomeRegular",
                FontSize = 15,
                TextColor = Color.FromArgb("#4C70A9"),
                VerticalOptions = LayoutOptions.Center
            };
            // While IsSelected is true the trigger swaps in the filled glyph. When it turns false
            // the setter is undone and the label's base Text returns.
            var selected = new DataTrigger(typeof(Label)) { Binding = new Binding(nameof(FieldOptionItem.IsSelected)), Value = true };
            selected.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uF192" });
            mark.Triggers.Add(selected);

            var name = new Label { FontSize = 15, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, nameof(FieldOptionItem.Name));

            var option = new HorizontalStackLayout { Spacing = 4, Children = { mark, name } };
            // No CommandParameter is bound, so the command receives null and acts on the option
            // item it belongs to.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FieldOptionItem.SelectSelfCommand));
            option.GestureRecognizers.Add(tap);
            return option;
        });
    }

    /// <summary>
    /// A related list (or reference-to-list entry) of the record: its name and how many records it
    /// holds, with a divider below all but the last.
    /// </summary>
    private DataTemplate CreateRelatedItemTemplate()
    {
        return new DataTemplate(() =>
        {
            // Resolved per row through the same view-then-application lookup as the field
            // template.
            var invertedBoolConverter = (IValueConverter)FindResource("InvertedBoolConverter");
            var label = new Label { FontSize = 15, TextColor = Color.FromArgb("#212121"), VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, nameof(IRelatedItemViewModel.Label));
            var count = new Label { FontSize = 12, TextColor = Color.FromArgb("#757575"), VerticalOptions = LayoutOptions.Center };
            // Count is bound straight to Text, so the label shows its default string form.
            count.SetBinding(Label.TextProperty, nameof(IRelatedItemViewModel.Count));
            var divider = new BoxView { HeightRequest = 1, BackgroundColor = Color.FromArgb("#E2E8F0") };
            divider.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(IRelatedItemViewModel.IsLast), converter: invertedBoolConverter));

            // The name takes the remaining width and the count sits right-aligned in an auto-sized
            // column. The second row holds only the divider.
            var grid = new Grid
            {
                BackgroundColor = Colors.White,
                Padding = new Thickness(12, 8),
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
            };
            grid.Add(label, 0, 0);
            grid.Add(count, 1, 0);
            grid.Add(divider, 0, 1);
            // Spanning both columns lets the divider run under name and count alike.
            Grid.SetColumnSpan(divider, 2);
            return grid;
        });
    }
}
