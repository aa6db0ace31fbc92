using Streamline.Presentation.UI.ViewModels;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// The report screen, opened by its route with the object's and the report view's ids.
/// </summary>
public partial class CoReportPage : ContentPage
{
    private readonly CoReportViewModel _viewModel = new();

    public CoReportPage()
    {
        InitializeComponent();
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel.OnDisappearing();
    }

    /// <summary>
    /// A link followed on a report's page goes to the presenter instead; loading the page itself
    /// (its data, with no link of its own) goes on.
    /// </summary>
    private void OnLinkNavigating(object sender, WebNavigatingEventArgs e)
    {
        if (e.NavigationEvent != WebNavigationEvent.NewPage || !Uri.TryCreate(e.Url, UriKind.Absolute, out var url) || url.Scheme is "about" or "data")
            return;
        e.Cancel = true;
        _viewModel.OpenLink(url.AbsolutePath, url.Query.TrimStart('?'));
    }
}
