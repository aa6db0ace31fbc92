/*
 * Maps a FlexType to the type string that the flex value constructors store in their type field.
 */
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

public static class FlexTypeString
{
    public static string GetValue(FlexType name)
    {
        // Each listed member returns its own name, e.g. FlexType.Numeric gives "Numeric", whatever
        // description it may carry.
        switch (name)
        {
            case FlexType.Unknown: return nameof(FlexType.Unknown);
            case FlexType.Check: return nameof(FlexType.Check);
            case FlexType.Text: return nameof(FlexType.Text);
            case FlexType.Numeric: return nameof(FlexType.Numeric);
            case FlexType.Date: return nameof(FlexType.Date);
            case FlexType.Time: return nameof(FlexType.Time);
            case FlexType.Enum: return nameof(FlexType.Enum);
            case FlexType.Media: return nameof(FlexType.Media);
            case FlexType.Set: return nameof(FlexType.Set);
            case FlexType.Inventory: return nameof(FlexType.Inventory);
            // Any other value uses GetDescription and falls back to "Unknown" when that returns
            // null.
            default:
                var result = name.GetDescription();
                return result ?? nameof(FlexType.Unknown);
        }
    }
}
