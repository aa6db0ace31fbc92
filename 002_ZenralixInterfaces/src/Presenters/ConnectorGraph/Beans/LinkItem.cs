/*
 * A directed link between two graph items by Id, serialized as "from", "to" and "lineType".
 * FromPoint, ToPoint and Path are filled in by ConnectorGraphValue and stay null until it resolves
 * the link's items and computes its route.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;

[DataContract]
public class LinkItem
{
    private const string KeyFrom = "from";
    private const string KeyTo = "to";
    private const string KeyLineType = "lineType";

    [DataMember(Name = KeyFrom)]
    public string From { get; private set; }

    [DataMember(Name = KeyTo)]
    public string To { get; private set; }
    
    [DataMember(Name = KeyLineType)]
    public LineType LineType { get; private set; }
    
    public GraphItem? FromPoint { get; private set; }
    public GraphItem? ToPoint { get; private set; }
    
    /// <summary>
    /// Four points in grid units, set by CalculatePathForLinks, and null until then.
    /// </summary>
    public IList<Point2D> Path { get; private set; }

    public LinkItem()
    {
        
    }

    public LinkItem(string from, string to)
    {
        From = from;
        To = to;
        // Links created in code always start with a solid line.
        LineType = LineType.Solid;
    }

    internal void SetFromPoint(GraphItem end)
    {
        FromPoint = end;
    }
    
    internal void SetToPoint(GraphItem end)
    {
        ToPoint = end;
    }
    
    internal void SetPath(IList<Point2D> path)
    {
        Path = path;
    }
}
