namespace Zenralix.Interfaces.Components.Services.Update
{
    /// <summary>
    /// App settings related to worker responsible for checking updates of the App.
    /// </summary>
    public interface IUpdateServiceSettings
    {
        /// <summary>
        /// Last time the version update was skipped.
        /// </summary>
        long LastSkipTime { get; set; }
    }
}
