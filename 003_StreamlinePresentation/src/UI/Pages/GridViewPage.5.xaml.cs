namespace Streamline.Presentation.UI.Pages;

using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;

[QueryProperty(nameof(CoId), "coId")]
public partial class GridViewPage : ContentPage
{
    public GridViewPage(GridViewPageVM vm)
    {
        InitializeComponent();
        // The view model comes in through the constructor, so the page has to be resolved from the
        // service container.
        BindingContext = vm;
    }

    /// <summary>
    /// The heading and the separator both bind IsVisible to Group.HasHeader, so a group without a
    /// heading shows neither line. The template's binding context is the group.
    /// </summary>
    private static DataTemplate CreateGroupHeaderTemplate() =>
        new DataTemplate(() =>
        {
            var header = new Label();
            header.SetBinding(Label.TextProperty, nameof(Group.Header));
            header.SetBinding(VisualElement.IsVisibleProperty, nameof(Group.HasHeader));

            var separator = new BoxView { HeightRequest = 1 };
            separator.SetBinding(VisualElement.IsVisibleProperty, nameof(Group.HasHeader));

            return new VerticalStackLayout { Children = { header, separator } };
        });
}
