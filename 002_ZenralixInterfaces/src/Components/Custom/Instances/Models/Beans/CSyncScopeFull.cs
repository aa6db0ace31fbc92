/*
 * Works like CSyncScope, but each id comes with an optional time. CSyncScopeItem exposes that time
 * as Time, which reads 0 when the payload omitted it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CSyncScopeFull
{
    [DataMember(Name = "co_id")]
    public int CoId { get; set; }
    
    [DataMember(Name = "ids")]
    public IList<CSyncScopeItem> Ids { get; set; }
}

[DataContract]
public class CSyncScopeItem
{
    [DataMember(Name = "time")]
    public long? _time { get; set; }
    
    [DataMember(Name = "id")]
    public int Id { get; set; }

    public long Time => _time ?? default;
}
