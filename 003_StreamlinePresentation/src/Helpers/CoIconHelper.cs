using Streamline.Presentation.Services;

namespace Streamline.Presentation.Helpers;

/// <summary>
/// Picks the icon and colour a custom object is shown with in the objects list.
/// </summary>
public static class CoIconHelper
{
    private const string DefaultIcon = "folder";

    private static readonly string[] Palette =
    [
        "4C70A9", "E57373", "81C784", "FFB74D", "64B5F6", "BA68C8", "4DB6AC", "F06292", "A1887F", "90A4AE"
    ];

    /// <summary>
    /// The FontAwesome icon whose name or search term matches the object's name (whole name first,
    /// then fewer words), else a folder; and a colour (hex without '#') from a fixed palette, the
    /// same for the same name on every run.
    /// </summary>
    public static (string Icon, string Color) PickFaIconAndColor(string name)
    {
        var icon = FontAwesomeService.GetSuitFaSymbol(name?.ToLowerInvariant() ?? string.Empty) ?? DefaultIcon;
        var sum = (name ?? string.Empty).Aggregate(0, (total, c) => total + c);
        return (icon, Palette[sum % Palette.Length]);
    }
}
