/*
 * Values are explicit, and Empty is 0, the default value.
 */
namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans
{
	public enum GeoIcon
	{
		Empty = 0,

		Polyline = 1,
		Circle = 2,
		Rectangle = 3,
		Ring = 4,
		Square = 5,
		Triangle = 6,
		Hexagon = 7,
		Octagon = 8
	}
}
