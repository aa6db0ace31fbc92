/*
 * A map change set. ForDelete carries only MapLayerShort entries, each a resource and integer
 * point ids, while ForUpdate carries full MapGroup objects. Hash comes with the set. The property
 * names differ from the wire keys "deleted" and "updated".
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map
{
    [DataContract]
    public class MapViewDiff
    {
        private const string KeyDeleted = "deleted";
        private const string KeyUpdated = "updated";
        private const string KeyHash    = "hash";
        
        /// <summary>
        /// Удаленные точки
        /// </summary>
        [DataMember(Name = KeyDeleted)]
        public IList<MapLayerShort> ForDelete { get; set; }
        
        /// <summary>
        /// Обновленные точки
        /// </summary>
        [DataMember(Name = KeyUpdated)]
        public IList<MapGroup> ForUpdate { get; set; }
        
        /// <summary>
        /// Хеш-сумма
        /// </summary>
        [DataMember(Name = KeyHash)]
        public string Hash { get; set; }
    }
}
