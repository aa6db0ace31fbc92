/*
 * Groups a sort, a filter type and a keyword into one value type.
 */
namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
  public struct FilterCondition
  {
    public SortCondition SortCondition{ get; set; }
    public FilterType Type{ get; set; }
    public string KeyWord { get; set; }
  }
}
