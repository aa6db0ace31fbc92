/*
 * Read-only shape of an autocomplete parameter: an integer id, a field alias and a string value,
 * each tagged with a DataMember name.
 */
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    public interface IAutocompleteDynamicParam
    {
        [DataMember(Name = "id")]
        int Id { get; }
        
        [DataMember(Name = "alias")]
        string FieldAlias { get; }
        
        [DataMember(Name = "value")]
        string Value { get; }
    }
}
