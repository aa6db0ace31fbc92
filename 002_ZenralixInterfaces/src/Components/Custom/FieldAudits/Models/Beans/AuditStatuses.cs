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
}
