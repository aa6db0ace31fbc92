/*
 * Read-only pair of an integer id and a name for a reference parameter, tagged with the DataMember
 * names id and name.
 */
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    public interface IReferenceDynamicParam 
    {
        [DataMember(Name = "id")]
        int Id { get; }

        [DataMember(Name = "name")]
        string Name { get; }
    }
}
