using Microsoft.Maui.Controls;
using Streamline.Presentation.UI.ViewModels;

namespace Streamline.Presentation.UI.Pages;

public partial class GridViewPage : ContentPage
{
    private sealed partial class PageState
    {
    }
}
