/*
 * Reply that carries only GeoJSON text under "geo_json", which is null when absent.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public class GeoJsonResponse
{
    private const string KeyGeoJson = "geo_json";

    [DataMember(Name = KeyGeoJson)]
    public string? GeoJson { get; set; }
}
