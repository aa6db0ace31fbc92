using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

using Newtonsoft.Json;

using System.Linq;

namespace Zenralix.Implementations.Components.Custom.GeoJsons.Controllers;

/// <summary>
/// Provides methods for creating association requests based on geospatial and spatial data inputs and preferences.
/// </summary>
internal static class AssociateRequestFactory
{
	/// <summary>
	/// Creates an association request based on the type and properties of the provided geospatial element.
	/// </summary>
	/// <param name = "geoElement">The geospatial element (e.g., point or line) for which the association request is to be created.</param>
	/// <param name = "record">The associatable record containing information such as associated object IDs and field IDs.</param>
	/// <param name = "parent">The parent hierarchical object ID and a related pin ID.</param>
	/// <param name = "force">Indicates whether the operation should forcefully override existing data.</param>
	/// <returns>A request object for associating the geospatial element with provided context data, or <c>null</c> if the geospatial element type is unsupported.</returns>
	public static object Create(IGeoElement geoElement, AssociatableRecord record, ParentRecord parent,
								bool force)
	{
		// Dispatch is by runtime type, so the order of the cases matters if one of these types
		// derives from another: the first matching case wins.
		switch (geoElement)
		{
			// Free elements carry no stored data IDs, so their requests send null for the parent
			// and current data IDs.
			case FreePoint freePoint:
				// Point coordinates are serialized as a JSON array in longitude-then-latitude
				// order, for example [30.5,50.4], the GeoJSON axis order.
				return CreatePointRequest(freePoint, record, parent, force);

			case FreeLine freeLine:
				// Line coordinates become a JSON array of [longitude, latitude] pairs, for example
				// [[30.5,50.4],[30.6,50.5]], built by CreateLinePoints.
				return CreateLineRequest(freeLine, record, parent, force);

			// Associated elements pass their existing parent and current data IDs through, so the
			// request refers to data already linked.
			case AssociatedPoint associatedPoint:
				return CreatePointRequest(associatedPoint, record, parent, force);

			case AssociatedLine associatedLine:
				// Only associated lines carry the data IDs of their two end points, PointADataId
				// and PointBDataId; free lines leave them unset.
				return CreateLineRequest(associatedLine, record, parent, force);
		}

		// Any other element type yields null rather than throwing, so callers must check the
		// result before sending it.
		return null;
	}

	/// <summary>
	/// Creates a request for associating a GeoJSON point with specified record and parent details.
	/// </summary>
	/// <param name="freePoint">The point to be associated, containing GeoJSON data and coordinates.</param>
	/// <param name="record">The associated record containing details such as associated object IDs and field identifiers.</param>
	/// <param name="parent">The parent record holding the hierarchical object ID and a related item ID.</param>
	/// <param name="force">Indicates whether the operation should forcefully override existing data.</param>
	/// <returns>An instance of <see cref="AssociateGeoJsonPointRequest"/> formulated with defined geospatial and contextual properties.</returns>
	private static AssociateGeoJsonPointRequest CreatePointRequest(FreePoint freePoint, AssociatableRecord record,
																   ParentRecord parent, bool force) =>
		new()
		{
			GeoJsonId = freePoint.GeoJsonId,
			Coordinates = JsonConvert.SerializeObject(new[]
			{
				freePoint.Coordinates.Longitude, freePoint.Coordinates.Latitude
			}),
			AssociatedCoId = record.AssociatedCoId,
			AssociatedCiId = record.AssociatedCiId,
			FieldId = record.FieldId,
			ParentsDataId = null,
			CurrentDataId = null,
			ParentCoId = parent.CoId,
			ParentCiId = parent.CiId,
			Force = force
		};

