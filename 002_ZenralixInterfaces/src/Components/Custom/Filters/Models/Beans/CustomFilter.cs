/*
 * A filter resource whose name and condition live in protected fields bound to the "name" and
 * "condition" data members. Both properties read and write those fields directly, so a value set
 * through them is the value that gets serialized.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Filters.Models.Beans
{
    public class CustomFilter : CustomResource
    {
        private const string KeyName = "name";
        private const string KeyCondition = "condition";

        [DataMember(Name = KeyName)]
        protected string? _name;

        [DataMember(Name = KeyCondition)]
        protected string? _condition;

        #region Properties

        public string? Name
        {
            get => _name;
            set => _name = value;
        }

        public string Condition
        {
            get => _condition!;
            set => _condition = value;
        }

        #endregion
    }
}
