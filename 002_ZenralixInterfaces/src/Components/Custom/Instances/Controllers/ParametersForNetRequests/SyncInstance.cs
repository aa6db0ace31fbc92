/*
 * Request body with a co_id, a list of ids and a related flag, each behind a settable property.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class SyncInstance {
    private const string KeyCoId = "co_id";
    private const string KeyIds = "ids";
    private const string KeyRelated = "related";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyIds)]
    protected IList<int> _ids;
    public IList<int> Ids { get => _ids; set => _ids = value; }

    [DataMember(Name = KeyRelated)]
    protected bool? _requestRelated;
    /// <summary>
    /// RequestRelated is a nullable bool, so it holds three states: true, false, or null when it
    /// was never set.
    /// </summary>
    public bool? RequestRelated { get => _requestRelated; set => _requestRelated = value; }
}
