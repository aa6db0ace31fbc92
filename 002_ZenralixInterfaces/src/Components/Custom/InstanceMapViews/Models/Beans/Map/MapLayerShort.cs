using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map
{
    /// <summary>
    /// Укороченное описание слоя на карте
    /// </summary>
    [DataContract]
    public class MapLayerShort
    {
        /// <summary>
        /// Short form of a layer used in MapViewDiff to list what was deleted: only the resource
        /// type and the ids of the points.
        /// </summary>
        private const string KeyResource = "resource";
        private const string KeyPoints   = "points";

        /// <summary>
        /// Тип содержимого слоя ci/cr/geo
        /// </summary>
        [DataMember(Name = KeyResource)]
        public MapLayerResource Resource { get; set; }
        
        /// <summary>
        /// Holds bare point ids rather than MapPoint objects, so a deleted point carries no name,
        /// status or coordinates.
        /// </summary>
        [DataMember(Name = KeyPoints)]
        public IList<int> Points { get; set; }
    }
}
