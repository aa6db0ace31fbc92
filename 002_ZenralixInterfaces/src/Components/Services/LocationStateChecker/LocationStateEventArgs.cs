/*
 * Event arguments that wrap a single LocationStateAction value, which can still be set after
 * construction.
 */
namespace Zenralix.Interfaces.Components.Services.LocationStateChecker;

public class LocationStateEventArgs : System.EventArgs
{
    public LocationStateEventArgs(LocationStateAction value)
    {
        Value = value;
    }

    public LocationStateAction Value { get; set; }
}
