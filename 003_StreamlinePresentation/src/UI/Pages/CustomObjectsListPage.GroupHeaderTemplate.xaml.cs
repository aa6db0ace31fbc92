/*
 * Builds a group-header label for the custom objects list, showing each group's Header text and
 * collapsing to nothing when HasHeader is false.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Streamline.Presentation.UI.Pages
{
    public partial class CustomObjectsListPage : ContentPage
    {
        /// <summary>
        /// Creates a new Label on every call, so each group header gets its own instance.
        /// </summary>
        object LoadDataTemplate()
        {
            var item = new Label
            {
                FontSize = 13d,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(16, 12, 16, 4),
            };
            item.SetBinding(Label.TextProperty, new Binding("Header"));
            // The first color applies in the light theme, the second in the dark theme.
            item.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#6E6E6E"), Color.FromArgb("#919191"));

            var noHeaderTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("HasHeader"),
                Value = "False",
            };
            // Zero height together with zero padding keeps a group without a header from leaving
            // an empty strip.
            noHeaderTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
            noHeaderTrigger.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(0) });
            item.Triggers.Add(noHeaderTrigger);

            return item;
        }
    }
}
