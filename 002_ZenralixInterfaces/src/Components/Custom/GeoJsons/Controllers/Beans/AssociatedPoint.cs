/*
 * Point geometry attached to records, holding coordinates and a list of parent data ids rather
 * than a single one. Copies of the struct share the same ParentsDataId list.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public struct AssociatedPoint : IAssociatedElement, IGeoElement
{
    public Coordinates Coordinates { get; set; }
    public int GeoJsonId { get; set; }
    public int FieldId { get; set; }
    public string Type { get; set; }
    public List<int> ParentsDataId { get; set; }
    public int CurrentDataId { get; set; }
    public string ParentCoAlias { get; set; }
    public int ParentCiId { get; set; }
}
