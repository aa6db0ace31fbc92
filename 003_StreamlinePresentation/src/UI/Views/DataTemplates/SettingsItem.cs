/*
 * Code-behind for a MAUI ContentView; its constructor builds the markup-defined content through
 * InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace Streamline.Presentation.UI.Views.DataTemplates;

public partial class SettingsItem : ContentView
{
    public SettingsItem()
    {
        InitializeComponent();
    }
}
