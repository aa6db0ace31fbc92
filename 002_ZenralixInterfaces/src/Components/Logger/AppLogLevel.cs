using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Logger
{
    /// <summary>
    /// Stored as a byte; the order from Trace up to Fatal gives rising severity, so comparisons
    /// rely on these numeric values.
    /// </summary>
    public enum AppLogLevel : byte
    {
        /// <summary>
        /// The Description text is the display name; renaming a member does not change it.
        /// </summary>
        [Description("Trace")]
        Trace = 0,

        [Description("Debug")]
        Debug,

        [Description("Info")]
        Info,

        [Description("Warn")]
        Warn,

        [Description("Error")]
        Error,

        [Description("Fatal")]
        Fatal,

        /// <summary>
        /// Another version's spelling of Info.
        /// </summary>
        [Description("Info")]
        Information = Info,

        /// <summary>
        /// No logging: above Fatal, so every level is filtered out. Only other versions have it.
        /// </summary>
        [Description("None")]
        None = 6
    }
}
