namespace Streamline.Presentation.UI.Pages;

using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;

[QueryProperty(nameof(CoId), "coId")]
public partial class GridViewPage : ContentPage
{
    /// <summary>
    /// Height of a group header, the gap it leaves between the cards of two groups.
    /// </summary>
    public const double CardSpacing = 32d;

    private readonly GridViewPageVM _vm;

    /// <summary>
    /// The page a route opens; the object comes with the route's coId.
    /// </summary>
    public GridViewPage() : this(MauiProgram.Container.Get<GridViewPageVM>())
    {
    }

    /// <summary>
    /// The records of the object, as the objects list and the object's tab open them.
    /// </summary>
    public GridViewPage(int coId) : this()
    {
        CoId = coId;
    }

    public GridViewPage(GridViewPageVM vm)
    {
        InitializeComponent();
        // The view model comes in through the constructor; the other constructors take it from the
        // service container.
        BindingContext = _vm = vm;
    }

    public int CoId
    {
        get => _vm.CoId;
        set => _vm.CoId = value;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // A related list shows the one view the form names.
        if (_vm.IsRelated)
            ToolbarItems.Remove(ViewSwitcher);
        _vm.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _vm.OnDisappearing();
    }

    private void OnActionInvoked(object sender, int id) => _vm.RunActionCommand.Execute(id);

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
