/*
 * Describes one permission entry: an action string and a rule string, with the id and a numeric
 * hash inherited from CustomResource. Only deserialization sets these values; the setters throw.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers.ParametersForNetRequests;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans
{
    /// <summary>
    /// Prototype for rules/permissions
    /// </summary>
    [DataContract]
    public class CustomPermission : CustomResource
    {
        private const string KeyAction = "action";
        private const string KeyRule = "rule";
        [DataMember(Name = KeyAction)]
        protected string _action;

        /// <summary>
        /// Kept as received from "rule"; nothing here limits it to particular values.
        /// </summary>
        [DataMember(Name = KeyRule)]
        protected string _rule;

        /// <summary>
        /// Active rules: "create", "read", "update", "delete"
        /// </summary>
        public string Rule
        {
            get
            {
                return _rule;
            }

            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Action for permission
        /// </summary>
        public string Action
        {
            get
            {
                return _action;
            }

            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
