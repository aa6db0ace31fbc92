/*
 * Request body that points at one field of one instance by co_id, ci_id and field_id; all three
 * stay 0 until set.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetJournalFieldMessages {
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    private const string KeyFieldId = "field_id";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyCiId)]
    protected int _ciId;
    public int CiId { get => _ciId; set => _ciId = value; }

    [DataMember(Name = KeyFieldId)]
    protected int _fieldId;
    public int FieldId { get => _fieldId; set => _fieldId = value; }
}
