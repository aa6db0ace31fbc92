/*
 * An immutable event payload that pairs a network operation status with a session string and an
 * optional error message, which is null when not given.
 */
using Zenralix.Interfaces.Components.Globals.Statuses;

namespace Zenralix.Interfaces.Components.Network.EventsArgs;

public class NetManagerOperationEventArgs : System.EventArgs
{
    public NetOperation Status { get; }
    public string Session { get; }
    public string ErrorMessage { get; }
    
    public NetManagerOperationEventArgs(NetOperation status, string session, string errorMessage = null)
    {
        Status = status;
        Session = session;
        ErrorMessage = errorMessage;
    }
}
