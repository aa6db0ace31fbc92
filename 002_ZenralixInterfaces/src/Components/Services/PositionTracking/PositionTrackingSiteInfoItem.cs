/*
 * A data-contract model of a site used for position tracking. The id, name, info and a nested gps
 * point are filled from serialized keys into protected fields, and the public properties only read
 * them. The nested TrackingLocationPoint holds latitude, longitude and cgi values.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Services.PositionTracking;

[DataContract]
public class PositionTrackingSiteInfoItem {
    
    private const string KeyId = "id";
    private const string KeyName = "name";
    private const string KeyInfo = "info";
    private const string KeyGps = "gps";

    [DataMember(Name = KeyId)] protected int _id;

    [DataMember(Name = KeyName)] protected string _name;

    [DataMember(Name = KeyInfo)] protected string _info;
    
    [DataMember(Name = KeyGps)] protected TrackingLocationPoint _locationPoint;

    public int Id => _id;

    public string Name => _name;

    public string Info => _info;

    public TrackingLocationPoint LocationPoint => _locationPoint;

    [DataContract]
    public class TrackingLocationPoint
    {
        private const string KeyLongitude = "long";
        private const string KeyLatitude = "lat";
        private const string KeyCgi = "cgi";

        /// <summary>
        /// Here cgi is an int array, while SlSite.SiteLocationPoint reads the same key as a list of
        /// strings, so the two types expect differently shaped data.
        /// </summary>
        [DataMember(Name = KeyCgi)] protected int[] _cgi;
        [DataMember(Name = KeyLatitude)] protected double _lat;
        [DataMember(Name = KeyLongitude)] protected double _long;

        public int[] Cgi => _cgi;

        public double Lat => _lat;

        public double Long => _long;
    }
}
