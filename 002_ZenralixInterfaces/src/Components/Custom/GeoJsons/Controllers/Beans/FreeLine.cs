/*
 * Line geometry with no record link, holding its points, GeoJSON id, field id and type string.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public struct FreeLine : IGeoElement
{
    public IList<Coordinates> Points { get; set; }
    public int GeoJsonId { get; set; }
    public int FieldId { get; set; }
    public string Type { get; set; }
}
