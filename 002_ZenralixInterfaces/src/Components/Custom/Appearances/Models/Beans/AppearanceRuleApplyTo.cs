namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;

/// <summary>
/// Appearance rule target, a row or a column.
/// </summary>
public enum AppearanceRuleApplyTo: int
{
   [System.ComponentModel.Description("row")] Row = 0,

   [System.ComponentModel.Description("column")] Column = 1,

   [System.ComponentModel.Description("row")] Cell = Row,

   /// <summary>
   /// Another version's spelling: the rule applies to the one field (column) it names.
   /// </summary>
   [System.ComponentModel.Description("column")] Field = Column,
}
