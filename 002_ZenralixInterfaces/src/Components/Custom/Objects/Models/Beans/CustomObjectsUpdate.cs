/*
 * Pairs an object id with its hash string, both read from a data-contract payload under "id" and
 * "hash".
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Beans
{
    [DataContract]
    public class CustomObjectsUpdate
    {
        protected const string KeyId = "id";
        protected const string KeyHash = "hash";

        [DataMember(Name = KeyId)]
        protected int _coId;

        /// <summary>
        /// CO id
        /// </summary>
        public int CoId
        {
            get { return _coId; }
            // The setter is protected and throws, so even derived types must assign _coId
            // directly; the Hash setter works the same way.
            protected set
            {
                throw new InvalidOperationException();
            }
        }

        [DataMember(Name = KeyHash)]
        protected string _hash;

        /// <summary>
        /// CO hash
        /// </summary>
        public string Hash
        {
            get { return _hash; }
            protected set
            {
                throw new InvalidOperationException();
            }

        }
    }
}
