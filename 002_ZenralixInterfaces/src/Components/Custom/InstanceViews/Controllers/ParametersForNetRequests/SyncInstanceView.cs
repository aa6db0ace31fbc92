/*
 * Holds the query parameters of a view sync request and maps each one to a snake_case JSON key
 * through DataContract attributes. Callers fill the public properties, which read and write the
 * protected fields directly with no checks. A serializer that honours DataMember then writes those
 * fields under the keys declared as constants.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers.ParametersForNetRequests;

[DataContract]
public class SyncInstanceView
{
    private const string KeyCoId = "co_id";
    private const string KeyViewIds = "view_ids";
    private const string KeyLimit = "limit";
    private const string KeyTime = "time";
    private const string KeyGroup = "group";
    private const string KeyConditions = "conditions";
    private const string KeyOffset = "offset";
    private const string KeySearch = "search";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    [DataMember(Name = KeyViewIds)]
    protected IList<int> _viewIds;
    [DataMember(Name = KeyLimit)]
    protected int _limit;
    [DataMember(Name = KeyTime)]
    protected long _time = DateTime.Now.Ticks;
    [DataMember(Name = KeyGroup)]
    protected int _group;
    [DataMember(Name = KeyConditions)]
    protected string _conditions;
    [DataMember(Name = KeyOffset)]
    protected int? _offset;
    [DataMember(Name = KeySearch)]
    protected string _query;

    public int CoId
    {
        get => _coId;
        set => _coId = value;
    }

    public IList<int> ViewIds
    {
        get => _viewIds;
        set => _viewIds = value;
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

    public int Group
    {
        get => _group;
        set => _group = value;
    }

    public string Conditions
    {
        get => _conditions;
        set => _conditions = value;
    }

    public int? Offset
    {
        get => _offset;
        set => _offset = value;
    }

    public string Query
    {
        get => _query;
        set => _query = value;
    }
}
