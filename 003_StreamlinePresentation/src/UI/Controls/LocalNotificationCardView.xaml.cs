/*
 * Content view whose constructor only loads its XAML-defined layout; it adds no other behavior.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls;

public partial class LocalNotificationCardView : ContentView
{
    public LocalNotificationCardView()
    {
        InitializeComponent();
    }
}
