/*
 * Supplies the page's menu rows: each is a three-column grid with an icon, a highlighted name and
 * a favourite marker whose tap goes to a command on the enclosing page.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Streamline.Presentation.UI.ViewModels;

namespace Streamline.Presentation.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomObjectsListPage : ContentPage
    {
        /// <summary>
        /// Builds the row for each menu entry; every binding path but the favourite command's is
        /// relative to the ObjectMenuItem set as the row's BindingContext.
        /// </summary>
        private static DataTemplate CreateObjectMenuItemTemplate()
        {
            // The lambda runs once per realised row, so each row gets its own controls and
            // bindings.
            return new DataTemplate(() =>
            {
                // The star column takes whatever width the two auto columns leave: a 300-wide row
                // with 20-wide ends gives the name 260.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var iconLabel = new Label { VerticalOptions = LayoutOptions.Center };
                iconLabel.SetBinding(Label.TextColorProperty, nameof(ObjectMenuItem.IconColor));
                iconLabel.SetBinding(Label.TextProperty, nameof(ObjectMenuItem.FaIcon));
                // Reusing FaIcon as the semantic description gives screen readers the label's own
                // text.
                iconLabel.SetBinding(SemanticProperties.DescriptionProperty, nameof(ObjectMenuItem.FaIcon));
                grid.Add(iconLabel, 0, 0);

                var nameLabel = new Label { VerticalOptions = LayoutOptions.Center };
                nameLabel.SetBinding(Label.FormattedTextProperty, nameof(ObjectMenuItem.HighlightedName));
                grid.Add(nameLabel, 1, 0);

                var favoriteLabel = new Label { VerticalOptions = LayoutOptions.Center };
                var favoriteTap = new TapGestureRecognizer();
                // Path "." passes the row's ObjectMenuItem itself, so the command knows which
                // entry to toggle.
                favoriteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // FindAncestor walks up from the row to the CustomObjectsListPage, so the command
                // is looked up on the page, not the item.
                favoriteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ToggleFavoriteCommand),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CustomObjectsListPage))));
                favoriteLabel.GestureRecognizers.Add(favoriteTap);
                // The marker is shown only while IsFavorite is true.
                favoriteLabel.SetBinding(IsVisibleProperty, nameof(ObjectMenuItem.IsFavorite));
                grid.Add(favoriteLabel, 2, 0);

                return grid;
            });
        }
    }
}
