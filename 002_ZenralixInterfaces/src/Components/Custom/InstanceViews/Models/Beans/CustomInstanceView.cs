/*
 * Holds one content view as read from a data-contract payload: its id, record count, the value
 * under the "time" key and a list of groups, each a CustomInstanceViewGroup with its own records.
 * Deserialization fills only the four fields marked as data members. The reliability flag, last
 * sync time and status are plain protected fields that derived types set. Every public setter
 * throws, so after deserialization the object changes only through the protected fields.
 */
using System.Runtime.Serialization;
namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans
{
    /// <summary>
    /// Описание представления
    /// </summary>
    [DataContract]
    public class CustomInstanceView
    {
        /// <summary>
        /// Starts as true and is not a data member, so no payload key affects it.
        /// </summary>
        protected bool _reliable = true;
        private const string KeyId = "id";
        private const string KeyCount = "count";
        /// <summary>
        /// The "time" key fills _hash, so Hash returns that time value rather than a computed hash.
        /// </summary>
        private const string KeyHash = "time";
        private const string KeyGroups = "groups";
        [DataMember(Name = KeyId)]
        protected int _id;

        [DataMember(Name = KeyCount)]
        protected int _count;

        [DataMember(Name = KeyHash)]
        protected long _hash;

        /// <summary>
        /// Null if the payload has no "groups" key; nothing here replaces it with an empty list.
        /// </summary>
        [DataMember(Name = KeyGroups)]
        protected IList<CustomInstanceViewGroup> _listGroups;

        /// <summary>
        /// Not a data member; it stays 0 unless a derived type assigns it.
        /// </summary>
        protected long _lastSyncTime;

        /// <summary>
        /// Статус
        /// </summary>
        protected InstanceViewStatuses _status;

        /// <summary>
        /// id представления контента из сети
        /// </summary>
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Количество записей контента
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Время обновления представления
        /// </summary>
        public long Hash
        {
            get
            {
                return _hash;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Список групп
        /// </summary>
        public IList<CustomInstanceViewGroup> ListGroups
        {
            get
            {
                return _listGroups;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Состоятельный ли ответ (есть ли время последнего обновления и локальное время записей)
        /// </summary>
        public bool IsReliable
        {
            get
            {
                return _reliable;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Time of last sync content
        /// </summary>
        public long LastSyncTime
        {
            get
            {
                return _lastSyncTime;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Статус
        /// </summary>
        public InstanceViewStatuses Status
        {
            get
            {
                return _status;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Get-only with no initializer, and no constructor here assigns it, so in this class it is
        /// null; a derived type supplies a value by overriding it.
        /// </summary>
        public virtual CustomInstanceViewMeta Meta
        {
            get;
        }
    }
}
