/*
 * Settable version record mapped to the keys version_code, version_name, link and update_message.
 * VersionCode is numeric, while VersionName is free text.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.VersionProviders.Beans
{
    [DataContract]
    public class VersionInfo
    {
        [DataMember(Name = "version_code")]
        public int VersionCode { get; set; }
        
        [DataMember(Name = "version_name")]
        public string VersionName { get; set; }
        
        [DataMember(Name = "link")]
        public string Link { get; set; }
        
        [DataMember(Name = "update_message")]
        public string UpdateMessage { get; set; }
    }
}
