using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

/// <summary>
/// Lookup tables for map appearance names: point icon names to <see cref="PointIcon"/> and link
/// types to stroke dash arrays. Names that are not in a table fall back to the caller's default.
/// </summary>
public static class Constants
{
	public static IReadOnlyDictionary<string, PointIcon> Icons { get; } = new Dictionary<string, PointIcon>
	{
		{ "circle", PointIcon.circle },
		{ "point", PointIcon.point },
		{ "line", PointIcon.line }
	};

	/// <summary>
	/// An empty array means a solid line.
	/// </summary>
	public static IReadOnlyDictionary<string, int[]> LineStyles { get; } = new Dictionary<string, int[]>
	{
		{ "solid", new int[0] },
		{ "dashed", new[] { 10, 6 } },
		{ "dotted", new[] { 2, 4 } }
	};
}
