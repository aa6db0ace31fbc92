/*
 * Builds in code the row view for one object menu item: a three-column grid holding a rounded,
 * coloured icon tile, a name label and a star button for favorites. Each displayed value is bound
 * to the row's binding context, which must expose IconColor, FaIcon, HighlightedName and
 * IsFavorite. The star button calls the page's ToggleFavoriteCommand and passes the item itself.
 * The icon converters are looked up by key, first in the page's resources and then in the
 * application's.
 */
using CommunityToolkit.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : ContentPage
{
    /// <summary>
    /// Builds the row shown for a single <c>ObjectMenuItem</c> in the list.
    /// </summary>
    private View CreateObjectMenuItemView()
    {
        // The fixed 56 column holds the 40-wide icon tile, the star column gives the name all
        // remaining width, and the last 40 column fits the button exactly.
        var grid = new Grid
        {
            Padding = new Thickness(16, 10),
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(56)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(40))
            }
        };

        // The framework switches visual states by name, so these group and state names must be
        // spelled exactly like this.
        var commonStates = new VisualStateGroup { Name = "CommonStates" };
        // The empty Normal state lets the grid drop the Selected background when the row is no
        // longer selected.
        commonStates.States.Add(new VisualState { Name = "Normal" });
        var selectedState = new VisualState { Name = "Selected" };
        selectedState.Setters.Add(new Setter
        {
            Property = VisualElement.BackgroundColorProperty,
            Value = new AppThemeColor
            {
                Light = Color.FromArgb("#18000000"),
                Dark = Color.FromArgb("#33FFFFFF")
            }.GetBinding()
        });
        commonStates.States.Add(selectedState);
        VisualStateManager.SetVisualStateGroups(grid, new VisualStateGroupList { commonStates });

        var iconBorder = new Border
        {
            Stroke = Brush.Transparent,
            WidthRequest = 40,
            HeightRequest = 40,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
        };
        Grid.SetColumn(iconBorder, 0);
        // The tile's colour comes from the item, so each row can show a different tile colour.
        iconBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconColor"));

        var iconLabel = new Label
        {
            FontSize = 18,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        // Text and font family both come from FaIcon through separate converters. If a key is not
        // found, the lookup returns null and the binding runs with no converter.
        iconLabel.SetBinding(Label.TextProperty,
            new Binding("FaIcon", converter: (IValueConverter)FindStaticResource("FaIconConverter")));
        iconLabel.SetBinding(Label.FontFamilyProperty,
            new Binding("FaIcon", converter: (IValueConverter)FindStaticResource("FaFontFamilyConverter")));
        iconBorder.Content = iconLabel;
        grid.Children.Add(iconBorder);

        var nameLabel = new Label
        {
            FontSize = 16,
            Margin = new Thickness(12, 0, 0, 0),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(nameLabel, 1);
        // This binds FormattedText, not Text, so HighlightedName must supply formatted text.
        nameLabel.SetBinding(Label.FormattedTextProperty, new Binding("HighlightedName"));
        nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#212121"), Color.FromArgb("#E1E1E1"));
        grid.Children.Add(nameLabel);

        var favoriteButton = new Button
        {
            BackgroundColor = Colors.Transparent,
            BorderWidth = 0,
            Text = "\uF005",
            FontFamily = "FontAwesomeSolid",
            FontSize = 18,
            WidthRequest = 40,
            HeightRequest = 40,
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(favoriteButton, 2);
        favoriteButton.SetAppThemeColor(Button.TextColorProperty, Color.FromArgb("#CACACA"), Color.FromArgb("#787878"));
        // With FindAncestor the source is the enclosing page object itself, not its binding
        // context, so ToggleFavoriteCommand must be a property of the page.
        favoriteButton.SetBinding(Button.CommandProperty,
            new Binding("ToggleFavoriteCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CustomObjectsListPage))));
        // "." binds the row's whole item as the parameter, which tells the command which item to
        // toggle.
        favoriteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

        // While IsFavorite matches, the star turns orange. Otherwise it keeps the grey theme
        // colour set on the button.
        var favoriteTrigger = new DataTrigger(typeof(Button))
        {
            Binding = new Binding("IsFavorite"),
            Value = "True"
        };
        favoriteTrigger.Setters.Add(new Setter
        {
            Property = Button.TextColorProperty,
            Value = Color.FromArgb("#F5A623")
        });
        favoriteButton.Triggers.Add(favoriteTrigger);
        grid.Children.Add(favoriteButton);

        return grid;
    }

    /// <summary>
    /// Looks a resource up in the page's and then the application's resources.
    /// </summary>
    private object FindStaticResource(string key)
    {
        // The page is checked first, so a page resource overrides an application resource with the
        // same key.
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        // Returns null when neither dictionary has the key, or when no application is available.
        return null;
    }
}
