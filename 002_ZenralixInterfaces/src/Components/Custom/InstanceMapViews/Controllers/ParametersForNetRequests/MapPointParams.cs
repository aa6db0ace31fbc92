/*
 * A latitude and longitude pair sent as request parameters. The values are set only by the
 * constructor and are serialized from protected fields. No public accessors exist, so code outside
 * the class or its subclasses can set them only at construction.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers.ParametersForNetRequests
{
    /// <summary>
    /// Параметры запроса
    /// </summary>
    [DataContract]
    public class MapPointParams
    {
        private const string KeyLatitude = "latitude";
        private const string KeyLongitude = "longitude";

        [DataMember(Name = KeyLatitude)]
        protected double _latitude;

        [DataMember(Name = KeyLongitude)]
        protected double _longitude;

        public MapPointParams(double latitude, double longitude)
        {
            _latitude  = latitude;
            _longitude = longitude;
        }
    }
}
