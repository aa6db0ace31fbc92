using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <summary>
    /// ActionsOnly shows the form for its actions only; the Description strings are the server
    /// names.
    /// </summary>
    public enum FormModes
    {
        [Description("normal")]
        Normal = 0,
        
        [Description("actions_only")]
        ActionsOnly = 1
    }
}
