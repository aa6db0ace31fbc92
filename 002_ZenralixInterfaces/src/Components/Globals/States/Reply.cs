namespace Zenralix.Interfaces.Components.Globals.States
{
    /// <summary>
    /// Stage of a request's reply: connected to the server, answered, or sent again.
    /// </summary>
    public enum Reply
    {
        Connected,
        Completed,
        REPEATED
    }
}
