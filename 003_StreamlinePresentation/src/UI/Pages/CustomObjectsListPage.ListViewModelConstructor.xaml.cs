/*
 * Builds the page's XAML-defined controls, then binds them to the list view model the constructor
 * receives.
 */
using Streamline.Presentation.UI.Pages.ViewModels;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : ContentPage
{
	public CustomObjectsListPage(CustomObjectsListViewModel viewModel)
	{
		InitializeComponent();
        BindingContext=viewModel;
	}
}
