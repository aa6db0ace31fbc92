using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

/// <summary>
/// One segment of a line, from vertex Start to vertex End. Start equal to End means a single
/// vertex: the point searched for lies exactly on that vertex.
/// </summary>
public readonly struct LineSegment
{
	public Coordinates Start { get; }
	public Coordinates End { get; }

	public LineSegment(Coordinates start, Coordinates end)
	{
		Start = start;
		End = end;
	}
}
