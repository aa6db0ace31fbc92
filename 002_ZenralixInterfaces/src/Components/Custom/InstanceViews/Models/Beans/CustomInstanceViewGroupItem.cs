/*
 * Holds one record entry of a group: its id and the value under the "time" key, both nullable in
 * the payload.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans
{
    [DataContract]
    public class CustomInstanceViewGroupItem
    {
        private const string KeyId = "id";
        private const string KeyLastUpdate = "time";
        [DataMember(Name = KeyId)]
        protected int? _id;

        [DataMember(Name = KeyLastUpdate)]
        protected long? _lastUpdateTime;

        /// <summary>
        /// A missing id reads as 0.
        /// </summary>
        public int Id
        {
            get
            {
                return _id.GetValueOrDefault();
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// A missing "time" value reads as 0, so through this getter an explicit 0 cannot be told
        /// apart from an absent value.
        /// </summary>
        public long LastUpdateTime
        {
            get
            {
                return _lastUpdateTime.GetValueOrDefault();
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
