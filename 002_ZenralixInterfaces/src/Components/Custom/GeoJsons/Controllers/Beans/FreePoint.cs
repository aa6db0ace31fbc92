/*
 * Point geometry with no record link, holding its coordinates, GeoJSON id, field id and type
 * string.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public struct FreePoint : IGeoElement
{
    public Coordinates Coordinates { get; set; }
    public int GeoJsonId { get; set; }
    public int FieldId { get; set; }
    public string Type { get; set; }
}
