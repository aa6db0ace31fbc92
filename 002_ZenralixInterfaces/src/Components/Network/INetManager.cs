/*
 * Entry point for server requests. Callers pass an IRequestParamsData and receive an IReply,
 * either directly or as a Task, optionally with a byte array or a file stream as the binary
 * payload. The session, the version data and the user profile are held on the manager between
 * requests, and NetOperationFinishedEvent reports finished operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Network.EventsArgs;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Zenralix.Interfaces.Components.Network;

public interface INetManager
{
    event EventHandler<NetManagerOperationEventArgs>? NetOperationFinishedEvent;

    IUserProfileModelReadOnly? UserProfile { get; set; }
    string? VersionData { get; set; }
    string Session { get; set; }

    /// <summary>
    /// Gets a value indicating whether the app is in offline mode.
    /// </summary>
    bool IsOffline { get; }

    /// <summary>
    /// Only this overload takes a PackagesImportance, which defaults to NotUseful. The async and
    /// binary variants have no such parameter.
    /// </summary>
    IReply PerformRequest(IRequestParamsData requestParamsData, PackagesImportance packagesImportance = PackagesImportance.NotUseful);
    Task<IReply> PerformRequestAsync(IRequestParamsData requestParamsData);
    IReply PerformRequestWithBinary(IRequestParamsData requestParamsData, byte[] binaryData);
    IReply PerformRequestWithBinary(IRequestParamsData paramsData, FileStream fileDataStream);
    Task<IReply> PerformRequestAsyncWithBinary(IRequestParamsData requestParamsData, byte[] binaryData);
    /// <summary>
    /// Takes a map from numeric code to text, the same shape as
    /// INetConnectionBuilder.NetworkStatuses.
    /// </summary>
    void SetNetworkStatuses(Dictionary<int, string> statuses);
    bool StopActiveConnections();
}
