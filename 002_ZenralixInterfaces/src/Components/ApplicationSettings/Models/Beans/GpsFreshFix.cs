/*
 * Data contract holding an integer radius and a latitude/longitude pair under the keys "radius",
 * "latitude" and "longitude". The properties read and write the fields directly with no range
 * checks, so a missing key leaves 0.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public class GpsFreshFix
{
    private const string KeyRadius = "radius";
    private const string KeyLatitude = "latitude";
    private const string KeyLongitude = "longitude";

    [DataMember(Name = KeyRadius)]
    protected int _radius;

    [DataMember(Name = KeyLatitude)]
    protected double _latitude;

    [DataMember(Name = KeyLongitude)]
    protected double _longitude;

    public int Radius { get => _radius; set => _radius = value; }

    public double Latitude { get => _latitude; set => _latitude = value; }

    public double Longitude { get => _longitude; set => _longitude = value; }
}
