/*
 * Reports error text through TrackError, which takes a string only and no exception object.
 */
namespace Zenralix.Interfaces.Components.Logger
{
    public interface IRemoteLogger
    {
        void TrackError(string msg);
    }
}
