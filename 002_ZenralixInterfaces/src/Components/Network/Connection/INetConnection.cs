/*
 * Represents one network request. GetReply returns the reply synchronously, GetReplyAsync returns
 * it as a task, and Reply holds it afterwards. The session and request id can be changed with the
 * update methods.
 */
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Network.Reply;

namespace Zenralix.Interfaces.Components.Network.Connection;

public interface INetConnection
{
    IReply Reply { get; }

    void UpdateSession(string session);
    void UpdateRequestId(string requestId);
    IReply GetReply();
    Task<IReply> GetReplyAsync();
}
