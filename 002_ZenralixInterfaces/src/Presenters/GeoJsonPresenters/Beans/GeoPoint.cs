/*
 * GeoObject extended with one coordinate, parent data ids, a flashing flag, and marker color and
 * icon.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class GeoPoint : GeoObject
{
	public int[] DataParents { get; set; }
	public Coordinates Coordinates { get; set; }
	public bool Flashing { get; set; }
	public string MarkerColor { get; set; }
	public PointIcon MarkerSymbol { get; set; }
}
