/*
 * Constructs the page with no arguments and loads its XAML-defined content.
 */
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using System.Runtime.CompilerServices;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : ContentPage
{
    public CustomObjectsListPage()
    {
        InitializeComponent();


    }
}
