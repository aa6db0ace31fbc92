/*
 * Implements the remote logger with an error-tracking method that does nothing.
 */
using Zenralix.Interfaces.Components.Logger;

namespace Streamline.Infrastructure.Logging
{
    public class AppCenterLogger : IRemoteLogger
    {
        public void TrackError(string msg)
        {
        }
    }
}
