/*
 * Dictionary of attribute names to values that mirrors its entries in the Attributes list. After
 * deserialization one callback rebuilds Attributes from the dictionary. Before serialization the
 * other rebuilds the dictionary from Attributes, so edits made to Attributes are what gets
 * written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Workers.MetadataArchiveWorkers
{
    [DataContract]
    public class CustomObjectRecord : Dictionary<string, object>
    {
        public IList<KeyValuePair<string, object>> Attributes
        {
            get;
            set;
        }
        [OnDeserialized]
        void OnDeserializing(StreamingContext context)
        {
            Attributes = new List<KeyValuePair<string, object>>();
            // The list follows the dictionary's enumeration order.
            foreach (var position in this)
            {
                Attributes.Add(position);
            }
        }
      
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            // Replaces the dictionary with Attributes before writing; a null Attributes leaves
            // the dictionary as it is.
            if (Attributes == null)
            {
                return;
            }
            Clear();
            foreach (var position in Attributes)
            {
                // The dictionary has already been cleared here, and Dictionary.Add throws
                // ArgumentException on a repeated key, so Attributes must not hold the same key
                // twice.
                Add(position.Key, position.Value);
            }
        }
    }
}
