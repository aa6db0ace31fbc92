/*
 * Pairs an optional co_id with a list of id-and-time items, reusing CSyncScopeItem for the ci_id
 * key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CustomActionAdditionalInfo
{
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    [DataMember(Name = KeyCoId)]
    public int? CoId { get; set; }
    
    [DataMember(Name = KeyCiId)]
    public IList<CSyncScopeItem> CiId { get; set; }
}
