namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;

/// <summary>
/// Sync progress of an audit, from not synced through in sync to synchronized.
/// </summary>
public enum AuditStatuses: int
{
   [System.ComponentModel.Description("NotDefined")]
   NotDefined = 0,

   [System.ComponentModel.Description("NotSync")] NotSync = 1,
   [System.ComponentModel.Description("InSync")] InSync = 2,

   [System.ComponentModel.Description("Synchronized")]
   Synchronized = 3,

   // Other spellings of the states above used by callers from other versions. Each alias repeats
   // its target's description, because GetDescription looks the attribute up by the name that
   // ToString returns, which may be the alias.

   /// <summary>
   /// Nothing left to send: the journal shows such an audit as synced.
   /// </summary>
   [System.ComponentModel.Description("Synchronized")] None = Synchronized,

   /// <summary>
   /// Not kept as a pending local change: the journal shows such an audit as synced.
   /// </summary>
   [System.ComponentModel.Description("Synchronized")] NotStored = Synchronized,
}
