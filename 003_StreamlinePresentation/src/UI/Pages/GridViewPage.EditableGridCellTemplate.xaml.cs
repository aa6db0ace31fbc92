/*
 * Creates a new EditableGridCell on each template load and gives it its own empty name scope.
 */
namespace Streamline.Presentation.UI.Pages {
public partial class GridViewPage : Microsoft.Maui.Controls.ContentPage {
    private  sealed class EditableGridCellTemplate {
    internal System.Object LoadDataTemplate() {
    var _rootnamescope = new Microsoft.Maui.Controls.Internals.NameScope();
    global::Streamline.Presentation.UI.Controls.EditableGridCell @return = new global::Streamline.Presentation.UI.Controls.EditableGridCell();
    // Each call makes a new scope, so names registered in one cell stay separate from other cells.
    global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(@return, _rootnamescope);
    return @return;
    }
    }
}
}
