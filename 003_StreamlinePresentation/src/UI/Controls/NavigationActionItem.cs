namespace Streamline.Presentation.UI.Controls;

/// <summary>
/// An action in a page's title bar (<see cref="NavigationTitleView"/>): shown as its icon when it
/// has one, else as its title; tapping it reports its Id.
/// </summary>
public class NavigationActionItem
{
    public int Id { get; set; }

    public string? Icon { get; set; }

    public string? Title { get; set; }

    public bool IsEnabled { get; set; } = true;
}
