/*
 * Request body for the instances of one co_id around a time value, with a direction string and
 * conditions passed as raw text. Each property simply reads and writes its protected field.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetUpdateInstances {
    private const string KeyCoId = "co_id";
    private const string KeyTime = "time";
    private const string KeyDirection = "direction";
    private const string KeyConditions = "conditions";

    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyTime)]
    protected long _time;
    public long Time { get => _time; set => _time = value; }

    [DataMember(Name = KeyDirection)]
    protected string _direction;
    /// <summary>
    /// Direction is free text, and nothing here checks its value.
    /// </summary>
    public string Direction { get => _direction; set => _direction = value; }

    [DataMember(Name = KeyConditions)]
    protected string _conditions;
    public string Conditions { get => _conditions; set => _conditions = value; }
}
