namespace Zenralix.Interfaces.Components.Globals.States
{
    /// <summary>
    /// Login state of the user, raised when it changes.
    /// </summary>
    public enum Login
    {
        LoggedOut,
        LoggedIn,
        Error
    }
}
