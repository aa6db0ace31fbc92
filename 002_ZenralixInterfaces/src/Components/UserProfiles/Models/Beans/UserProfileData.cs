/*
 * Abstract user profile that is both read from and written to its data contract keys; subclasses
 * implement every abstract property. Two values, time and instance, arrive as untyped objects. The
 * OnDeserialized callback converts them into _serverTime and _instance, and the OnSerializing
 * callback copies those back before writing. The remaining fields map one-to-one to their keys and
 * are stored as received.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    [DataContract]
    public abstract class UserProfileData
    {
        private const string KeyId = "id";
        private const string KeyLogin = "login";
        private const string KeyPassword = "password";
        private const string KeyName = "name";
        private const string KeySurname = "surname";
        private const string KeyRole = "role";
        private const string KeySession = "session";
        private const string KeyServerTime = "time";
        private const string KeyEmail = "email";
        private const string KeyWorkGroups = "workgroups";
        private const string KeyAllowedFunction = "allowed_function";
        private const string KeyRegions = "regions";
        private const string KeyZones = "zones";
        private const string KeyOtpToken = "otp_token";
        private const string KeyTwoFactorActivated = "2fa_activated";
        private const string KeyTwoFactorSecret = "2fa_secret";
        private const string KeyTwoFactorOn = "two_fa_on";
        private const string KeyInstance = "instance";
        
        [DataMember(Name = KeyId)]
        protected int _id;
        
        [DataMember(Name = KeyLogin)]
        protected string _login;
        
        [DataMember(Name = KeyPassword)]
        protected string _password;
        
        [DataMember(Name = KeyRole)]
        protected UserRole _userRole;
        
        [DataMember(Name = KeySession)]
        protected string _session;

        [DataMember(Name = KeyName)]
        protected string _name;
        
        [DataMember(Name = KeySurname)]
        protected string _surname;
        
        [DataMember(Name = KeyEmail)]
        protected string _email;

        /// <summary>
        /// Raw time value as received. It is typed object so any JSON type deserializes, but only a
        /// string is turned into _serverTime.
        /// </summary>
        [DataMember(Name = KeyServerTime)]
        object _deserializedServerTime;
        /// <summary>
        /// Not a data member: it is set only by the callbacks and by subclasses.
        /// </summary>
        protected DateTime _serverTime;
        
        [DataMember(Name = KeyAllowedFunction)]
        protected IList<AllowFunction> _allowedFunctions;
        
        /// <summary>
        /// WorkGroup as shown does not override equality, so every deserialized item stays a
        /// separate entry in this set.
        /// </summary>
        [DataMember(Name = KeyWorkGroups)]
        protected HashSet<WorkGroup> _workGroups;
        
        [DataMember(Name = KeyRegions)]
        protected IList<UserRegion> _regions;
        
        [DataMember(Name = KeyZones)]
        protected IList<UserZone> _zones;
        
        [DataMember(Name = KeyOtpToken)]
        protected string _otpToken;
        
        [DataMember(Name = KeyTwoFactorActivated)]
        protected bool _twoFactorActivated;
        
        [DataMember(Name = KeyTwoFactorSecret)]
        protected string _twoFactorSecret;
        
        [DataMember(Name = KeyTwoFactorOn)]
        protected bool _twoFactorOn;
        
        /// <summary>
        /// Raw instance value, kept as object because it may arrive as a JSON object, which the
        /// callback turns into text.
        /// </summary>
        [DataMember(Name = KeyInstance)]
        object _deserializedInstance;
        /// <summary>
        /// Not serialized directly; it is filled from _deserializedInstance only when that value is
        /// a JObject.
        /// </summary>
        protected string _instance;
        
        public abstract int Id { get; set; }
        
        public abstract string Login { get; set; }
        
        public abstract string Session { get; set; }
        
        public abstract string Name { get; set; }
        
        public abstract string Surname { get; set; }
        
        public abstract string Email { get; set; }

        public abstract DateTime ServerTime { get; set; }
        
        public abstract string Password { get; set; }
        
        public abstract UserRole UserRole { get; set; }
        
        public abstract HashSet<WorkGroup> WorkGroup { get; set; }
        
        public abstract IList<AllowFunction> AllowedFunctions { get; set; }
        
        public abstract IList<UserRegion> Regions { get; set; }
        
        public abstract IList<UserZone> Zones { get; set; }
        
        public abstract string OtpToken { get; set; }
        
        public abstract bool TwoFactorActivated { get; set; }
        
        public abstract string TwoFactorSecret { get; set; }
        
        public abstract bool TwoFactorOn { get; set; }
        
        public abstract string Instance { get; set; }

        /// <summary>
        /// Runs after deserialization, as its OnDeserialized attribute sets. It first sets
        /// _serverTime to the local current time, so a missing or non-string time still leaves a
        /// value. A string time then replaces it through the ToDateTime extension.
        /// </summary>
        [OnDeserialized]
        void OnDeserializing(StreamingContext context)
        {
            _serverTime = DateTime.Now;

            if (_deserializedServerTime is string)
            {
                _serverTime = Convert.ToString(_deserializedServerTime).ToDateTime();
            }

            // Only a JSON object is stored, as its text from JObject.ToString; a string or any
            // other type leaves _instance unchanged.
            if (_deserializedInstance is JObject)
            {
                _instance = _deserializedInstance.ToString();
            }
        }
      
        /// <summary>
        /// Before writing, the typed values go back into the raw members. Time is then written from
        /// _serverTime and instance from _instance, replacing whatever was received.
        /// </summary>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            _deserializedServerTime = _serverTime;
            _deserializedInstance = _instance;
        }
    }
}
