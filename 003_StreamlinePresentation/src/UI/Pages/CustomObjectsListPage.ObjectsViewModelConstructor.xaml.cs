/*
 * Builds the objects list page around a view model supplied by its caller.
 */
using CommunityToolkit.Maui.Views;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : Microsoft.Maui.Controls.ContentPage
{
    public CustomObjectsListPage(ViewModels.ObjectsViewModel viewModel)
    {
        // Assigned before InitializeComponent, so XAML bindings already see this context.
        BindingContext = viewModel;
        InitializeComponent();
    }
}
