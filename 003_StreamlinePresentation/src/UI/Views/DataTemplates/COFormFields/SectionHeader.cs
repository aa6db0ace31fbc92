/*
 * A MAUI content view whose layout is defined in paired XAML markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Streamline.Presentation.UI.ViewModels.COForm;

namespace Streamline.Presentation.UI.Views.DataTemplates.COFormFields;

public partial class SectionHeader : ContentView
{
    public SectionHeader()
    {
        // Loads that XAML; named child elements stay null until this runs.
        InitializeComponent();
    }
}
