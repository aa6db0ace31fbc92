// Stand-in for the root Android namespace of the phone's OS: the manifest permission names and
// the system drawable ids that the app's Android code names.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            /// <summary>The id Android gives its built-in "info" icon.</summary>
            public const int IcDialogInfo = 17301659;
        }
    }
}
