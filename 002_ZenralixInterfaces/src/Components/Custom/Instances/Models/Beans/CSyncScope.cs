/*
 * Names a set of record ids within one co_id, serialized under the keys co_id and ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CSyncScope
{
    [DataMember(Name = "co_id")]
    public int CoId { get; set; }
    
    [DataMember(Name = "ids")]
    public IList<int> Ids { get; set; }
}
