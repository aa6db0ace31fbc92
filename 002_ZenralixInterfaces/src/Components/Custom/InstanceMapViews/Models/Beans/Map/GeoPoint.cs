/*
 * A latitude and longitude pair, read and written as doubles under the latitude and longitude keys
 * through plain settable properties.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

[DataContract]
public class GeoPoint {
    private const string KeyLatitude = "latitude";
    private const string KeyLongitude = "longitude";

    [DataMember(Name = KeyLatitude)]
    public double Latitude { get; set; }

    [DataMember(Name = KeyLongitude)]
    public double Longitude { get; set; }
}
