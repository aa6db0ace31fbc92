using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters
{
	/// <summary>
	/// Collects the points of a line while it is being drawn on the map. Id names the line feature
	/// and changes on Reset, so the next line becomes a separate feature.
	/// </summary>
	public interface ILineAppender
	{
		string Id { get; }
		IReadOnlyList<Coordinates> Coordinates { get; }

		void Append(Coordinates coordinates);
		/// <summary>
		/// True once there are at least two points, which is the minimum for a line.
		/// </summary>
		bool HasPolyline();
		bool IsEmpty();
		/// <summary>
		/// Builds the line drawn so far as a feature for the map view.
		/// </summary>
		PolylineMockup Build();
		/// <summary>
		/// Clears the points and starts a new line with a new Id.
		/// </summary>
		void Reset();
	}
}
