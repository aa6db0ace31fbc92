using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Streamline.Presentation.Helpers;

/// <summary>
/// Image names of the custom action icons.
/// </summary>
public static class IconHelper
{
    /// <summary>
    /// The image of an action's icon: "ic_" and the server's name of the icon (the description of
    /// the CustomActionIcon of the same value, which the presenter types mirror), or "ic_phone"
    /// for the phone. The default type has no icon and gives null, so its title is shown instead.
    /// </summary>
    public static string? GetIconName(CustomActionPresenterItemTypes type)
    {
        if (type == CustomActionPresenterItemTypes.Default) return null;

        var name = type == CustomActionPresenterItemTypes.Phone
            ? "phone"
            : ((CustomActionIcon)(byte)type).GetDescription();
        return $"ic_{name}.png";
    }
}
