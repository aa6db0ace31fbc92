/*
 * Describes a GeoJSON custom field with display, search and linking settings. The default object
 * types for points and links and the search data source are each a CoIdAliasPair, and SearchOnMap
 * toggles search on the map.
 */
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldGeoJson : ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "geo_json_type" )]
	CustomFieldGeoJsonType GeoJsonType { get; }
	
	[DataMember( Name = "appearance_id" )]
	int AppearanceId { get; }
	
	[DataMember( Name = "default_object_type_points" )]
	CoIdAliasPair DefaultObjectTypePoints { get; }
	
	[DataMember( Name = "default_object_type_links" )]
	CoIdAliasPair DefaultObjectTypeLinks { get; }
	
	[DataMember( Name = "search_data_source" )]
	CoIdAliasPair SearchDataSource { get; }
	
	[DataMember( Name = "search_on_map" )]
	bool SearchOnMap { get; }
	
	[DataMember( Name = "link_points" )]
	LinkPoints LinkPoints { get; }
}
