/*
 * Base for map shapes, carrying a collection id and an index.
 */
namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;

public class GeoJsonElement
{
    public int CollectionId { get; set; }
    public int Index { get; set; }
}
