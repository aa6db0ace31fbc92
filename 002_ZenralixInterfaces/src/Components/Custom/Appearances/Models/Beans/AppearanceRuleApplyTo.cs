namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;

/// <summary>
/// Appearance rule target, a row or a column.
/// </summary>
public enum AppearanceRuleApplyTo: int
{
   [System.ComponentModel.Description("row")] Row = 0,

   [System.ComponentModel.Description("column")] Column = 1,

   Cell = Row,
}
