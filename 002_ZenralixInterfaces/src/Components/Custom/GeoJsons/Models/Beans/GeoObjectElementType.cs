namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

/// <summary>
/// Numeric counterpart of the GeoObjectType strings; 0 means undefined.
/// </summary>
public enum GeoObjectElementType : byte {
	Undefined = 0,
	FreePoint = 1,
	FreeLine = 2,
	AssociatedPoint = 3,
	AssociatedLine = 4,
	GeoJson = 5
}
