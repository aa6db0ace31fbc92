using System;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

/// <summary>
/// Finds the segment of a line (GeoJSON positions, [longitude, latitude]) that lies nearest to a
/// point, e.g. to split the line there.
/// </summary>
public static class LineSegmentFinder
{
	/// <summary>
	/// Returns the nearest segment, whose Start and End are the line's own vertices, so they can be
	/// matched back against the input. When the point equals a vertex, the result is that vertex as
	/// both Start and End, so that splitting there does not repeat it. Returns null when the line
	/// has fewer than two usable points.
	/// </summary>
	public static LineSegment? Find(double[][] linePoints, Coordinates point)
	{
		if (linePoints == null || linePoints.Length < 2)
		{
			return null;
		}

		foreach (var vertex in linePoints)
		{
			if (IsPosition(vertex) && vertex[0] == point.Longitude && vertex[1] == point.Latitude)
			{
				var coordinates = ToCoordinates(vertex);
				return new LineSegment(coordinates, coordinates);
			}
		}

		// Distances are compared on a local plane: longitude differences shrink with the cosine of
		// the latitude, which keeps the nearest segment right at any latitude for short distances.
		var scale = Math.Cos(point.Latitude * Math.PI / 180.0);
		LineSegment? nearest = null;
		var nearestDistance = double.MaxValue;

		for (var i = 1; i < linePoints.Length; i++)
		{
			var start = linePoints[i - 1];
			var end = linePoints[i];
			if (!IsPosition(start) || !IsPosition(end))
			{
				continue;
			}

			var distance = SquaredDistanceToSegment(
				point.Longitude * scale, point.Latitude,
				start[0] * scale, start[1],
				end[0] * scale, end[1]);

			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = new LineSegment(ToCoordinates(start), ToCoordinates(end));
			}
		}

		return nearest;
	}

	/// <summary>
	/// Returns the point of the line nearest to the point, on the nearest segment and the same
	/// local plane; null when the line has fewer than two usable points.
	/// </summary>
	public static Coordinates? ClosestPoint(double[][] linePoints, Coordinates point)
	{
		if (Find(linePoints, point) is not { } segment)
		{
			return null;
		}

		var (start, end) = (segment.Start, segment.End);
		var scale = Math.Cos(point.Latitude * Math.PI / 180.0);
		var t = Projection(
			point.Longitude * scale, point.Latitude,
			start.Longitude * scale, start.Latitude,
			end.Longitude * scale, end.Latitude);
		return new Coordinates(start.Latitude + t * (end.Latitude - start.Latitude), start.Longitude + t * (end.Longitude - start.Longitude));
	}

	private static bool IsPosition(double[] position) => position != null && position.Length >= 2;

	private static Coordinates ToCoordinates(double[] position) => new Coordinates(position[1], position[0]);

	private static double SquaredDistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
	{
		var t = Projection(px, py, ax, ay, bx, by);
		var cx = ax + t * (bx - ax) - px;
		var cy = ay + t * (by - ay) - py;
		return cx * cx + cy * cy;
	}

	/// <summary>
	/// Where the point projects onto the segment, from 0 at its start to 1 at its end: clamped to
	/// the segment's ends; a zero-length segment is treated as its start point.
	/// </summary>
	private static double Projection(double px, double py, double ax, double ay, double bx, double by)
	{
		var dx = bx - ax;
		var dy = by - ay;
		var lengthSquared = dx * dx + dy * dy;
		var t = lengthSquared > 0 ? ((px - ax) * dx + (py - ay) * dy) / lengthSquared : 0;
		return Math.Max(0, Math.Min(1, t));
	}
}
