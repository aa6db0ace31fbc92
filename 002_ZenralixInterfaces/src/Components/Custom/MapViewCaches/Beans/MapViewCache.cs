using System.Runtime.Serialization;
namespace Zenralix.Interfaces.Components.Custom.MapViewCaches.Beans
{
    /// <summary>
    /// Cache reply; ExpiryDate and Data are passed as strings without parsing here.
    /// </summary>
    [DataContract]
    public class MapViewCache
    {
        /// <summary>
        /// Не кэшируем
        /// </summary>
        [DataMember(Name = "no_cache")]
        public bool NoCache { get; set; }
        /// <summary>
        /// Когда истекает кэш
        /// </summary>
        [DataMember(Name = "expiry_date")]
        public string ExpiryDate { get; set; }

        /// <summary>
        /// Содержимое кэша
        /// </summary>
        [DataMember(Name = "data")]
        public string Data { get; set; }
    }
}
