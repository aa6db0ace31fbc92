/*
 * Holds an id and name pair used as a dynamic parameter's default value, set only through its
 * constructor.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class DynamicDefaultValueStandard : DynamicDefaultValue
    {
        public DynamicDefaultValueStandard(int id, string name)
        {
            _id = id;
            _name = name;
        }
    }
}
