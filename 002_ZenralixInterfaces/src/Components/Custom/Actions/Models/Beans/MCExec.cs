namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;

/// <summary>
/// Three-state switch: off, on, or only, named by Description texts.
/// </summary>
public enum MCExec: byte
{
   [System.ComponentModel.Description("off")] Off = 0,

   [System.ComponentModel.Description("on")] On = 1,

   [System.ComponentModel.Description("only")] Only = 2,
}
