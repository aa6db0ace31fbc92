/*
 * Request body that pages through one co_id by a time value, a direction string, an offset and a
 * limit, instead of listing ids as GetDeletedInstances does. Every property reads and writes its
 * field, and numbers left unset stay 0.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetDeletedInstancesV2 {
    private const string KeyCoId = "co_id";
    private const string KeyTime = "time";
    private const string KeyDirection = "direction";
    private const string KeyOffset = "offset";
    private const string KeyLimit = "limit";
    
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyTime)]
    protected long _time;
    /// <summary>
    /// Time is a long, like the sync times used in the other beans.
    /// </summary>
    public long Time { get => _time; set => _time = value; }

    [DataMember(Name = KeyDirection)]
    protected string _direction;
    public string Direction { get => _direction; set => _direction = value; }

    [DataMember(Name = KeyOffset)]
    protected int _offset;
    public int Offset { get => _offset; set => _offset = value; }

    [DataMember(Name = KeyLimit)]
    protected int _limit;
    public int Limit { get => _limit; set => _limit = value; }
}
