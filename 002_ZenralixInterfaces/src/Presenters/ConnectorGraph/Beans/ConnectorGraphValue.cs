/*
 * Lays out a connector graph of root, mid and end items on a grid of 10 columns, and builds the
 * legend and the link paths. Items and links come from the "graph" and "links" keys.
 * CalculateCoords places left roots in columns 0–2 and other roots in columns 9–7, stacks them in
 * rows on separate running tops per side, fills Panel, and then calls CalculatePathForLinks.
 * Coordinates, Panel, Height and Path are valid only after CalculateCoords. ReCalculate repeats
 * the last call, and AddLink only recomputes paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;

[DataContract]
public class ConnectorGraphValue
{
    private const string KeyGraph = "graph";
    private const string KeyLinks = "links";
    /// <summary>
    /// With 10 columns, a non-left root uses column 9, its mids column 8 and its ends column 7.
    /// </summary>
    private const int MaxColumnCount = 10;
    private const int MaxLeftFilledColumnsCount = 3;
    private const int MaxRightFilledColumnsCount = 3;
    /// <summary>
    /// Each end item occupies exactly one row.
    /// </summary>
    private const int EndSize = 1;
    
    private CustomFieldConnectorGraphType _graphType = CustomFieldConnectorGraphType.Straight;

    [DataMember(Name = KeyGraph)]
    private IList<GraphItem>? _graph;

    [DataMember(Name = KeyLinks)]
    private IList<LinkItem>? _links;

    private float _topPadding;

    public float Height { get; private set; } = 10;
    public float Width { get; private set; } = 10;
    public IList<GraphItem> Graph
    {
        // When nothing has been deserialized, the getter returns a new empty list each time, so
        // items added to it are lost. Assign through the setter instead. Links behaves the same
        // way.
        get => _graph ?? new List<GraphItem>();
        set => _graph = value;
    }

    public IList<LinkItem> Links
    {
        get => _links ?? new List<LinkItem>();
        set => _links = value;
    }

    public IList<GraphItem> GetRootItems()
    {
        return Graph.Where(x => x.Type == GraphItemType.Root).ToList();
    }

    public IList<GraphItem> GetMidItemsFor(GraphItem root)
    {
        return GetItemsByTypeFor(GraphItemType.Mid, root);
    }

    public IList<GraphItem> GetEndItemsFor(GraphItem parent)
    {
        return GetItemsByTypeFor(GraphItemType.End, parent);
    }

    public IList<GraphItem> GetItemsByTypeFor(GraphItemType type, GraphItem root)
    {
        // Matches items whose Parent equals the given item's Id. Every item of the requested type
        // must have a non-null Parent, or Equals throws.
        return Graph.Where(x => x.Type == type && x.Parent.Equals(root.Id)).ToList();
    }

    public IList<PanelItem> Panel { get; } = new List<PanelItem>();

    public void CalculateCoords(CustomFieldConnectorGraphType graphType, float topPadding = 0)
    {
        _graphType = graphType;
        _topPadding = topPadding;
        // Clearing Panel keeps repeated layouts from adding duplicate legend entries.
        Panel.Clear();

        // Left and right roots stack independently, so each side keeps its own next free row.
        float leftTop = topPadding;
        float rightTop = topPadding;

        foreach (var root in GetRootItems())
        {
            root.ResetCoordinates();
            Panel.Add(new PanelItem {Name = root.Name, Item = root, Collapsed = root.Collapsed, SubLegend = new List<PanelSubItem>()});

            // Any position that is not Left, including null, puts the root on the right side.
            var rootColumn = root.PositionType == Position.Left ? 0 : MaxColumnCount - 1;
            var rootMidColumn = root.PositionType == Position.Left ? 1 : MaxColumnCount - 2;
            var rootEndColumn = root.PositionType == Position.Left ? 2 : MaxColumnCount - 3;
            var rootRow = root.PositionType == Position.Left ? leftTop : rightTop;
            var midItems = GetMidItemsFor(root);
            foreach (var mid in midItems)
            {
                // A collapsed root hides the end items of all its mids, just as a collapsed mid
                // hides its own end items.
                var collapsed = root.Collapsed || mid.Collapsed;
                mid.ResetCoordinates();
                // The mid's legend entry goes under the PanelItem just added for this root.
                Panel.LastOrDefault()?.SubLegend?.Add(
                    new PanelSubItem() {Name = mid.Name, Item = mid, Collapsed = mid.Collapsed});
                var endItems = GetEndItemsFor(mid);
                
                var endRow = rootRow;
                foreach (var end in endItems)
                {
                    end.Collapsed = collapsed;
                    end.ResetCoordinates();
                    if (!collapsed)
                    {
                        // End items of a mid stack downward from the mid's own row. Root is set to
                        // the top-level root, not the mid, so link routing can read the side. For
                        // example, with rootRow 0 and 2 ends, the ends land in rows 0 and 1 and
                        // the mid is given size 2.
                        end.SetCoordinates(rootEndColumn, endRow++, EndSize);
                        end.SetParent(root);
                        SetToLinkIfPresent(end);
                    }
                }

                // A collapsed mid keeps its reset coordinates with size 0 and uses no rows, so the
                // next mid takes its place.
                if (!collapsed)
                {
                    mid.SetCoordinates(rootMidColumn, rootRow, endItems.Count);
                    rootRow += endItems.Count;
                }
            }
            
            // End items attached directly to the root go in the mid column, below all the mids.
            var endInRootItems = GetEndItemsFor(root);
            var rootEndRow = rootRow;
            foreach (var end in endInRootItems)
            {
                end.Collapsed = root.Collapsed;
                end.ResetCoordinates();
                if (!root.Collapsed)
                {
                    end.SetCoordinates(rootMidColumn, rootEndRow++, EndSize);
                    end.SetParent(root);
                    SetToLinkIfPresent(end);
                }
            }

            // The root spans the sizes of its mids plus one row per direct end. For example, mids
            // of size 2 and 3 plus 1 direct end give 6; a left root starting at 0 then moves
            // leftTop to 6.5, leaving a 0.5-row gap.
            var rootSize = midItems.Sum(x => x.Size) + endInRootItems.Count;
            root.SetCoordinates(rootColumn, root.PositionType == Position.Left ? leftTop : rightTop, rootSize);
            if (root.PositionType == Position.Left)
            {
                leftTop += rootSize + 0.5f;
            }
            else
            {
                rightTop += rootSize + 0.5f;
            }
        }

        // The overall height is the taller of the two stacked sides.
        Height = Math.Max(leftTop, rightTop);
        CalculatePathForLinks();
    }

    public void ReCalculate()
    {
        CalculateCoords(_graphType, _topPadding);
    }

    public GraphItem? GetItemBy(string id)
    {
        return Graph.FirstOrDefault(x => x.Id == id);
    }

    public void AddLink(GraphItem from, GraphItem to)
    {
        var link = new LinkItem(from.Id, to.Id);
        link.SetFromPoint(from);
        link.SetToPoint(to);

        _links ??= new List<LinkItem>();
        _links.Add(link);

        CalculatePathForLinks();
    }

    private void SetToLinkIfPresent(GraphItem end)
    {
        // Only end items that are placed pass through here, so links to roots or mids get their
        // endpoints only from AddLink. ToList takes a copy before the loop.
        foreach (var link in Links.Where(x => x.From.Equals(end.Id)).ToList())
        {
            link.SetFromPoint(end);
        }
        
        foreach (var link in Links.Where(x => x.To.Equals(end.Id)).ToList())
        {
            link.SetToPoint(end);
        }
    }

    private void CalculatePathForLinks()
    {
        // Vertical segments of routed links are spread evenly from x 3.5 toward 7.5. For example,
        // with 3 links the increment is 1 and the segments fall at 4.5, 5.5 and 6.5.
        float increment = 4f / (Links.Count + 1);
        var index = 3 + increment + 0.5f;
        foreach (var link in Links)
        {
            if (link.FromPoint != null && link.ToPoint != null)
            {
                // Links are routed through the middle band unless the graph is Straight and the
                // two ends sit on opposite sides.
                if (_graphType != CustomFieldConnectorGraphType.Straight ||
                    link.FromPoint.Root.PositionType == link.ToPoint.Root.PositionType)
                {
                    // A ±0.1 nudge pulls the horizontal runs toward each other. For example, going
                    // from row 5 to row 2 gives -0.1, and equal rows give 0.
                    double offset = link.FromPoint.Row > link.ToPoint.Row ? -0.1 : link.FromPoint.Row == link.ToPoint.Row ? 0d : 0.1;

                    link.SetPath(new List<Components.Globals.Point2D>()
                    {
                        new Components.Globals.Point2D { X = link.FromPoint.Column + 0.5f, Y = link.FromPoint.Row + 0.5f },
                        new Components.Globals.Point2D { X = index, Y = link.FromPoint.Row + 0.5f + offset },
                        new Components.Globals.Point2D { X = index, Y = link.ToPoint.Row + 0.5f - offset },
                        new Components.Globals.Point2D { X = link.ToPoint.Column + 0.5f, Y = link.ToPoint.Row + 0.5f }
                    });
                    // The index moves on only for routed links, so straight links take no slot in
                    // the band.
                    index += increment;
                }
                else
                {
                    // A straight link from the left leaves one column to the right of its source
                    // and enters one column to the left of its target. All points sit at cell
                    // centres (+0.5).
                    if (link.FromPoint.Root.PositionType == Position.Left)
                    {
                        link.SetPath(new List<Components.Globals.Point2D>()
                        {
                            new Components.Globals.Point2D { X = link.FromPoint.Column + 0.5f, Y = link.FromPoint.Row + 0.5f },
                            new Components.Globals.Point2D { X = link.FromPoint.Column + 1.5f, Y = link.FromPoint.Row + 0.5f },
                            new Components.Globals.Point2D { X = link.ToPoint.Column - 0.5f, Y = link.ToPoint.Row + 0.5f },
                            new Components.Globals.Point2D { X = link.ToPoint.Column + 0.5f, Y = link.ToPoint.Row + 0.5f }
                        });
                    }
                    else
                    {
                        // The mirror case for a source on the right: it leaves one column to the
                        // left and enters from the right of the target.
                        link.SetPath(new List<Components.Globals.Point2D>()
                        {
                            new Components.Globals.Point2D { X = link.FromPoint.Column + 0.5f, Y = link.FromPoint.Row + 0.5f },
                            new Components.Globals.Point2D { X = link.FromPoint.Column - 0.5f, Y = link.FromPoint.Row + 0.5f },
                            new Components.Globals.Point2D { X = link.ToPoint.Column + 1.5f, Y = link.ToPoint.Row + 0.5f },
                            new Components.Globals.Point2D { X = link.ToPoint.Column + 0.5f, Y = link.ToPoint.Row + 0.5f }
                        });
                    }
                }
            }
        }

    }
}
