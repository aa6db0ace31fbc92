/*
 * Represents one group of a view: an id that may arrive as a number or as a string, a name, a
 * record count and the list of record items. Deserialization fills _deserializedId, and the
 * after-deserialization callback turns it into the nullable _id; before serialization the value is
 * copied back the other way. AddInstance and RemoveInstance change the list and then reset the
 * count from it.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans
{
    [DataContract]
    public class CustomInstanceViewGroup
    {
        private const string KeyId = "id";
        private const string KeyCount = "count";
        private const string KeyName = "name";
        private const string KeyCustomInstance = "records";
        /// <summary>
        /// Typed as object because the "id" key can hold either a number or a string; other code
        /// reads the converted _id instead.
        /// </summary>
        [DataMember(Name = KeyId)]
        protected object _deserializedId;

        protected int? _id;
        [DataMember(Name = KeyName)]
        protected string _name;

        [DataMember(Name = KeyCount)]
        protected int _count;

        [DataMember(Name = KeyCustomInstance)]
        protected IList<CustomInstanceViewGroupItem> _listCustomInstance;

        /// <summary>
        /// Runs after deserialization despite its name. A string id gives null, and any other value
        /// goes through Convert.ToInt32: 7 gives 7, a missing id (null) gives 0, and a number
        /// outside the int range throws OverflowException.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializing(StreamingContext context)
        {
            if (_deserializedId is string)
            {
                _id = null;
            }
            else
            {
                _id = Convert.ToInt32(_deserializedId);
            }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Copies the possibly null _id back so the "id" key is written from the current value.
            _deserializedId = _id;
        }

        /// <summary>
        /// Requires the list to exist; with no "records" key it is null and the Add call throws.
        /// Count is taken from the list afterwards, so a payload count that disagreed with the list
        /// is replaced.
        /// </summary>
        public void AddInstance(CustomInstanceViewGroupItem instance)
        {
            _listCustomInstance.Add(instance);
            _count = _listCustomInstance.Count;
        }

        public void RemoveInstance(CustomInstanceViewGroupItem instance)
        {
            // An item that is not in the list leaves the list unchanged. The item type does not
            // override Equals, so matching is by reference, and Count is recomputed either way.
            _listCustomInstance.Remove(instance);
            _count = _listCustomInstance.Count;
        }

        /// <summary>
        /// id
        /// </summary>
        public int? Id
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
        /// Название группы
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// количество записей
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

        public IList<CustomInstanceViewGroupItem> ListCustomInstance
        {
            get
            {
                return _listCustomInstance;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
