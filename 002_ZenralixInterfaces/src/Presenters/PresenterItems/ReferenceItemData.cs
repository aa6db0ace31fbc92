/*
 * Mutable reference target: object id, view id, optional display format and qualifier.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems;

public class ReferenceItemData
{
    public int CoId { get; set; }
    public int ViewId { get; set; }
    public string? DisplayFormat { get; set; }
    public string? Qualifier { get; set; }
}
