namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;

/// <summary>
/// Kind of change an audit records; zero is not defined.
/// </summary>
public enum AuditTypes: int
{
   [System.ComponentModel.Description("NotDefined")]
   NotDefined = 0,

   [System.ComponentModel.Description("Create")] Create = 1,
   [System.ComponentModel.Description("Update")] Update = 2,
   [System.ComponentModel.Description("Delete")] Delete = 3,

   // Other spellings of the kinds above used by callers from other versions. Each alias repeats
   // its target's description, because GetDescription looks the attribute up by the name that
   // ToString returns, which may be the alias.

   [System.ComponentModel.Description("Create")] Created = Create,
   [System.ComponentModel.Description("Create")] Add = Create,
   [System.ComponentModel.Description("Update")] Updated = Update,
   [System.ComponentModel.Description("Delete")] Deleted = Delete,
}
