/*
 * Login parameters in which every override reads and writes the matching field inherited from
 * UserLogin, with no checks, defaults or conversion. Each value is therefore stored exactly as
 * assigned, including null. UserChangePasswordStandard repeats these overrides and adds the
 * new-password fields.
 */
using Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests
{
    public class UserLoginStandard : UserLogin
    {
        public UserLoginStandard()
        {
        }

        public override string Login
        {
            get { return this._login; }
            set { this._login = value; }
        }

        public override string Password
        {
            get { return this._password; }
            set { this._password = value; }
        }

        public override string Device
        {
            get { return this._device; }
            set { this._device = value; }
        }

        public override string DefaultDevice
        {
            get { return this._defaultDevice; }
            set { this._defaultDevice = value; }
        }

        public override string Version
        {
            get { return this._version; }
            set { this._version = value; }
        }

        public override string OtpToken
        {
            get { return this._otpToken; }
            set { this._otpToken = value; }
        }

        public override string OtpCode
        {
            get { return this._otpCode; }
            set { this._otpCode = value; }
        }

        public override string DeviceModel
        {
            get { return this._deviceModel; }
            set { this._deviceModel = value; }
        }

        public override string OperatingSystem
        {
            get { return this._operatingSystem; }
            set { this._operatingSystem = value; }
        }

        /// <summary>
        /// VersionChangedOn is held as a plain string, so no date parsing or format check happens
        /// here.
        /// </summary>
        public override string VersionChangedOn
        {
            get { return this._versionChangedOn; }
            set { this._versionChangedOn = value; }
        }

        /// <summary>
        /// TimezoneOffset is the one numeric field and is stored as a float exactly as assigned.
        /// </summary>
        public override float TimezoneOffset
        {
            get { return this._timezoneOffset; }
            set { this._timezoneOffset = value; }
        }

        public override string SsoToken
        {
            get { return this._ssoToken; }
            set { this._ssoToken = value; }
        }
    }
}
