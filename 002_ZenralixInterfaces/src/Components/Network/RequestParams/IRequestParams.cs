/*
 * Read-only result of IRequestParamsBuilder.Build: the payload bytes, the command with its
 * parameters, the method, the parser, the priority and the request id.
 */
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Interfaces.Components.Network.RequestParams;

public interface IRequestParams {
    byte[] TransmitData { get; }
    string HttpCommandWithParams { get; }
    string Method { get; }
    IParser Parser { get; }
    RequestPriority Priority { get; }
    string RequestId { get; }
}
