/*
 * Request body for autocomplete values of one field on one instance: the typed input, paging by
 * offset and limit, dynamic parameters, and the co and view of a referenced source. Unlike the
 * read-only beans, each property here reads and writes its protected field, so callers fill the
 * object before it is serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetAutocomplete {
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    private const string KeyFieldId = "field_id";
    private const string KeyInput = "input";
    private const string KeyOffset = "offset";
    private const string KeyLimit = "limit";
    private const string KeyDynamicParams = "dynamic";
    private const string KeyReferenceCoId = "reference_co_id";
    private const string KeyReferenceViewId = "reference_view_id";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyCiId)]
    protected int _ciId;
    public int CiId { get => _ciId; set => _ciId = value; }

    [DataMember(Name = KeyFieldId)]
    protected int _fieldId;
    public int FieldId { get => _fieldId; set => _fieldId = value; }

    [DataMember(Name = KeyInput)]
    protected string _input;
    public string Input { get => _input; set => _input = value; }

    [DataMember(Name = KeyOffset)]
    protected int? _offset;
    /// <summary>
    /// Offset is nullable, so a request can leave it unset, while Limit falls back to 0 when not
    /// assigned.
    /// </summary>
    public int? Offset { get => _offset; set => _offset = value; }

    [DataMember(Name = KeyLimit)]
    protected int _limit;
    public int Limit { get => _limit; set => _limit = value; }

    [DataMember(Name = KeyDynamicParams)]
    protected IList<IAutocompleteDynamicParam> _dynamicParams;
    /// <summary>
    /// The list holds IAutocompleteDynamicParam items; GetRtl sends the same kind of list under the
    /// same dynamic key.
    /// </summary>
    public IList<IAutocompleteDynamicParam> DynamicParams { get => _dynamicParams; set => _dynamicParams = value; }

    [DataMember(Name = KeyReferenceCoId)]
    protected int _referenceCoId;
    public int ReferenceCoId { get => _referenceCoId; set => _referenceCoId = value; }

    [DataMember(Name = KeyReferenceViewId)]
    protected int _referenceViewId;
    public int ReferenceViewId { get => _referenceViewId; set => _referenceViewId = value; }
}
