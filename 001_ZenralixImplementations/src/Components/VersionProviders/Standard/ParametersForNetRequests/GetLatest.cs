using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.VersionProviders.Standard.ParametersForNetRequests
{
    /// <summary>
    /// Parameters of mobile_clients/latest: the device id and its system ("android" or "ios").
    /// </summary>
    [DataContract]
    public class GetLatest
    {
        private const string KeyDevice = "device";
        private const string KeyDeviceType = "device_type";

        /// <summary>
        /// The JSON names come from the constants on the fields, not from the property names.
        /// </summary>
        [DataMember(Name = KeyDevice)]
        protected string _device;

        [DataMember(Name = KeyDeviceType)]
        protected string _deviceType;

        public string Device
        {
            get => _device;
            set => _device = value;
        }

        public string DeviceType
        {
            get => _deviceType;
            set => _deviceType = value;
        }
    }
}
