/*
 * String type codes whose names match five GeoObjectElementType members. PointElement, LineElement
 * and Undefined have no code here.
 */
namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;

public static class GeoObjectType {
	public const string FreePoint = "free_point";
	public const string FreeLine = "free_line";
	public const string AssociatedPoint = "associated_point";
	public const string AssociatedLine = "associated_line";
	public const string GeoJson = "geo_json";
}
