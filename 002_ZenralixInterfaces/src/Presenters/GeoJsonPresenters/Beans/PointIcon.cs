namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

/// <summary>
/// Legend and marker icon of a map object. The names are lower case because they are the icon
/// names used in the map data ("marker-symbol"); circle is the fallback for unknown point icons.
/// </summary>
public enum PointIcon
{
	circle,
	point,
	line
}
