/*
 * Base for beans identified by an int id and a long hash, read from the "id" and "hash" keys.
 * CustomLayout and CustomPermission build on it. Both setters throw, so values come only from
 * deserialization or from derived code writing the protected fields.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Resources.Models.Beans
{
    /// <summary>
    /// Prototype for custom bean with id and hash
    /// </summary>
    [DataContract]
    public abstract class CustomResource
    {
        protected const string KeyId = "id";
        protected const string KeyHash = "hash";

        [DataMember(Name = KeyId)]
        protected int _id;

        /// <summary>
        /// id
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
        /// The base Hash getter returns this field; Hash is virtual, so a derived type can report a
        /// different value.
        /// </summary>
        [DataMember(Name = KeyHash)]
        protected long _hash;

        /// <summary>
        /// Unique identification
        /// </summary>
        public virtual long Hash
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
    }
}
