/*
 * Map point: one Coordinates value added to the element base.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;

public class GeoJsonPoint : GeoJsonElement
{
    public Coordinates Coordinates { get; set; }
}
