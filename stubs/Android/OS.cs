// Stand-in for Android.OS: the build (a release build of Android 14) and the system clock, whose
// time since boot is this machine's.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        /// <summary>
        /// A device signed with release keys, as a phone from a shop is.
        /// </summary>
        public static string Tags => "release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class SystemClock
    {
        /// <summary>
        /// Milliseconds since this machine started.
        /// </summary>
        public static long ElapsedRealtime() => global::System.Environment.TickCount64;
    }
}
