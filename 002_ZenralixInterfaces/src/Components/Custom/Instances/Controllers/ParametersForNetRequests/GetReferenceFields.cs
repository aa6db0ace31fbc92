/*
 * Request body naming a co_id and a field_id, with a resource id that can be left out.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetReferenceFields {
    private const string KeyCoId = "co_id";
    private const string KeyResourceId = "resource_id";
    private const string KeyFieldId = "field_id";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyResourceId)]
    protected int? _resourceId;
    /// <summary>
    /// ResourceId is nullable, so it can be left unset, while CoId and FieldId fall back to 0.
    /// </summary>
    public int? ResourceId { get => _resourceId; set => _resourceId = value; }

    [DataMember(Name = KeyFieldId)]
    protected int _fieldId;
    public int FieldId { get => _fieldId; set => _fieldId = value; }
}
