/*
 * Request that carries new coordinates, as a string, for the associated element with the given
 * data id.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public class UpdateAssociatedElementRequest
{
    private const string KeyDataId = "data_id";
    private const string KeyCoordinates = "coordinates";

    [DataMember(Name = KeyDataId)]
    public int DataId { get; set; }

    [DataMember(Name = KeyCoordinates)]
    public string Coordinates { get; set; } = null!;
}
