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
}
