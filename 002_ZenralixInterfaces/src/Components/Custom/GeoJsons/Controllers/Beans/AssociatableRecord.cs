/*
 * A mutable value type that holds an associated CoId, an associated CiId and a field id.
 */
namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public struct AssociatableRecord
{
    public int AssociatedCoId { get; set; }
    public int AssociatedCiId { get; set; }
    public int FieldId { get; set; }
}
