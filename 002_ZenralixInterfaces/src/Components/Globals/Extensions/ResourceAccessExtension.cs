namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    public static class ResourceAccessExtension
    {
        /// <summary>
        /// True for a successful access (Ok and its aliases); every other status, NotModified
        /// included, is not ok.
        /// </summary>
        public static bool IsOk(this Statuses.ResourceAccess value)
        {
            return value == Statuses.ResourceAccess.Success;
        }
    }
}
