/*
 * Reports server time as the local clock shifted by a stored offset in seconds; for example, an
 * offset of -30 gives local time minus 30 seconds.
 */
using System;

using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.TimeProviders.Standard
{
    public class ServerTimeProviderStandard : IServerTimeProvider
    {
        public DateTime CurrentTime => DateTime.Now.AddSeconds(_timeDifference);

        private long _timeDifference;

        public void SetCurrentTimeDifference(long difference)
        {
            this._timeDifference = difference;
        }
    }
}
