namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Line style of a connector graph: flowchart or straight.
/// </summary>
public enum CustomFieldConnectorGraphType: byte
{
   Flowchart = 0,

   Straight = 1,

   // Other spellings from callers of other versions: the parser gives FlowChart for "flowchart"
   // and Graph otherwise; Numeric is a presenter's fallback, as Straight is ConnectorGraphValue's.
   FlowChart = Flowchart,
   Graph = Straight,
   Numeric = Straight,
}
