namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;

/// <summary>
/// Three-state switch: off, on, or only, named by Description texts.
/// </summary>
public enum MCExec: byte
{
   [System.ComponentModel.Description("off")] Off = 0,

   [System.ComponentModel.Description("on")] On = 1,

   [System.ComponentModel.Description("only")] Only = 2,

   // Other spellings used by callers from other versions. Each alias repeats its target's
   // description, because GetDescription looks the attribute up by the name that ToString
   // returns, which may be the alias.

   /// <summary>
   /// The value when the option is missing: run on the server only.
   /// </summary>
   [System.ComponentModel.Description("off")] Default = Off,

   /// <summary>
   /// Run on the device only.
   /// </summary>
   [System.ComponentModel.Description("only")] Qatalog = Only,
}
