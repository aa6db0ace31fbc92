/*
 * Request body shaped like GetAutocomplete: it targets one field of one instance, adds a form id
 * and a search-fields string, and pages by offset and limit with the same dynamic parameter list.
 * Every property reads and writes its protected field, so callers fill the object before it is
 * sent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetRtl {
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    private const string KeyFieldId = "field_id";
    private const string KeyFormId = "form_id";
    private const string KeyInput = "input";
    private const string KeySearchFields = "search_fields";
    private const string KeyOffset = "offset";
    private const string KeyLimit = "limit";
    private const string KeyDynamicParams = "dynamic";

    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyCiId)]
    protected int _ciId;
    public int CiId { get => _ciId; set => _ciId = value; }

    [DataMember(Name = KeyFieldId)]
    protected int _fieldId;
    public int FieldId { get => _fieldId; set => _fieldId = value; }

    [DataMember(Name = KeyFormId)]
    protected int? _formId;
    /// <summary>
    /// FormId is nullable, so a request can omit it, while CoId, CiId and FieldId fall back to 0.
    /// </summary>
    public int? FormId { get => _formId; set => _formId = value; }

    [DataMember(Name = KeyInput)]
    protected string _input;
    public string Input { get => _input; set => _input = value; }

    [DataMember(Name = KeySearchFields)]
    protected string _searchFields;
    public string SearchFields { get => _searchFields; set => _searchFields = value; }

    [DataMember(Name = KeyOffset)]
    protected int _offset;
    /// <summary>
    /// Offset here is a plain int, unlike the nullable Offset of GetAutocomplete, so an offset left
    /// unset stays 0.
    /// </summary>
    public int Offset { get => _offset; set => _offset = value; }

    [DataMember(Name = KeyLimit)]
    protected int _limit;
    public int Limit { get => _limit; set => _limit = value; }

    [DataMember(Name = KeyDynamicParams)]
    protected IList<IAutocompleteDynamicParam> _dynamicParams;
    public IList<IAutocompleteDynamicParam> DynamicParams { get => _dynamicParams; set => _dynamicParams = value; }
}
