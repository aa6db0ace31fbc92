using CommunityToolkit.Mvvm.ComponentModel;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// One custom object in the objects list: its id and name, the FontAwesome icon and colour it is
/// drawn with, whether it is one of the user's favourites, and its name with the search matches
/// marked. The favourite flag and the marked name change on a shown row, so they notify.
/// </summary>
public partial class ObjectMenuItem : ObservableObject
{
    public int Id { get; init; }

    public string Name { get; init; } = string.Empty;

    public string FaIcon { get; init; } = string.Empty;

    public Color IconColor { get; init; } = Colors.Gray;

    [ObservableProperty]
    private bool _isFavorite;

    [ObservableProperty]
    private FormattedString _highlightedName = new();
}
