/*
 * Target platform values whose Description attributes give the lowercase names "android" and
 * "ios".
 */
using System.ComponentModel;

namespace Zenralix.Interfaces.Components.VersionProviders.Beans
{
    public enum OperationSystem : byte
    {
        [Description("android")]
        Android,
        [Description("ios")]
        Ios
    }
}
