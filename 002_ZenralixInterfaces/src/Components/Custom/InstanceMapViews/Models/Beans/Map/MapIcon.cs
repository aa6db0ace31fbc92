/*
 * Icon shapes for map items, stored as a byte, with Circle as zero.
 */
namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

public enum MapIcon : byte {
	Circle = 0,
	Rectangle = 1,
	Ring = 2,
	Square = 3,
	Triangle = 4,
	Hexagon = 5,
	Octagon = 6,
	Icon = 7
}
