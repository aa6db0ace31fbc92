/*
 * Describes who ran an action: a type string and a parent, itself an id and a type.
 * InstanceActionExecution sends it under exec_by.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class ExecBy {
    private const string KeyType = "type";
    private const string KeyParent = "parent";

    [DataMember(Name = KeyType)]
    public string Type { get; set; }

    [DataMember(Name = KeyParent)]
    public ExecByParent Parent { get; set; }
}

[DataContract]
public class ExecByParent {
    private const string KeyId = "id";
    private const string KeyType = "type";

    /// <summary>
    /// The parent id reads as 0 when it is not set.
    /// </summary>
    [DataMember(Name = KeyId)]
    public int Id { get; set; }

    [DataMember(Name = KeyType)]
    public string Type { get; set; }
}
