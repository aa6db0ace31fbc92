/*
 * Base for a privilege entry that links an object id ("co_id") to a PrivilegeType value
 * ("privilege"). Unlike most beans here, both properties can be assigned, so derived code can
 * build entries as well as read them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans
{
    /// <summary>
    /// Prototype for privilege
    /// </summary>
    [DataContract]
    public abstract class CustomPrivilege
    {
        private const string KeyCoId = "co_id";
        private const string KeyPrivilege = "privilege";

        [DataMember(Name = KeyCoId)]
        protected int _coId;

        /// <summary>
        /// Holds the zero value of the enum when the payload has no "privilege" key.
        /// </summary>
        [DataMember(Name = KeyPrivilege)]
        protected PrivilegeType _privilege;

        /// <summary>
        /// Id CustomObject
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
        /// Privilege value
        /// </summary>
        public PrivilegeType Privilege
        {
            get
            {
                return _privilege;
            }
            set
            {
                _privilege = value;
            }
        }
    }
}
