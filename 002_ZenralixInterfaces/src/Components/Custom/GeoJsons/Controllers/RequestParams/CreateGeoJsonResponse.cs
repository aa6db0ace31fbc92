/*
 * Reply to creating a GeoJSON: its id under "id", the GeoJSON text, and the creation time kept as
 * an unparsed string. The object and field ids are nullable, so they read as null when the reply
 * omits them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public class CreateGeoJsonResponse
{
    private const string KeyGeoJsonId = "id";
    private const string KeyGeoJson = "geo_json";
    private const string KeyCreatedAt = "created_at";
    private const string KeyCustomObjectId = "custom_object_id";
    private const string KeyFieldId = "field_id";

    [DataMember(Name = KeyGeoJsonId)]
    public int Id { get; set; }

    [DataMember(Name = KeyGeoJson)]
    public string? GeoJson { get; set; }

    [DataMember(Name = KeyCreatedAt)]
    public string? CreatedAt { get; set; }

    [DataMember(Name = KeyCustomObjectId)]
    public int? CustomObjectId { get; set; }

    [DataMember(Name = KeyFieldId)]
    public int? FieldId { get; set; }
}
