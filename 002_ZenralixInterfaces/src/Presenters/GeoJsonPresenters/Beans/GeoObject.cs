/*
 * Mutable base record for map objects: ids, name, color, selection, link, default and enabled
 * flags, and a string-keyed permissions dictionary; GeoPoint and GeoPolyline add geometry.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class GeoObject
{
	public int CollectionId { get; set; }
	public int Index { get; set; }
	public int Id { get; set; }
	public int CoId { get; set; }
	public int DataId { get; set; }
	public string Name { get; set; }
	public string Color { get; set; }
	public bool IsSelected { get; set; }
	public bool IsLinkedWithSelected { get; set; }
	public bool IsDefault { get; set; }
	public bool IsEnabled { get; set; }
	public Dictionary<string, object> Permissions { get; set; }
}
