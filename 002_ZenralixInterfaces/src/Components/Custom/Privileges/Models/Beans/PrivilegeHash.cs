/*
 * Base for a pair of object id and hash string, read from "co_id" and "hash". Both properties can
 * be assigned. The hash is a string here, whereas CustomResource keeps its hash as a long.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans
{
    [DataContract]
    public abstract class PrivilegeHash
    {
        private const string KeyCoId = "co_id";
        private const string KeyHash = "hash";

        [DataMember(Name = KeyCoId)]
        protected int _coId;

        [DataMember(Name = KeyHash)]
        protected string _hash;

        /// <summary>
        /// CO ID
        /// </summary>
        public int CoId
        {
            get
            {
                return _coId;
            }
            set
            {
                _coId = value;
            }
        }

        /// <summary>
        /// Hash
        /// </summary>
        public string Hash
        {
            get
            {
                return _hash;
            }
            set
            {
                _hash = value;
            }
        }
    }
}
