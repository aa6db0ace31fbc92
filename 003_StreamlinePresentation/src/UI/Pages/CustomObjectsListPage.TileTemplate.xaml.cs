using Microsoft.Maui.Controls;

namespace Streamline.Presentation.UI.Pages
{
    public partial class CustomObjectsListPage : ContentPage
    {
    }
}
