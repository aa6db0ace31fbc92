/*
 * Request body holding only a type string, sent under the type key.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class InstanceGlobalActionExecution {
    private const string KeyType = "type";
    
    [DataMember(Name = KeyType)]
    public string Type { get; set; }
}
