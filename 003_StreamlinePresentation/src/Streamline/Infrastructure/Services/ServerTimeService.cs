/*
 * Gives the standard server time service the Android device's boot moment, computed from the wall
 * clock and the time elapsed since boot.
 */
using Android.OS;
using Zenralix.Implementations.Components.Services.Time.Standard;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Services.Time;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Streamline.Infrastructure.Services;

public class ServerTimeService : ServerTimeServiceStandard
{
    public ServerTimeService(IServerTimeProviderReadOnly serverTimeProvider, ILocationProvider locationProvider, IServerTimeConfig serverTimeConfig)
        : base(serverTimeProvider, locationProvider, serverTimeConfig)
    {
    }

    protected override long GetCurrentBootTime()
    {
        return GetPlatformBootTime();
    }

    private void GetPlatformBootTime(ref long bootTime)
    {
        long elapsedRealtime = SystemClock.ElapsedRealtime();
        long utcMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Subtracting the milliseconds since boot from the current Unix time gives the boot
        // instant. For example, 50,000,000 ms now minus 20,000,000 ms elapsed is 30,000,000 ms,
        // which is stored as 30,000 whole seconds.
        long systemNowtimeMillis = utcMillis - elapsedRealtime;
        bootTime = systemNowtimeMillis / 1000;
    }

    private long GetPlatformBootTime()
    {
        long bootTimeMillis = 0;
        this.GetPlatformBootTime(ref bootTimeMillis);
        return bootTimeMillis;
    }
}
