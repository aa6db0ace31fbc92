// Stand-in for MAUI Vibration: the phone has a vibrator; each vibration is counted, with the
// length of the last one, for tests to see.
using Microsoft.Maui.Devices;

namespace Streamline.Device;

public sealed class VibrationStandIn : IVibration
{
    private int _count;

    public bool IsSupported => true;

    public int Count => _count;

    public TimeSpan LastDuration { get; private set; }

    public void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));

    public void Vibrate(TimeSpan duration)
    {
        LastDuration = duration;
        Interlocked.Increment(ref _count);
    }

    public void Cancel()
    {
    }
}
