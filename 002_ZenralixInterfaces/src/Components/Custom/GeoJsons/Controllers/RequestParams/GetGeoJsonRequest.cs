/*
 * Request for one GeoJSON by its 64-bit id, sent under "geo_json_id".
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public struct GetGeoJsonRequest
{
    private const string KeyGeoJsonId = "geo_json_id";

    [DataMember(Name = KeyGeoJsonId)]
    public long Id { get; set; }
}
