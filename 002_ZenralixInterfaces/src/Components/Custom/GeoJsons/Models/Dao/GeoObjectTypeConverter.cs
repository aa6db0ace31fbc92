/*
 * Maps GeoObjectElementType values to the snake_case strings used by the data layer, and back
 * again. The two switches mirror each other, so each of the five named types round-trips to
 * itself. A type added to the enum needs a case in both methods.
 */
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;

public static class GeoObjectTypeConverter
{
    /// <summary>
    /// Undefined and any value outside the listed cases both return the empty result. That means
    /// Undefined has no string of its own.
    /// </summary>
    public static string FromModel(GeoObjectElementType modelType)
    {
        switch (modelType)
        {
            case GeoObjectElementType.FreePoint:
                return "free_point";
            case GeoObjectElementType.FreeLine:
                return "free_line";
            case GeoObjectElementType.AssociatedPoint:
                return "associated_point";
            case GeoObjectElementType.AssociatedLine:
                return "associated_line";
            case GeoObjectElementType.GeoJson:
                return "geo_json";
            case GeoObjectElementType.Undefined:
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. An unknown string or a null input falls to the default
    /// arm and becomes Undefined.
    /// </summary>
    public static GeoObjectElementType ToModel(string daoType)
    {
        switch (daoType)
        {
            case "free_point":
                return GeoObjectElementType.FreePoint;
            case "free_line":
                return GeoObjectElementType.FreeLine;
            case "associated_point":
                return GeoObjectElementType.AssociatedPoint;
            case "associated_line":
                return GeoObjectElementType.AssociatedLine;
            case "geo_json":
                return GeoObjectElementType.GeoJson;
            default:
                return GeoObjectElementType.Undefined;
        }
    }
}
