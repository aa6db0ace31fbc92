// Stand-in for the Android-only member of MAUI's Platform class: the activity the app is shown
// in, or null while no window is up (the app is closed or in the background). MAUI's Platform
// class exists without it on plain net10.0, so it is added as an extension member, in scope
// wherever Android.App is. The device host sets it when it shows the app.
namespace Android.App
{
    public static class MauiPlatformExtensions
    {
        private static Activity _currentActivity;

        extension(Microsoft.Maui.ApplicationModel.Platform)
        {
            public static Activity CurrentActivity
            {
                get => _currentActivity;
                set => _currentActivity = value;
            }
        }
    }
}
