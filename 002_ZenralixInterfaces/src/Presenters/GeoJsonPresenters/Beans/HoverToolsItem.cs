/*
 * Mutable pairing of a hover tool type with its callback.
 */
using System;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class HoverToolsItem
{
	public HoverToolType Type { get; set; }
	public Action Action { get; set; }
}
