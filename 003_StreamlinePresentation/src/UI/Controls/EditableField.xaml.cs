/*
 * Code-behind for a MAUI content view whose layout is defined in its XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls;

public partial class EditableField : ContentView
{
    public EditableField()
    {
        // Loads the XAML-declared controls; named elements stay unset until this runs.
        InitializeComponent();
    }
}
