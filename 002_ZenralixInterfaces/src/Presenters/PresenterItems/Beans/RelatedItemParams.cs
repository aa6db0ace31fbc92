/*
 * Mutable parameters for a related item: its long id, the object, view and field ids, the field
 * name, a display format and an optional qualifier.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans;

public class RelatedItemParams
{
    public long Id { get; set; }
    public int CoId { get; set; }
    public int ViewId { get; set; }
    public int FieldId { get; set; }
    public string FieldName { get; set; }
    public string DisplayFormat { get; set; }
    public string? Qualifier { get; set; }
}
