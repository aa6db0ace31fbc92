/*
 * Stitches a list of line features into one continuous chain of coordinates, using the first
 * feature as the seed. The seed's points are copied, then the chain is grown outward from its
 * start and then from its end. At each step, the first remaining feature with an endpoint matching
 * the current tip is taken out, turned to face the right way, and spliced on. Its far endpoint
 * becomes the new tip. The instance fields hold this working state and are replaced on each Append
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations
{
	public class LineSegmentsAppender
	{
		private const int DirectionBefore = 0;
		private const int DirectionAfter = 1;

		private IList<IPosition> _firstSegmentPoints;
		private IList<Feature> _children;
		private List<Coordinates> _points;

		public IList<Coordinates> Append(IList<Feature> children)
		{
			// Empty input yields an empty list, before First() could throw.
			if (!children.Any()) return new List<Coordinates>();

			var firstLine = children.First();
			_firstSegmentPoints = FeatureHelper.GetLineCoordinates(firstLine);
			// A copy, so removing matched features leaves the caller's list untouched.
			_children = new List<Feature>(children.Skip(1));
			_points = _firstSegmentPoints.Select(x => new Coordinates(x.Latitude, x.Longitude)).ToList();

			// Prepending first leaves the seed's end tip valid for the appending pass that
			// follows.
			FindBeforeFirstChild();
			FindAfterFirstChild();

			return _points;
		}

		private void FindBeforeFirstChild()
		{
			var position = _firstSegmentPoints.First();
			FindTip(DirectionBefore, position);
		}

		private void FindAfterFirstChild()
		{
			var position = _firstSegmentPoints.Last();
			FindTip(DirectionAfter, position);
		}

		private void FindTip(int direction, IPosition position)
		{
			while (true)
			{
				var index = GetInsertionIndex(direction);

				var neighbour = FindNeighbour(position);
				// Growth in this direction stops once no remaining feature touches the tip;
				// unmatched features are left out of the result.
				if (neighbour is null) return;

				_children.Remove(neighbour);
				var neighbourPoints = FeatureHelper.GetLineCoordinates(neighbour).ToList();
				var freeTip = GetFreeTip(neighbourPoints, position);
				// Orients the neighbour so the shared point meets the chain. Going before, [P,B,A]
				// with tip P is reversed to [A,B,P]; going after, [A,B,P] is reversed to [P,B,A].
				if ((direction == DirectionBefore) == FeatureHelper.IsPointsEquals(neighbourPoints.First(), position))
					neighbourPoints.Reverse();
				neighbourPoints.Remove(position);

				var neighbourTransformed = neighbourPoints.Select(x => new Coordinates(x.Latitude, x.Longitude));
				_points.InsertRange(index, neighbourTransformed);

				// The neighbour's far endpoint is where the next search starts.
				position = freeTip;
			}
		}

		private int GetInsertionIndex(int direction)
		{
			return direction switch
			{
				DirectionBefore => 0,
				_ => _points.Count
			};
		}

		private Feature FindNeighbour(IPosition position)
		{
			// If several features touch the tip, the first in list order wins.
			return _children.FirstOrDefault(x => IsNeighbour(x, position));
		}

		private bool IsNeighbour(Feature child, IPosition position)
		{
			var coordinates = FeatureHelper.GetLineCoordinates(child);
			if (FeatureHelper.IsPointsEquals(coordinates.First(), position)) return true;
			if (FeatureHelper.IsPointsEquals(coordinates.Last(), position)) return true;

			return false;
		}

		private IPosition GetFreeTip(IList<IPosition> neighbourPoints, IPosition position)
		{
			// If both endpoints match the position, the last point is returned.
			return FeatureHelper.IsPointsEquals(neighbourPoints.First(), position)
				? neighbourPoints.Last()
				: neighbourPoints.First();
		}
	}
}
