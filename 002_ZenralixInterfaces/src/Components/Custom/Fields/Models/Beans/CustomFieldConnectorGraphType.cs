namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Line style of a connector graph: flowchart or straight.
/// </summary>
public enum CustomFieldConnectorGraphType: byte
{
   Flowchart = 0,

   Straight = 1,
}
