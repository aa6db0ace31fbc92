/*
 * Geometry kinds of map data, stored as a byte; Polygon is zero.
 */
namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

public enum MapDataType : byte {
	Polygon = 0,
	Line = 1,
	Point = 2
}
