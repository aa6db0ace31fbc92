namespace Zenralix.Interfaces.Components.Services.Time
{
    /// <summary>
    /// Config represents time of boot of last application session.
    /// </summary>
    public interface IServerTimeConfig
    {
        /// <summary>
        /// System uptime at boot of last application session in seconds.
        /// </summary>
        long BootTimeSec { get; set; }
    }
}
