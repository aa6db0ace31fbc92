/*
 * Declares a .NET MAUI page whose CoId property receives the "coId" query parameter during Shell
 * navigation.
 */
using Microsoft.Maui.Controls;

namespace Streamline.Presentation.UI.Pages
{
    [QueryProperty(nameof(CoId), "coId")]
    public partial class GridViewPage : ContentPage
    {
        private sealed class InnerState
        {
            public InnerState()
            {
            }
        }
    }
}
