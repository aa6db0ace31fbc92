/*
 * Abstract login request body. Only the protected fields carry DataMember names, so they, not the
 * properties, decide what is serialized. Subclasses must implement every abstract property, and
 * which field each one reads or writes is up to them.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests
{
    [DataContract]
    public abstract class UserLogin
    {
        /// <summary>
        /// These are the wire names for each field. Some differ from their C# names, such as passwd
        /// for the password and XTimezoneOffset, which does not follow the snake_case style of the
        /// others.
        /// </summary>
        private const string KeyLogin = "login";
        private const string KeyPassword = "passwd";
        private const string KeyDevice = "device";
        private const string KeyDefaultDevice = "default_device";
        private const string KeyVersion = "version";
        private const string KeyOtpToken = "otp_token";
        private const string KeyOtpCode = "otp_code";
        private const string KeyDeviceModel = "device_model";
        private const string KeyOperatingSystem = "operating_system";
        private const string KeyVersionChangedOn = "version_changed_on";
        private const string KeyXTimezoneOffset = "XTimezoneOffset";
        private const string KeySsoToken = "sso_token";

        /// <summary>
        /// Protected so subclasses can fill the fields directly; any field left unset keeps its
        /// default when the object is serialized.
        /// </summary>
        [DataMember(Name = KeyLogin)]
        protected string _login;
        
        [DataMember(Name = KeyPassword)]
        protected string _password;
        
        [DataMember(Name = KeyDevice)]
        protected string _device;
        
        [DataMember(Name = KeyDefaultDevice)]
        protected string _defaultDevice;
        
        [DataMember(Name = KeyVersion)]
        protected string _version;
        
        [DataMember(Name = KeyOtpToken)]
        protected string _otpToken;
        
        [DataMember(Name = KeyOtpCode)]
        protected string _otpCode;
        
        [DataMember(Name = KeyDeviceModel)]
        protected string _deviceModel;
        
        [DataMember(Name = KeyOperatingSystem)]
        protected string _operatingSystem;
        
        [DataMember(Name = KeyVersionChangedOn)]
        protected string _versionChangedOn;
        
        /// <summary>
        /// This is the only non-string field, so it defaults to 0 when unset, whereas the string
        /// fields default to null.
        /// </summary>
        [DataMember(Name = KeyXTimezoneOffset)]
        protected float _timezoneOffset;
        
        /// <summary>
        /// sso_token is a key separate from otp_token and otp_code, so a request can carry any
        /// combination of the three.
        /// </summary>
        [DataMember(Name = KeySsoToken)]
        protected string _ssoToken;
        
        /// <summary>
        /// Abstract, so each subclass decides how the value maps to its field. These attribute-free
        /// properties are not data members themselves.
        /// </summary>
        public abstract string Login
        {
            get;
            set;
        }
        
        public abstract string Password
        {
            get;
            set;
        }
        
        public abstract string Device
        {
            get;
            set;
        }
        
        public abstract string DefaultDevice
        {
            get;
            set;
        }
        
        public abstract string Version
        {
            get;
            set;
        }
        
        public abstract string OtpToken
        {
            get;
            set;
        }
        
        public abstract string OtpCode
        {
            get;
            set;
        }
        
        public abstract string DeviceModel
        {
            get;
            set;
        }
        
        public abstract string OperatingSystem
        {
            get;
            set;
        }
        
        public abstract string VersionChangedOn
        {
            get;
            set;
        }
        
        public abstract float TimezoneOffset
        {
            get;
            set;
        }

        public abstract string SsoToken
        {
            get;
            set;
        }
    }
}
