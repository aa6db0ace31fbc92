namespace Streamline.Presentation.Helpers;

/// <summary>
/// Sizes shared by the XAML of the grid pages.
/// </summary>
public static class UiConstants
{
    /// <summary>
    /// Space left and right of a grid card and of a group header.
    /// </summary>
    public static readonly Thickness GridCellSidePadding = new(16, 0);
}
