/*
 * GeoObject extended with a coordinate list, one parent and several child data ids, a dash pattern
 * and a link flag.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class GeoPolyline : GeoObject
{
	public int DataParent { get; set; }
	public int[] DataChildren { get; set; }
	public IList<Coordinates> Coordinates { get; set; }
	public int[] DashArray { get; set; }
	public bool IsLink { get; set; }
}
