/*
 * Holds the parameters of a request for records related to a parent record, serialized under
 * snake_case keys by DataContract attributes. Only fields marked DataMember travel on the wire.
 * CoId and ParentFieldId live only in memory and are available to local code only.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers.ParametersForNetRequests;

[DataContract]
public class SyncInstanceViewRelated
{
    private const string KeyId = "id";
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    private const string KeyLimit = "limit";
    private const string KeyOffset = "offset";
    private const string KeyTime = "time";
    private const string KeyGroup = "group";
    private const string KeySearch = "search";

    [DataMember(Name = KeyId)]
    protected long _id;
    /// <summary>
    /// The co_id key carries the parent's value, not CoId, because CoId's backing field has no
    /// DataMember.
    /// </summary>
    [DataMember(Name = KeyCoId)]
    protected int _parentCoId;
    protected int _coId;
    [DataMember(Name = KeyCiId)]
    protected int _parentCiId;
    protected int _parentFieldId;
    [DataMember(Name = KeyLimit)]
    protected int _limit = 10;
    [DataMember(Name = KeyOffset)]
    protected int _offset;
    /// <summary>
    /// Unlike SyncInstanceView, no timestamp is taken at construction, so Time stays 0 until it is
    /// set.
    /// </summary>
    [DataMember(Name = KeyTime)]
    protected long _time;
    [DataMember(Name = KeyGroup)]
    protected int _group;
    [DataMember(Name = KeySearch)]
    protected string _query;

    public long Id
    {
        get => _id;
        set => _id = value;
    }

    public int CoId
    {
        get => _coId;
        set => _coId = value;
    }

    public int ParentCoId
    {
        get => _parentCoId;
        set => _parentCoId = value;
    }

    public int ParentCiId
    {
        get => _parentCiId;
        set => _parentCiId = value;
    }

    public int ParentFieldId
    {
        get => _parentFieldId;
        set => _parentFieldId = value;
    }

    public int Limit
    {
        get => _limit;
        set => _limit = value;
    }

    public long Time
    {
        get => _time;
        set => _time = value;
    }

    public int Offset
    {
        get => _offset;
        set => _offset = value;
    }

    public int Group
    {
        get => _group;
        set => _group = value;
    }

    public string Query
    {
        get => _query;
        set => _query = value;
    }
}
