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
	GeoJson = 5,

	/// <summary>
	/// Point piece of a line break, free or associated (not known when the piece is saved).
	/// </summary>
	PointElement = 6,

	/// <summary>
	/// Line piece of a line break, free or associated (not known when the piece is saved).
	/// </summary>
	LineElement = 7,

	// Older spelling.
	NotValidElement = Undefined
}
