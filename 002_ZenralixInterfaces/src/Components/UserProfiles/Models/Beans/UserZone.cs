/*
 * Read-only zone read from the keys id, name and region_id, so each zone carries a region id
 * alongside its own id. A missing region_id leaves RegionId at 0.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    [DataContract]
    public class UserZone
    {
        private const string KeyId = "id";
        private const string KeyName = "name";
        private const string KeyRegionId = "region_id";

        [DataMember(Name = KeyId)]
        protected int _id;
        
        [DataMember(Name = KeyName)]
        protected string _name;
        
        [DataMember(Name = KeyRegionId)]
        protected int _regionId;
        
        public int Id => _id;
        
        public string Name => _name;
        
        public int RegionId => _regionId;
    }
}
