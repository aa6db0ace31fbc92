/*
 * Mutable entry pairing a title and a GeoObjectActionType with the Action callback to invoke for
 * it.
 */
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using System;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class GeoObjectContextActionItem
{
	public string Title { get; set; }
	public GeoObjectActionType Type { get; set; }
	public Action Action { get; set; }
}
