namespace Zenralix.Interfaces.Components.Network.Utils
{
    /// <summary>
    /// Whether a remote setting is off, forced, or left to the local setting (the tens digit of
    /// co_sync, the same scale as CoSyncMode).
    /// </summary>
    public enum SettingsStatusEnum
    {
        Off = 0,
        Force = 1,
        Optional = 2
    }
}
