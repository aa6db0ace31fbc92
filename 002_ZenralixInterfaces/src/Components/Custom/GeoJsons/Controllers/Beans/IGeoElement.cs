/*
 * Identifies a mutable geo element by GeoJSON id, field id and type string.
 */
namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public interface IGeoElement {
	int GeoJsonId { get; set; }
	
	int FieldId { get; set; }
	
	string Type { get; set; }
}
