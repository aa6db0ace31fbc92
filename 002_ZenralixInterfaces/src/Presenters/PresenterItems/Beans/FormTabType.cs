using System.ComponentModel;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Description strings match member names.
    /// </summary>
    public enum FormTabType : byte
    {
        [Description("Default")]
        Default,
        [Description("Custom")]
        Custom
    }
}
