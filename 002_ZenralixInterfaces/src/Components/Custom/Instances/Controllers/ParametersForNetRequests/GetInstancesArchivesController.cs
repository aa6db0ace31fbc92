/*
 * Asks for the archive listing of one co_id by sync type and time. The response types below
 * receive the answer: a count plus an array of archives, each with its own count, start time and
 * link string.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetInstancesArchives {
    private const string KeyCoId = "co_id";
    private const string KeySyncType = "sync_type";
    private const string KeyTime = "time";

    [DataMember(Name = KeyCoId)]
    public int CoId { get; set; }

    [DataMember(Name = KeySyncType)]
    public string SyncType { get; set; }

    [DataMember(Name = KeyTime)]
    public long Time { get; set; }
}

public class GetInstancesArchivesResponse {
    private const string KeyCount = "count";
    private const string KeyArchives = "archives";

    [DataMember(Name = KeyCount)]
    public int Count { get; set; }
    
    /// <summary>
    /// Archives is a plain array, so its length is fixed once it is filled. Count is a separate
    /// value and is not taken from the array length.
    /// </summary>
    [DataMember(Name = KeyArchives)]
    public InstancesArchiveResponse[] Archives { get; set; }
}

/// <summary>
/// Marked DataContract, so the snake_case keys given by DataMember apply.
/// </summary>
[DataContract]
public class InstancesArchiveResponse {
    private const string KeyCount = "count";
    private const string KeyStartTime = "start_time";
    private const string KeyLink = "link";

    [DataMember(Name = KeyCount)]
    public int Count { get; set; }

    [DataMember(Name = KeyStartTime)]
    public long StartTime { get; set; }

    [DataMember(Name = KeyLink)]
    public string Link { get; set; }
}
