/*
 * Content view whose visual layout comes entirely from its paired XAML markup.
 */
using Microsoft.Maui.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Views.DataTemplates
{
    public partial class SettingsHeader : ContentView
    {
        public SettingsHeader()
        {
            // Builds the XAML-defined child elements, which don't exist before this call.
            InitializeComponent();
        }
    }
}
