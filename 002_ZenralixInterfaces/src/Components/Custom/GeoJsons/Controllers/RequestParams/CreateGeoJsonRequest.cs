/*
 * Request body naming the custom object and the field that a new GeoJSON is created for, sent
 * under "custom_object_id" and "field_id".
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public struct CreateGeoJsonRequest
{
    private const string KeyCustomObjectId = "custom_object_id";
    private const string KeyFieldId = "field_id";

    [DataMember(Name = KeyCustomObjectId)]
    public int CustomObjectId { get; set; }
    [DataMember(Name = KeyFieldId)]
    public int FieldId { get; set; }
}
