/*
 * Request body that pairs one co_id with a list of instance ids under the instances key. Both
 * properties can be set freely, and the list is kept by reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetDeletedInstances {
    private const string KeyCoId = "co_id";
    private const string KeyInstances = "instances";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyInstances)]
    protected IList<int> _instances;
    public IList<int> Instances { get => _instances; set => _instances = value; }
}
