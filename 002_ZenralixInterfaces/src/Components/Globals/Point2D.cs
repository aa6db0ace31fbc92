namespace Zenralix.Interfaces.Components.Globals;

/// <summary>
/// A point on a drawing plane, e.g. a bend of a connector graph link in grid cell units.
/// </summary>
public class Point2D
{
	public double X { get; set; }
	public double Y { get; set; }
}
