/*
 * Line geometry attached to a record, with ordered points, its own, parent and child data ids, and
 * nullable PointADataId and PointBDataId. Copies of the struct still share the same Points and
 * ChildrenIds lists.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public struct AssociatedLine : IAssociatedElement, IGeoElement
{
    public IList<Coordinates> Points { get; set; }
    public int GeoJsonId { get; set; }
    public int FieldId { get; set; }
    public string Type { get; set; }
    public IList<int> ChildrenIds { get; set; }
    public int ParentDataId { get; set; }
    public int CurrentDataId { get; set; }
    public string ParentCoAlias { get; set; }
    public int ParentCiId { get; set; }
    public int? PointADataId { get; set; }
    public int? PointBDataId { get; set; }
}
