/*
 * Request body to look up instances of one co_id that match a where condition, passed as a raw
 * string.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class FindInstances {
    private const string KeyCoId = "co_id";
    private const string KeyWhereCondition = "where_condition";
    
    [DataMember(Name = KeyCoId)]
    public int CoId { get; set; }

    [DataMember(Name = KeyWhereCondition)]
    public string WhereCondition { get; set; }
}
