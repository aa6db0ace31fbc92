/*
 * Read-only pair of a function name and its allow flag, read from the keys name and allow. A
 * missing allow value leaves IsAllow false.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    [DataContract]
    public class AllowFunction
    {
        private const string KeyName = "name";
        private const string KeyAllowed = "allow";

        [DataMember(Name = KeyName)]
        protected string _name;

        [DataMember(Name = KeyAllowed)]
        protected bool _allow;

        public string Name => _name;

        public bool IsAllow => _allow;
    }
}
