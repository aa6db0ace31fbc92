/*
 * A serializable graph node with its data-contract keys, plus layout state (Column, Row, Size,
 * Root) that is not serialized. ConnectorGraphValue fills the layout state through the internal
 * setters during layout.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;

[DataContract]
public class GraphItem
{
    private const string KeyId = "id";
    private const string KeyName = "name";
    private const string KeyPosition = "positionType";
    private const string KeyIndex = "index";
    private const string KeyMode = "mode";
    private const string KeyType = "type";
    private const string KeyColor = "color";
    private const string KeyTextColor = "textColor";
    private const string KeyParent = "parent";
    private const string KeyLabelText = "labelText";
    private const string KeyLabelColor = "labelColor";
    private const string KeyCollapsed = "collapsed";
    private const string KeyLineType = "lineType";
    private const string KeyFontSize = "fontSize";

    [DataMember(Name = KeyId)]
    public string Id { get; private set; }

    [DataMember(Name = KeyName)]
    public string Name { get; private set; }

    [DataMember(Name = KeyTextColor)]
    public string TextColor { get; private set; }

    /// <summary>
    /// A null position is treated as the right side during layout.
    /// </summary>
    [DataMember(Name = KeyPosition)]
    public Position? PositionType { get; private set; }

    [DataMember(Name = KeyIndex)]
    public int Index { get; private set; }

    [DataMember(Name = KeyMode)]
    public Mode Mode { get; private set; }

    [DataMember(Name = KeyType)]
    public GraphItemType Type { get; private set; }

    /// <summary>
    /// Holds the Id of the owning root or mid, and is compared with that item's Id when children
    /// are gathered.
    /// </summary>
    [DataMember(Name = KeyParent)]
    public string Parent { get; private set; }

    [DataMember(Name = KeyColor)]
    public string Color { get; private set; }

    /// <summary>
    /// Publicly settable. Layout overwrites it on end items to match their collapsed parents.
    /// </summary>
    [DataMember(Name = KeyCollapsed)]
    public bool Collapsed { get; set; }

    [DataMember(Name = KeyLineType)]
    public LineType LineType { get; private set; }

    [DataMember(Name = KeyFontSize)]
    public string FontSize { get; private set; }

    public int Column { get; private set; }
    /// <summary>
    /// Row is a float because roots are separated by half-row gaps.
    /// </summary>
    public float Row { get; private set; }
    /// <summary>
    /// The number of rows the item spans: 1 for an end, the count of its ends for a mid, and the
    /// sum of the rows below it for a root.
    /// </summary>
    public int Size { get; private set; }

    /// <summary>
    /// Set only for end items placed during layout. Link routing reads its PositionType.
    /// </summary>
    public GraphItem Root { get; private set; }

    public bool IsSelected { get; set; }

    internal void SetCoordinates(int column, float row, int size)
    {
        Column = column;
        Row = row;
        Size = size;
    }
    
    internal void SetParent(GraphItem root)
    {
        Root = root;
    }

    /// <summary>
    /// Root is kept; only column, row and size go back to zero.
    /// </summary>
    internal void ResetCoordinates()
    {
        Column = 0;
        Row = 0;
        Size = 0;
    }
}
