/*
 * One object on a map layer as a data contract: its id, caption, status, position and full-text
 * search matches.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map
{
    [DataContract]
    public class MapPoint
    {
        private const string KeyId           = "id";
        private const string KeyName         = "name";
        private const string KeyStatus       = "status";
        private const string KeyLatitude     = "latitude";
        private const string KeyLongitude    = "longitude";
        private const string KeySearchResult = "search_result";

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [DataMember(Name = KeyId)]
        public int Id { get; set; }
        
        /// <summary>
        /// Подпись объекта
        /// </summary>
        [DataMember(Name = KeyName)]
        public string Name { get; set; }

        /// <summary>
        /// Статус объекта
        /// </summary>
        [DataMember(Name = KeyStatus)]
        public MapPointStatus Status { get; set; }

        /// <summary>
        /// The position is stored as two separate doubles, unlike the longitude-first arrays built
        /// for GeoJSON.
        /// </summary>
        [DataMember(Name = KeyLatitude)]
        public double Latitude { get; set; }
        
        /// <summary>
        /// SearchResult below starts as an empty list whenever a point is built with new, so points
        /// created in code never have it null.
        /// </summary>
        [DataMember(Name = KeyLongitude)]
        public double Longitude { get; set; }
        
        /// <summary>
        /// Совпадения по полнотекстовому поиску
        /// </summary>
        [DataMember(Name = KeySearchResult)]
        public IList<string> SearchResult { get; set; } = new List<string>();
    }
}
