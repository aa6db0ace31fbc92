/*
 * Describes one named map shape: its color string, its MapDataType and the list of GeoPoint
 * coordinates that form it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

[DataContract]
public class MapComplexPoint {
    private const string KeyName = "name";
    private const string KeyColor = "color";
    private const string KeyType = "type";
    private const string KeyCoordinates = "coordinates";
    
    [DataMember(Name = KeyName)]
    public string Name { get; set; }

    [DataMember(Name = KeyColor)]
    public string Color { get; set; }

    [DataMember(Name = KeyType)]
    public MapDataType Type { get; set; }

    /// <summary>
    /// Nothing creates this list on read, so Coordinates is null when the payload has no
    /// coordinates key.
    /// </summary>
    [DataMember(Name = KeyCoordinates)]
    public IList<GeoPoint> Coordinates { get; set; }
}
