/*
 * Request that carries GeoJSON text for one data id; GeoJson may be null.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public class UpdateGeoJsonRequest
{
    private const string KeyDataId = "data_id";
    private const string KeyGeoJson = "geo_json";

    [DataMember(Name = KeyDataId)]
    public int DataId { get; set; }

    [DataMember(Name = KeyGeoJson)]
    public string? GeoJson { get; set; }
}
