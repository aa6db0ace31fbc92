/*
 * Uses the same offset scheme as the standard provider, but reading the time is guarded. If adding
 * the stored offset in seconds to the local clock throws, the error goes to the remote logger and
 * the unshifted local time is returned.
 */
using System;

using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.TimeProviders.Standard
{
    public class ServerTimeProviderTemp : IServerTimeProvider
    {
        private long _timeDifference;
        private readonly IRemoteLogger _remoteLogger;

        public ServerTimeProviderTemp(IRemoteLogger remoteLogger)
        {
            _remoteLogger = remoteLogger;
        }

        public DateTime CurrentTime => GetCurrentTime();

        public void SetCurrentTimeDifference(long difference)
        {
            _timeDifference = difference;
        }

        private DateTime GetCurrentTime()
        {
            DateTime time;
            try
            {
                time = DateTime.Now;
                // AddSeconds throws ArgumentOutOfRangeException when the shifted time falls
                // outside the DateTime range, and the catch handles that case.
                time = time.AddSeconds(_timeDifference);
            }
            catch (Exception e)
            {
                _remoteLogger.TrackError(
                    $"Try get current time with difference {_timeDifference} caused {e.Message} {e.StackTrace}");
                time = DateTime.Now;
            }

            return time;
        }
    }
}
