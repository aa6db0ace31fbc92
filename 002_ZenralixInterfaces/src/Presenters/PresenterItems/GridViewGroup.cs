/*
 * Mutable group header for a grid view: id, name and item count.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems;

public class GridViewGroup
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Count { get; set; }
}
