/*
 * Holds the minimum level to log and how many days to keep logs.
 */
namespace Zenralix.Interfaces.Components.Logger
{
    public interface ILoggerSettings
    {
        AppLogLevel MinLogLevel { get; set; }

        int KeepLogDays { get; set; }
    }
}