	/// <summary>
	/// Creates a request for associating a GeoJSON point with specified record and parent details.
	/// </summary>
	/// <param name="associatedPoint">The point to be associated, containing GeoJSON data and coordinates.</param>
	/// <param name="record">The associated record containing details such as associated object IDs and field identifiers.</param>
	/// <param name="parent">The parent record holding the hierarchical object ID and a related item ID.</param>
	/// <param name="force">Indicates whether the operation should forcefully override existing data.</param>
	/// <returns>An instance of <see cref="AssociateGeoJsonPointRequest"/> formulated with defined geospatial and contextual properties.</returns>
	private static AssociateGeoJsonPointRequest CreatePointRequest(AssociatedPoint associatedPoint,
																   AssociatableRecord record, ParentRecord parent,
																   bool force) =>
		new()
		{
			GeoJsonId = associatedPoint.GeoJsonId,
			Coordinates = JsonConvert.SerializeObject(new[]
			{
				associatedPoint.Coordinates.Longitude, associatedPoint.Coordinates.Latitude
			}),
			AssociatedCoId = record.AssociatedCoId,
			AssociatedCiId = record.AssociatedCiId,
			FieldId = record.FieldId,
			ParentsDataId = associatedPoint.ParentsDataId.ToArray(),
			CurrentDataId = associatedPoint.CurrentDataId,
			ParentCoId = parent.CoId,
			ParentCiId = parent.CiId,
			Force = force
		};

	/// <summary>
	/// Creates a request for associating a GeoJSON line with specified record and parent details.
	/// </summary>
	/// <param name="freeLine">The line to be associated, containing GeoJSON data and a sequence of geographic points.</param>
	/// <param name="record">The associated record containing details such as associated object IDs and field identifiers.</param>
	/// <param name="parent">The parent record holding the hierarchical object ID and a related item ID.</param>
	/// <param name="force">Indicates whether the operation should forcefully override existing data.</param>
	/// <returns>An instance of <see cref="AssociateGeoJsonLineRequest"/> populated with the geospatial line details and contextual information.</returns>
	private static AssociateGeoJsonLineRequest CreateLineRequest(FreeLine freeLine, AssociatableRecord record,
																 ParentRecord parent, bool force) =>
		new()
		{
			GeoJsonId = freeLine.GeoJsonId,
			Coordinates = JsonConvert.SerializeObject(CreateLinePoints(freeLine.Points)),
			AssociatedCoId = record.AssociatedCoId,
			AssociatedCiId = record.AssociatedCiId,
			FieldId = record.FieldId,
			ParentDataId = null,
			CurrentDataId = null,
			ParentCoId = parent.CoId,
			ParentCiId = parent.CiId,
			Force = force
		};

	/// <summary>
	/// Creates a request for associating a GeoJSON line with specified record and parent details.
	/// </summary>
	/// <param name="associatedLine">The line to be associated, containing GeoJSON data and a sequence of geographic points.</param>
	/// <param name="record">The associated record containing details such as associated object IDs and field identifiers.</param>
	/// <param name="parent">The parent record holding the hierarchical object ID and a related item ID.</param>
	/// <param name="force">Indicates whether the operation should forcefully override existing data.</param>
	/// <returns>An instance of <see cref="AssociateGeoJsonLineRequest"/> populated with the geospatial line details and contextual information.</returns>
	private static AssociateGeoJsonLineRequest CreateLineRequest(AssociatedLine associatedLine,
																 AssociatableRecord record, ParentRecord parent,
																 bool force) =>
		new()
		{
			GeoJsonId = associatedLine.GeoJsonId,
			Coordinates = JsonConvert.SerializeObject(CreateLinePoints(associatedLine.Points)),
			AssociatedCoId = record.AssociatedCoId,
			AssociatedCiId = record.AssociatedCiId,
			FieldId = record.FieldId,
			ParentDataId = associatedLine.ParentDataId,
			CurrentDataId = associatedLine.CurrentDataId,
			ParentCoId = parent.CoId,
			ParentCiId = parent.CiId,
			Force = force,
			PointADataId = associatedLine.PointADataId,
			PointBDataId = associatedLine.PointBDataId
		};

	/// <summary>
	/// Creates an array of point coordinates from a collection of geographic points.
	/// </summary>
	/// <param name="points">The collection of points to be converted into an array of coordinates.</param>
	/// <returns>An array of coordinates, where each coordinate is represented as an array containing longitude and latitude.</returns>
	private static double[][] CreateLinePoints(System.Collections.Generic.IEnumerable<Interfaces.Components.Globals.Coordinates> points) =>
		points.Select(x => new[] { x.Longitude, x.Latitude }).ToArray();
}
