/*
 * Map polyline: an ordered, possibly null list of Coordinates for its vertices.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;

public class GeoJsonPolyline : GeoJsonElement
{
    public IList<Coordinates>? Points { get; set; }
}
