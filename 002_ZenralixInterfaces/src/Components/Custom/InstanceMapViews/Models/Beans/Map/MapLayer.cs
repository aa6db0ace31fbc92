using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map
{
    /// <summary>
    /// Описание слоя на карте
    /// </summary>
    [DataContract]
    public class MapLayer
    {
        /// <summary>
        /// The constants below are the JSON field names of the map layer and must stay in step with
        /// the server payload; renaming one silently drops that value on deserialization.
        /// </summary>
        private const string KeyName           = "name";
        private const string KeyAlias          = "alias";
        private const string KeyResource       = "resource";
        private const string KeyGroup          = "group";
        private const string KeyChecked        = "checked";
        private const string KeyCoId           = "co_id";
        private const string KeyColor          = "color";
        private const string KeyIcon           = "icon";
        private const string KeyPoints         = "points";
        private const string KeyData           = "data";

        /// <summary>
        /// Системное имя слоя
        /// </summary>
        [DataMember(Name = KeyName)]
        public string Name { get; set; }
        
        /// <summary>
        /// Пользовательское имя слоя
        /// </summary>
        [DataMember(Name = KeyAlias)]
        public string Alias { get; set; }
        
        /// <summary>
        /// Тип содержимого слоя
        /// </summary>
        [DataMember(Name = KeyResource)]
        public MapLayerResource Resource { get; set; }
        
        /// <summary>
        /// Пользовательское имя группы
        /// </summary>
        [DataMember(Name = KeyGroup)]
        public string Group { get; set; }
        
        /// <summary>
        /// Видимый или нет
        /// </summary>
        [DataMember(Name = KeyChecked)]
        public bool Checked { get; set; }
        
        /// <summary>
        /// Sent and read under the key "co_id"; the same key name is used by SyncMapArea and
        /// CachingIdsData carries a field of the same name.
        /// </summary>
        [DataMember(Name = KeyCoId)]
        public int CoId { get; set; }
        
        /// <summary>
        /// Цвет фона объектов
        /// </summary>
        [DataMember(Name = KeyColor)]
        public string Color { get; set; }
        
        /// <summary>
        /// Иконка объектов (для поинтов)
        /// </summary>
        [DataMember(Name = KeyIcon)]
        public MapIcon Icon { get; set; }
        
        /// <summary>
        /// Слой с содержимым ci_*
        /// </summary>
        [DataMember(Name = KeyPoints)]
        public IList<MapPoint> Points { get; set; }

        /// <summary>
        /// Слой с содержимым geo_*
        /// </summary>
        [DataMember(Name = KeyData)]
        public IList<MapComplexPoint> Data { get; set; }
    }
}
